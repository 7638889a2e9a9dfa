// Stand-in for the HSBColor utility script: a colour as hue, saturation, brightness and alpha, each
// from 0 to 1, made from and turned back into an engine Color. ToColor clamps saturation and
// brightness into range and wraps the hue.
using System;
using UnityEngine;

public struct HSBColor
{
	public float h;
	public float s;
	public float b;
	public float a;

	public HSBColor(Color col)
	{
		float max = Math.Max(col.r, Math.Max(col.g, col.b));
		float min = Math.Min(col.r, Math.Min(col.g, col.b));
		float delta = max - min;

		h = 0f;
		if (delta > 0f)
		{
			if (max == col.r)
			{
				h = (col.g - col.b) / delta;
			}
			else if (max == col.g)
			{
				h = 2f + (col.b - col.r) / delta;
			}
			else
			{
				h = 4f + (col.r - col.g) / delta;
			}
			h /= 6f;
			if (h < 0f)
			{
				h += 1f;
			}
		}
		s = max > 0f ? delta / max : 0f;
		b = max;
		a = col.a;
	}

	public Color ToColor()
	{
		float saturation = Math.Min(1f, Math.Max(0f, s));
		float brightness = Math.Min(1f, Math.Max(0f, b));
		float hue = (h - (float)Math.Floor(h)) * 6f;
		int sector = (int)hue % 6;
		float f = hue - (float)Math.Floor(hue);
		float p = brightness * (1f - saturation);
		float q = brightness * (1f - saturation * f);
		float t = brightness * (1f - saturation * (1f - f));

		switch (sector)
		{
			case 0: return new Color(brightness, t, p, a);
			case 1: return new Color(q, brightness, p, a);
			case 2: return new Color(p, brightness, t, a);
			case 3: return new Color(p, q, brightness, a);
			case 4: return new Color(t, p, brightness, a);
			default: return new Color(brightness, p, q, a);
		}
	}
}
