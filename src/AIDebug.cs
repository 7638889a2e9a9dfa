/*
 * String helpers for AI debug text. Numbers become fixed-width cells (a count with an "x" suffix,
 * a probability as a percentage), which are appended to a running debug string as "key: value, "
 * pairs, optionally wrapped in a rich-text color tag. The RemoveAll overloads strip text: either
 * every span that runs from one marker to another, or every occurrence of given keys. GetCount and
 * GetAllElements find those spans for RemoveAll.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIDebug {

	public AIDebug() {
	}

	/// <summary>
	/// Returns "NaN" for NaN, otherwise a rounded percentage padded to four characters, e.g. 0.456
	/// gives 46 and then "46% ".
	/// </summary>
	public static string FormatP(float p) {
		if (float.IsNaN(p)) {
			return "NaN";
		}
		return (Mathf.RoundToInt((p * 100f)) + "%").PadRight(4);
	}

	/// <summary>
	/// Both numeric overloads cut or pad their text to exactly four characters, so each value takes
	/// the same width in the debug line.
	/// </summary>
	public static void DebugFormat(ref string debug, string key, int value, bool isHighlight = false) {
		DebugFormat(ref debug, key, CapLength(value.ToString() + "x", 4), isHighlight);
	}

	public static void DebugFormat(ref string debug, string key, float value, bool isHighlight = false) {
		DebugFormat(ref debug, key, CapLength(FormatP(value), 4), isHighlight);
	}

	public static void DebugFormat(ref string debug, string key, string value, bool isHighlight = false) {
		if (isHighlight) {
			debug += string.Empty + key + ": <color=#ff3fef>" + value + "</color>, ";
		} else {
			debug += key + ": " + value + ", ";
		}
	}

	/// <summary>
	/// Pads shorter input with spaces and truncates longer input, e.g. ("12345x", 4) gives "1234".
	/// </summary>
	public static string CapLength(string input, int length) {
		if (input.Length < length) {
			return input.PadRight(length);
		}
		return input.Substring(0, length);
	}

	/// <summary>
	/// Collects every keyA…keyB span first, then removes each span text wherever it appears in the
	/// string.
	/// </summary>
	public static string RemoveAll(string svg, string keyA, string keyB) {
		int i;

		string[] elements = GetAllElements(svg, keyA, keyB);
		for (i = 0 ; i < elements.Length ; i++) {
			svg = string.Join(string.Empty, svg.Split(new string[] {elements[i]}, System.StringSplitOptions.None));
		}
		return svg;
	}

	public static string RemoveAll(string svg, string key) {
		int i;

		int Count = GetCount(svg, key);
		string[] elements = new string[Count];

		int index = -1;
		for (i = 0 ; i < Count ; i++) {
			index = svg.IndexOf(key, index+1);
			elements[i] = svg.Substring(index, key.Length).Trim();
		}

		for (i = 0 ; i < Count ; i++) {
			svg = string.Join(string.Empty, svg.Split(new string[] {elements[i]}, System.StringSplitOptions.None));
		}

		return svg;
	}

	public static string RemoveAll(string svg, string[] keys) {
		foreach (string key in keys) {
			svg = RemoveAll(svg, key);
		}
		return svg;
	}

	/// <summary>
	/// Splitting on the key yields one more piece than there are matches, e.g. "a,b,c" split on ","
	/// gives 3 pieces, so the count is 2.
	/// </summary>
	public static int GetCount(string svg, string key) {
		return svg.Split(new string[] {key}, System.StringSplitOptions.None).Length - 1;
	}

	/// <summary>
	/// Walks forward from match to match and ends at the first keyA that has no later keyB.
	/// </summary>
	private static string[] GetAllElements(string input, string keyA, string keyB) {
		int i;
		int Count = GetCount(input, keyA);
		List<string> outList = new List<string>();
		int index = 0;
		for (i = 0 ; i < Count ; i++) {
			index = input.IndexOf(keyA, index);
			int index2 = input.IndexOf(keyB, index + keyA.Length);
			if (index != -1 && index2 != -1 && index2 > index) {
				string element = input.Substring(index, index2 + keyB.Length-index).Trim();
				outList.Add(element);
				// Skips past the span just taken, so the next search starts after it.
				index += element.Length;
			}	else {
				break;
			}
		}
		return outList.ToArray();
	}
}
