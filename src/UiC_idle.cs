/*
 * Idle cast screen: a spinning glow over the classic pack's background color.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiC_idle : UiC_spinningGlow
{
    public UiC_idle() : base(eState.idle)
    {

    }
    public override void Init()
    {
        base.Init();

        Get<RawImage>("bkg").color = Data.packs.classic.bgColor;
    }
}
