/*
 * A toggle that slides a separately assigned graphic to a zero anchored position while pressed and
 * back to its recorded resting position on release, and plays a switch sound on each click made
 * while interactable. The slide target is set in the inspector rather than using the toggle's own
 * target graphic.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DepressToggle : HoverToggle
{
    private Tween t;

    [SerializeField]
    private Graphic depressTarget;

    private Vector2 initialAnchor;

    protected override void Awake()
    {
        base.Awake();

        // The rest anchor is captured only when both the toggle graphic and the slide target are
        // assigned; otherwise it stays at zero.
        if (targetGraphic != null && depressTarget != null)
        {
            initialAnchor = depressTarget.rectTransform.anchoredPosition;
        }

        transition = Transition.None;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        // Checked after the base click handling, so the sound plays only when the click could
        // change the toggle.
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

    /// <summary>
    /// Unlike the button versions, this runs even when the toggle is not interactable, as long as a
    /// slide target exists.
    /// </summary>
    private void Depress(bool down)
    {
        if (depressTarget == null) { return; }

        // A killed tween is not completed, so reversing mid-slide continues from the current
        // position.
        if (t != null) { t.Kill(false); }

        if (down)
        {
            t = depressTarget.rectTransform.DOAnchorPos(Vector2.zero, .125f, true);
        }
        else
        {
            t = depressTarget.rectTransform.DOAnchorPos(initialAnchor, .125f, true);
        }
    }
}
