/*
 * Slider that builds a HoverSelectable in Awake and turns its focus on when selected and off when
 * deselected, each time after the base slider handling.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HoverSlider : Slider
{

	public HoverSelectable hover;

	protected override void Awake()
	{
		base.Awake();
		hover = new HoverSelectable(this);

		onValueChanged.AddListener(OnValueChanged);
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

    void OnValueChanged(float value)
    {
        if (!Application.isPlaying)
            return;
    }
}
