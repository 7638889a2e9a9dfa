/*
 * Selectable that tracks hover focus on selection and deselection, with its HoverSelectable's glow
 * and rotation turned off and both scales set to zero. HoverLeaderboardSelect builds on it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InvisibleHoverSelectable : Selectable
{

    public HoverSelectable hover;

    protected override void Awake()
    {
        base.Awake();

        hover = new HoverSelectable(this);

        //Modify some HoverSettings
        hover.isGlowEffect = false;
        hover.isRotateEffect = false;
        
        hover.scaleHover = 0f;
        hover.scalePulse = 0f;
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
