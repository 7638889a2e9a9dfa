/*
 * Toggle that builds a HoverSelectable in Awake and switches its focus with selection; SlideToggle
 * extends it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HoverToggle : Toggle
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
