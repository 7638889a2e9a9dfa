using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameTimerCast : MonoBehaviour
{
	TextMeshProUGUI m1;
	TextMeshProUGUI m2;
	TextMeshProUGUI s1;
	TextMeshProUGUI s2;

	float timer;
	int seconds;
	
	void Awake ()
	{
		m1 = BaseCore.Get<TextMeshProUGUI>(gameObject, "m1");
		m2 = BaseCore.Get<TextMeshProUGUI>(gameObject, "m2");
		s1 = BaseCore.Get<TextMeshProUGUI>(gameObject, "s1");
		s2 = BaseCore.Get<TextMeshProUGUI>(gameObject, "s2");

		// int.MaxValue makes the first SetTime comparison fail until UpdateDisplay has run once,
		// which Awake does next.
		seconds = int.MaxValue;
		timer = 0;

		UpdateDisplay();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (timer > 0)
		{
			timer -= Time.deltaTime;
			// The display is redrawn only once the time drops below the last whole second shown,
			// so the text changes about once per second.
			if (timer < seconds)
			{
				UpdateDisplay();
			}
		}
	}

	/// <summary>
	/// Digits for MM:SS. For example, 754.3 gives 12 minutes and 34 seconds, so the four fields
	/// read 1, 2, 3, 4. Max clamps negative time to 0.
	/// </summary>
	void UpdateDisplay()
	{
		m2.text = Mathf.Max(0, Mathf.FloorToInt(timer / 60f) / 10).ToString("0");
		m1.text = Mathf.Max(0, Mathf.FloorToInt(timer / 60f) % 10).ToString("0");
		s2.text = Mathf.Max(0, Mathf.FloorToInt(timer % 60f) / 10).ToString("0");
		s1.text = Mathf.Max(0, Mathf.FloorToInt(timer % 60f) % 10).ToString("0");

		seconds = (int)timer;
	}

	public void SetTime(float time)
	{
		timer = time;
		// A rise in time, or a time at or below zero, forces a redraw here. A lower positive time is redrawn by Update.
		if (timer > seconds || timer <= 0)
		{
			UpdateDisplay();
		}
	}
}
