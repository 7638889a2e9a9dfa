/*
 * While selected, holding the horizontal axis scrolls a NumberScroller continuously, faster the
 * longer it is held. OnMove hands down moves to OnMoveDownCall and leaves horizontal moves to
 * Update.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HoverNumberScroller : Selectable, ISelectHandler, IDeselectHandler
{
	private NumberScroller numberScroller;
	private HoverSelectable hover;
	private bool selected;
	private float selectedDuration;
	private float scrollSpeed;
	
	public System.Action OnMoveDownCall;

	protected override void Awake()
	{
	}

	private void Update()
	{
	    if (!selected) 
            return;

	    float direction = Mathf.Clamp(Input.GetAxis("Horizontal"), -1f, 1f);

	    if (numberScroller.Clamped)
	    {
	        // A clamped scroller stops at MinValue going left and at MaxValue - 1 going right.
	        if ((direction < 0f && numberScroller.SelectedValue <= numberScroller.MinValue)
	            || (direction > 0f && numberScroller.SelectedValue >= numberScroller.MaxValue - 1))
	        {
	            direction = 0f;
	        }
	    }
	    if (direction == 0f)
	    {
	        selectedDuration = 0f;
	    }
	    else
	    {
	        selectedDuration = selectedDuration + Time.deltaTime;
	        // Speed is 500 for the first half second, then rises 250 per second up to 1500, e.g.
	        // 750 after 1.5 s held.
	        if (selectedDuration > 0.5f)
	        {
	            scrollSpeed = Mathf.Min(500f + (selectedDuration - 0.5f) * 250f, 1500f);
	        }
	        else
	        {
	            scrollSpeed = 500f;
	        }
	        // Negated, so pushing right scrolls by a negative amount.
	        numberScroller.ControllerScroll(-scrollSpeed * direction);
	    }
	}

    public override void OnMove(AxisEventData eventData)
    {
        if (OnMoveDownCall != null && eventData.moveDir == MoveDirection.Down)
        {
            OnMoveDownCall();
        }
        else if (eventData.moveVector.x == 0)
        {
            base.OnMove(eventData);
        }
    }
}
