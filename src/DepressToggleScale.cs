/*
 * Scales the toggle's target graphic with DOTween instead of tinting it: pointer down starts a
 * quick shrink, pointer up a full-length return, and a click while interactable plays the switch
 * sound.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Toggle counterpart of DepressButtonScale: pressing shrinks it to 95% and it bounces back to
/// full size on release.
/// </summary>
public class DepressToggleScale : HoverToggle
{
	Tween tween;

	static Vector3 scaleDown = Vector3.one * .95f;
	static Vector3 scaleUp = Vector3.one;

	protected override void Awake()
	{
		base.Awake();
		transition = Transition.None;
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		base.OnPointerClick(eventData);
		if (this.IsInteractable())
		{
			Data.audio.sfx_UiToggleSwitch.Play();
		}
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		Depress(true);
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		Depress(false);
	}

	void Depress(bool isDown)
	{
		if (!interactable || targetGraphic == null) { return; }

		// Killing without completing lets the new tween start from the scale the old one reached,
		// so rapid presses never snap.
		if (tween != null) { tween.Kill(false); }

		if (isDown)
		{
			// The shrink takes a quarter of the curve's duration: with 0.4 s, pressing lasts 0.1 s
			// and releasing 0.4 s.
			tween = targetGraphic.rectTransform.DOScale(scaleDown, Data.ani.bouncingButtons.duration * .25f).SetCurve(Data.ani.bouncingButtons, "scale");
		}
		else
		{
			tween = targetGraphic.rectTransform.DOScale(scaleUp, Data.ani.bouncingButtons.duration).SetCurve(Data.ani.bouncingButtons, "scale");
		}
	}
}
