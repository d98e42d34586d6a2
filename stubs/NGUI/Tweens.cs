// Stand-ins for NGUI's tweeners on uGUI objects: each lerps from `from` to `to` by the tweener's factor
// and writes the value to its object (position, rotation, scale, a Graphic's colour, the rect's width).
using UnityEngine;
using UnityEngine.UI;

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace = false;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        Vector3 v = from * (1f - factor) + to * factor;
        if (worldSpace) transform.position = v; else transform.localPosition = v;
    }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool quaternionLerp = false;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localRotation = quaternionLerp
            ? Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor)
            : Quaternion.Euler(new Vector3(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor)));
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localScale = from * (1f - factor) + to * factor;
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;
    public Transform target;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        Graphic g = (target != null ? target : transform).GetComponent<Graphic>();
        if (g != null) g.color = Color.Lerp(from, to, factor);
    }
}

public class TweenWidth : UITweener
{
    public float from = 100f;
    public float to = 100f;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        var rt = transform as RectTransform;
        // Only sizeDelta.x is set, which equals the rect's width only when its horizontal anchors
        // coincide; NGUI's TweenWidth sets a UIWidget's width instead.
        if (rt != null) rt.sizeDelta = new Vector2(from * (1f - factor) + to * factor, rt.sizeDelta.y);
    }
}
