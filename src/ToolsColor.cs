using UnityEngine;
using System;
using System.Globalization;

public class ToolsColor
{
	/// <summary>
	/// Reads the first six hex digits "rrggbb" (a leading '#' is skipped; alpha digits after them
	/// are ignored) as an opaque colour, e.g. "ff8000" is orange. A shorter string throws.
	/// </summary>
	public static Color HexToColor_24bit(string hex)
	{
		if (hex.StartsWith("#")) hex = hex.Substring(1);
		int r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
		int g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
		int b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
		return new Color(r / 255f, g / 255f, b / 255f, 1f);
	}

	/// <summary>
	/// Writes "rrggbb" in lower case without '#', as rich text colour tags take it after "#";
	/// alpha is dropped.
	/// </summary>
	public static string ColorToHex_24bit(Color color)
	{
		return ToByte(color.r).ToString("x2") + ToByte(color.g).ToString("x2") + ToByte(color.b).ToString("x2");
	}

	static int ToByte(float value)
	{
		return (int)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);
	}
}
