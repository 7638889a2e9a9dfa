/*
 * Runs the background screen: a glow layer spins by a fixed step every frame, a pop-in animation
 * fades the glow in while its spin speeds up, and the background tint is set at once or tweened.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class BackgroundScreen : BaseScreen
{
	RawImage bgImage;
	Tween bgColorTween;
	CanvasGroup glow;
	Transform glowTransform;

	/// <summary>
	/// Degrees the glow turns about the z axis on each Update call, so the spin rate depends on
	/// frame rate.
	/// </summary>
	float rotationSpeed = -0.125f;


	public BackgroundScreen () : base(eState.background, false, false) {

	}


	public override void Init()
	{

		base.Init();

		UIManager.uiScaleChanged += UIScaleChanged;
		bgImage = Get<RawImage>("bkg");
		glow = Get<CanvasGroup>("mask/glow");
		glowTransform = Get<Transform>("mask/glow");
	}


	protected override void Update () {

		base.Update ();
		glowTransform.Rotate (Vector3.forward, rotationSpeed);
	}


	public void ToggleGlow (bool value) {

		UIManager.SetUiGameObjectActive (glow.gameObject, value);
	}


	void UIScaleChanged ()
	{

	}

	public void AnimatePopin () {
		rotationSpeed = 0f;
		// The tween drives x from 0 to 1 and the setter maps it to a speed: x=0 gives -0.125, x=1
		// gives -0.625, a fivefold spin.
		DOTween.To(() => rotationSpeed, x => rotationSpeed = -0.125f - 0.5f * x, 1f, Data.ani.backgroundPopin.duration)
			.SetCurve (Data.ani.backgroundPopin, "rotation", 0f, false);
		ToggleGlow(true);
		glow.alpha = 0f;
        
		glow.DOFade(1f, Data.ani.backgroundPopin.duration)
			.SetCurve (Data.ani.backgroundPopin, "alpha", 0f, false);
	}

    

	public void SetBgColor (Color c, float duration = 0f) {

		// Kills any running colour tween first, so an older tween cannot overwrite the new colour.
		if (bgColorTween != null) {
			bgColorTween.Kill ();
		}

		if (duration == 0f) {

			bgImage.color = c;

		} else {

			bgColorTween = bgImage.DOColor(c, duration);
		}
	}

}
