using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A number wheel from MinValue up to, not including, MaxValue. Scrolling by controller moves it
/// itemSize units per number and reports each new number through onValueChanged; setting
/// SelectedValue from code reports nothing. Clamped stops at the ends, otherwise it wraps round.
/// </summary>
public class NumberScroller : MonoBehaviour
{
	[Serializable]
	public class ScrollerEvent : UnityEvent<float> {}

	public ScrollerEvent onValueChanged = new ScrollerEvent();
	public bool Clamped = true;
	public float itemSize = 100f;

	int minValue = 0;
	int maxValue = 100;
	int selectedValue;
	float offset;
	bool isSoundMuted;

	public int MinValue {
		get { return minValue; }
		set { minValue = value; selectedValue = Fit(selectedValue); }
	}

	public int MaxValue {
		get { return maxValue; }
		set { maxValue = value; selectedValue = Fit(selectedValue); }
	}

	public int SelectedValue {
		get { return selectedValue; }
		set { selectedValue = Fit(value); offset = 0f; }
	}

	/// <summary>
	/// Scrolls for this frame at speed units per second; a negative speed moves to higher numbers.
	/// </summary>
	public void ControllerScroll(float speed)
	{
		offset -= speed * Time.deltaTime / itemSize;
		int steps = (int)offset;
		if (steps == 0) return;
		offset -= steps;

		int value = Fit(selectedValue + steps);
		if (Clamped && value != selectedValue + steps) offset = 0f;
		if (value == selectedValue) return;

		selectedValue = value;
		if (!isSoundMuted) Data.audio.sfx_UiSliderClick.Play();
		isSoundMuted = false;
		onValueChanged.Invoke(selectedValue);
	}

	/// <summary>
	/// Stops any scroll in progress and keeps the next step silent, for a wheel that is set up
	/// anew.
	/// </summary>
	public void ResetSound()
	{
		offset = 0f;
		isSoundMuted = true;
	}

	int Fit(int value)
	{
		int count = maxValue - minValue;
		if (count <= 0) return minValue;
		if (Clamped) return Mathf.Clamp(value, minValue, maxValue - 1);
		return minValue + ((value - minValue) % count + count) % count;
	}
}
