/*
 * Gives a UI button press feedback by scaling its target graphic to 95% on pointer down and back
 * to full size on release. Both scales use the shared bouncing-button animation curve; pressing
 * takes a quarter of its duration, so with a 0.4 second duration the press takes 0.1 seconds and
 * the release 0.4.
 */
using DG.Tweening;
using UnityEngine;

public class DepressButtonScale : HoverButton
{
    Tween tween;

    /// <summary>
    /// Static, so all instances share the same pressed and resting scales.
    /// </summary>
    static Vector3 scaleDown = Vector3.one * .95f;
    static Vector3 scaleUp = Vector3.one;

    protected override void Awake()
    {
        base.Awake();
        transition = Transition.None;
    }

    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        Depress(true, false);
    }

    public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        Depress(false, false);
    }

    void Depress(bool isDown, bool isForce = false)
    {
        // Non-interactable buttons or ones without a target graphic stay at whatever scale they
        // have.
        if (!interactable || targetGraphic == null) { return; }

        // Killing without completing lets the next scale start from wherever the previous one
        // stopped.
        if (tween != null) { tween.Kill(false); }

        if (isDown)
        {
            tween = targetGraphic.rectTransform.DOScale(scaleDown, Data.ani.bouncingButtons.duration * .25f).SetCurve(Data.ani.bouncingButtons, "scale");
        }
        else
        {
            tween = targetGraphic.rectTransform.DOScale(scaleUp, Data.ani.bouncingButtons.duration).SetCurve(Data.ani.bouncingButtons, "scale");
        }
    }
}
