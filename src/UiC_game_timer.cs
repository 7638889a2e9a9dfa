using UnityEngine;
using TMPro;

/// <summary>
/// Shows a countdown as four digits, MMSS. For example, 125.4 seconds displays as 0,2,0,5.
/// </summary>
public class UiC_game_timer : MonoBehaviour {
	TextMeshProUGUI m1;
	TextMeshProUGUI m2;
	TextMeshProUGUI s1;
	TextMeshProUGUI s2;

	float timer;
	int seconds;

	void Awake() {
		m1 = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "m1");
		m2 = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "m2");
		s1 = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "s1");
		s2 = Ui_BaseCore.Get<TextMeshProUGUI>(gameObject, "s2");
		// int.MaxValue makes the first SetTime with any time below it skip the redraw; Awake draws
		// 00:00 right away.
		seconds = int.MaxValue;
		timer = 0;

		UpdateDisplay();
	}

	void Update () {
		if (timer > 0) {
			timer -= Time.deltaTime;
			// Redraws only once the time has dropped below the last whole second shown, not on
			// every frame.
			if (timer < seconds) {
				UpdateDisplay();
			}
		}
	}

	void UpdateDisplay() {
		// The minutes split into tens and units, so anything from 100 minutes up shows only its
		// last two digits in the tens field.
		m2.text = Mathf.Max(0, Mathf.FloorToInt(timer / 60) / 10).ToString("0");
		m1.text = Mathf.Max(0, Mathf.FloorToInt(timer / 60) % 10).ToString("0");
		s2.text = Mathf.Max(0, Mathf.FloorToInt(timer % 60) / 10).ToString("0");
		s1.text = Mathf.Max(0, Mathf.FloorToInt(timer % 60) % 10).ToString("0");

		seconds = (int) timer;
	}

	/// <summary>
	/// The display is refreshed here when the time goes up or reaches zero; any other lower value
	/// is drawn by Update on its next tick.
	/// </summary>
	public void SetTime(float time) {
		timer = time;
		if (timer > seconds || timer <= 0) {
			UpdateDisplay();
		}
	}
}
