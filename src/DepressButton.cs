/*
 * Gives a UI button a pressed look by sliding its target graphic to a zero anchored position on
 * pointer down and back to the position recorded in Awake on pointer up. Each press or release
 * kills the running tween, so only one movement runs at a time.
 */
using DG.Tweening;
using UnityEngine;

public class DepressButton : HoverButton
{
    protected Tween t;
    protected Vector2 initialAnchor;

    protected override void Awake()
    {
        base.Awake();

        if (targetGraphic != null)
        {
            // The resting position is captured once, so the depressed state is the layout offset
            // collapsing to zero.
            initialAnchor = targetGraphic.rectTransform.anchoredPosition;
        }

        // Turns off the Selectable colour and sprite transitions so the slide is the only press
        // feedback.
        transition = Transition.None;
    }

    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        Depress(true);
    }

    public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        Depress(false);
    }

    public virtual void Depress(bool down)
    {
        if (!interactable || targetGraphic == null) { return; }

        // Killing without completing leaves the graphic where it is, so the new tween starts
        // mid-way and a quick tap reverses smoothly.
        if (t != null) { t.Kill(false); }

        if (down)
        {
            // Third argument snaps to whole units; each slide lasts 0.125 seconds.
            t = targetGraphic.rectTransform.DOAnchorPos(Vector2.zero, .125f, true);
        }
        else
        {
            t = targetGraphic.rectTransform.DOAnchorPos(initialAnchor, .125f, true);
        }
    }
}
