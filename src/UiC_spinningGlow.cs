/*
 * Cast screen base that turns its "mask/glow" child by a fixed -0.125 degrees each frame after the
 * base update.
 */
using UnityEngine;

public class UiC_spinningGlow : UiC
{
    private Transform glow = null;

    public UiC_spinningGlow(eState state) : base(state)
    {
        
    }
    public override void Init()
    {
        base.Init();
        glow = Get<Transform>("mask/glow");
    }
    protected override void Update()
    {
        base.Update();
        glow.Rotate(Vector3.forward, -0.125f);
    }
}
