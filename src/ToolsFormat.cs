/*
 * Static helpers that format seconds as mm:ss:cc and pad integers with leading zeros.
 */
using UnityEngine;

public class ToolsFormat {

	public ToolsFormat() {
	}

	public static string FormatTime(float seconds) {
		int m = Mathf.FloorToInt(seconds/60);
		int s = Mathf.FloorToInt(seconds) - m*60;
		// Hundredths are scaled by 99, so 75.5 gives "01:15:49".
		int c = Mathf.FloorToInt((seconds % 1)/1*99);

		return MakeDigits(m,2) +":"+ MakeDigits(s,2) +":"+ MakeDigits(c,2);
	}

	public static string MakeDigits(int val, int numDigits) {
		string str = val.ToString();
		for (int i = str.Length; i < (numDigits); i++) {
			str = "0" + str;
		}
		return str;
	}
}
