// Stand-in for NGUI's UIButtonScale on uGUI: while enabled, a press scales the target by `pressed` and a
// release (or disabling the component) puts its scale back.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIButtonScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Transform tweenTarget;
    public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);

    [NonSerialized] Transform mTarget;
    [NonSerialized] Vector3 mScale;
    [NonSerialized] bool mPressed;

    Transform Target { get { return tweenTarget != null ? tweenTarget : transform; } }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!enabled || mPressed) return;
        mTarget = Target;
        mScale = mTarget.localScale;
        mPressed = true;
        mTarget.localScale = Vector3.Scale(mScale, pressed);
    }

    public void OnPointerUp(PointerEventData eventData) { Release(); }

    void OnDisable() { Release(); }

    void Release()
    {
        if (!mPressed) return;
        mPressed = false;
        if (mTarget != null) mTarget.localScale = mScale;
    }
}
