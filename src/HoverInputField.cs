/*
 * InputField that builds a HoverSelectable in Awake and switches its focus on when selected and
 * off when deselected, each time after the base input field handling.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HoverInputField : InputField
{
    public HoverSelectable hover;

    protected override void Awake()
    {
        base.Awake();

        hover = new HoverSelectable(this);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        hover.SetFocus(true);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        hover.SetFocus(false);
    }
}
