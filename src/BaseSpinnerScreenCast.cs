/*
 * Spins the "mask/glow" child by -0.125 degrees around the forward axis each frame; Init must run
 * first, since it finds that child.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class BaseSpinnerScreenCast : BaseScreenCast {

	private Transform glow;
	public BaseSpinnerScreenCast (eState state) : base(state) {}

	public override void Init () {
		base.Init();
		glow = Get<Transform>("mask/glow");
	}

	protected override void Update () {
		base.Update();
		glow.Rotate(Vector3.forward, -0.125f);
	}
}
