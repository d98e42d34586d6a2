using UnityEngine;

/// <summary>
/// Colour shifts worked in hue/saturation/value, so the hue is kept. Alpha is always kept.
/// </summary>
public static class HSVColorUtility
{
	/// <summary>
	/// Shifts brightness by a fraction: -0.72 darkens to 28% of the current value, 0.5 brightens
	/// halfway to full. With modulateSaturation, saturation moves the other way by the same
	/// fraction, so brightening also washes the colour toward white and darkening deepens it.
	/// </summary>
	public static Color ModulateLuminanceByPercent(Color color, float percent, bool modulateSaturation = false)
	{
		float h, s, v;
		RGBToHSV(color, out h, out s, out v);
		percent = Mathf.Clamp(percent, -1f, 1f);
		v = Shift(v, percent);
		if (modulateSaturation)
		{
			s = Shift(s, -percent);
		}
		Color result = HSVToRGB(h, s, v);
		result.a = color.a;
		return result;
	}

	/// <summary>
	/// Takes away that fraction of the colour's saturation (0.5 halves it, 1 leaves a grey of the
	/// same value).
	/// </summary>
	public static Color ModulateColorForGrayscale(Color color, float amount)
	{
		float h, s, v;
		RGBToHSV(color, out h, out s, out v);
		s *= 1f - Mathf.Clamp01(amount);
		Color result = HSVToRGB(h, s, v);
		result.a = color.a;
		return result;
	}

	/// <summary>
	/// A negative fraction scales down toward 0, a positive one moves up toward 1.
	/// </summary>
	private static float Shift(float x, float fraction)
	{
		if (fraction < 0f)
		{
			return x * (1f + fraction);
		}
		return x + (1f - x) * fraction;
	}

	private static void RGBToHSV(Color c, out float h, out float s, out float v)
	{
		float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
		float min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
		float delta = max - min;
		v = max;
		s = max > 0f ? delta / max : 0f;
		if (delta <= 0f)
		{
			h = 0f;
			return;
		}
		if (max == c.r)
		{
			h = (c.g - c.b) / delta;
		}
		else if (max == c.g)
		{
			h = 2f + (c.b - c.r) / delta;
		}
		else
		{
			h = 4f + (c.r - c.g) / delta;
		}
		h /= 6f;
		if (h < 0f)
		{
			h += 1f;
		}
	}

	private static Color HSVToRGB(float h, float s, float v)
	{
		if (s <= 0f)
		{
			return new Color(v, v, v, 1f);
		}
		float sector = (h - Mathf.Floor(h)) * 6f;
		int i = (int)Mathf.Floor(sector);
		float f = sector - i;
		float p = v * (1f - s);
		float q = v * (1f - s * f);
		float t = v * (1f - s * (1f - f));
		switch (i % 6)
		{
			case 0: return new Color(v, t, p, 1f);
			case 1: return new Color(q, v, p, 1f);
			case 2: return new Color(p, v, t, 1f);
			case 3: return new Color(p, q, v, 1f);
			case 4: return new Color(t, p, v, 1f);
			default: return new Color(v, p, q, 1f);
		}
	}
}
