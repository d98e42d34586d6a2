using UnityEngine;

/// <summary>
/// Width and height of a RectTransform as laid out (its rect), and setters that change them
/// through sizeDelta while keeping the anchors.
/// </summary>
public static class RectTransformExtensions
{
	public static float GetWidth(this RectTransform rt)
	{
		return rt.rect.width;
	}

	public static float GetHeight(this RectTransform rt)
	{
		return rt.rect.height;
	}

	public static Vector2 GetSize(this RectTransform rt)
	{
		return rt.rect.size;
	}

	/// <summary>
	/// Makes the rect width exactly width; with stretched anchors the parent's share is kept.
	/// </summary>
	public static void SetWidth(this RectTransform rt, float width)
	{
		Vector2 delta = rt.sizeDelta;
		delta.x += width - rt.rect.width;
		rt.sizeDelta = delta;
	}

	public static void SetHeight(this RectTransform rt, float height)
	{
		Vector2 delta = rt.sizeDelta;
		delta.y += height - rt.rect.height;
		rt.sizeDelta = delta;
	}

	public static void SetSize(this RectTransform rt, Vector2 size)
	{
		SetWidth(rt, size.x);
		SetHeight(rt, size.y);
	}
}
