/*
 * Idle cast screen: a spinner screen whose background takes the classic pack's colour.
 */
using UnityEngine.UI;

public class IdleScreenCast : BaseSpinnerScreenCast
{
    public IdleScreenCast() : base(eState.idle) { }

    public override void Init()
    {
        base.Init();
        Get<RawImage>("bkg").color = Data.packs.classic.bgColor;
    }
}
