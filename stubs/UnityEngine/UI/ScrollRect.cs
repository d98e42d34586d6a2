// Stand-in for Unity's ScrollRect: a drag moves the content with the pointer; after it the content
// glides on with its velocity (slowing by the deceleration rate) and an elastic one springs back inside
// the view, over the engine's simulated time. The normalized position is computed from the content's
// and view's rects; onValueChanged is called when the content has moved.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        [NonSerialized] Vector2 m_Velocity;
        [NonSerialized] bool m_Dragging;
        [NonSerialized] Vector2 m_PointerStart;
        [NonSerialized] Vector2 m_ContentStart;
        [NonSerialized] Vector2 m_PrevPosition;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        RectTransform ViewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

        public void StopMovement() { m_Velocity = Vector2.zero; }

        // The view's and the content's rects, both in the view's local space.
        void Bounds(out Rect view, out Rect content)
        {
            RectTransform v = ViewRect;
            view = v.rect;
            Rect r = m_Content.rect;
            Vector2 a = v.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMin, r.yMin, 0f)));
            Vector2 b = v.InverseTransformPoint(m_Content.TransformPoint(new Vector3(r.xMax, r.yMax, 0f)));
            content = new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
        }

        float GetNormalized(int axis)
        {
            if (m_Content == null || ViewRect == null) return 0f;
            Rect view, content;
            Bounds(out view, out content);
            float hidden = content.size[axis] - view.size[axis];
            // Content no larger than the view gives 0 here; Unity gives 1 when the view's lower
            // edge lies past the content's and 0 otherwise.
            return hidden <= 0f ? 0f : (view.min[axis] - content.min[axis]) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            if (m_Content == null || ViewRect == null) return;
            Rect view, content;
            Bounds(out view, out content);
            float hidden = content.size[axis] - view.size[axis];
            var shift = Vector2.zero;
            shift[axis] = view.min[axis] - value * hidden - content.min[axis];
            if (Math.Abs(shift[axis]) < 0.001f) return;
            m_Content.anchoredPosition += ToContentSpace(shift);
            m_Velocity[axis] = 0f;
        }

        // A shift in the view's space, as a shift of the content's anchored position.
        Vector2 ToContentSpace(Vector2 shift)
        {
            Transform p = m_Content.parent;
            RectTransform v = ViewRect;
            if (p == null || p == v) return shift;
            return p.InverseTransformPoint(v.TransformPoint(shift)) - p.InverseTransformPoint(v.TransformPoint(Vector3.zero));
        }

        // How far the content (moved by shift, in view space) must move back to stay inside the view.
        Vector2 Overflow(Vector2 shift)
        {
            var back = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return back;
            Rect view, content;
            Bounds(out view, out content);
            for (int axis = 0; axis < 2; axis++)
            {
                if (!(axis == 0 ? m_Horizontal : m_Vertical)) continue;
                float min = content.min[axis] + shift[axis], max = content.max[axis] + shift[axis];
                float low = view.min[axis], high = view.max[axis];
                if (max - min < high - low) { if (max > high) back[axis] = high - max; else if (min < low) back[axis] = low - min; }
                else if (min > low) back[axis] = low - min;
                else if (max < high) back[axis] = high - max;
            }
            return back;
        }

        void MoveContent(Vector2 position)
        {
            Vector2 now = m_Content.anchoredPosition;
            if (!m_Horizontal) position.x = now.x;
            if (!m_Vertical) position.y = now.y;
            if (position != now) m_Content.anchoredPosition = position;
        }

        /// <summary>
        /// The velocity is cleared for any button here; Unity's ScrollRect does so only for the
        /// left button.
        /// </summary>
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { m_Velocity = Vector2.zero; }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null || ViewRect == null) return;
            m_PointerStart = ViewRect.InverseTransformPoint(eventData.position);
            m_ContentStart = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            Vector2 pointer = ViewRect.InverseTransformPoint(eventData.position);
            Vector2 position = m_ContentStart + ToContentSpace(pointer - m_PointerStart);
            Vector2 back = Overflow(pointer - m_PointerStart - (m_Content.anchoredPosition - m_ContentStart));
            // Elastic drags take back half the overflow here; Unity applies a rubber-band curve
            // that depends on the overflow and on the view's size.
            if (m_MovementType == MovementType.Clamped) position += ToContentSpace(back);
            else if (m_MovementType == MovementType.Elastic) position += ToContentSpace(back * 0.5f);
            MoveContent(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
        }

        protected override void OnEnable()
        {
            if (m_Content != null) m_PrevPosition = m_Content.anchoredPosition;
        }

        void LateUpdate()
        {
            if (m_Content == null || ViewRect == null) return;
            float dt = Time.unscaledDeltaTime;
            Vector2 position = m_Content.anchoredPosition;
            if (!m_Dragging && dt > 0f)
            {
                Vector2 back = Overflow(Vector2.zero);
                for (int axis = 0; axis < 2; axis++)
                {
                    if (m_MovementType == MovementType.Elastic && back[axis] != 0f)
                    {
                        // The spring closes a dt/elasticity share of the gap each frame, so 0.016
                        // / 0.1 closes 16% of it; Unity eases back with Mathf.SmoothDamp and uses
                        // the elasticity as the smoothing time.
                        float step = back[axis] * Mathf.Clamp01(dt / Math.Max(m_Elasticity, 0.0001f));
                        position += ToContentSpace(axis == 0 ? new Vector2(step, 0f) : new Vector2(0f, step));
                        m_Velocity[axis] = 0f;
                    }
                    else if (m_Inertia && m_Velocity[axis] != 0f)
                    {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, dt);
                        if (Math.Abs(m_Velocity[axis]) < 1f) m_Velocity[axis] = 0f;
                        position[axis] += m_Velocity[axis] * dt;
                    }
                    else m_Velocity[axis] = 0f;
                }
                MoveContent(position);
                if (m_MovementType == MovementType.Clamped) MoveContent(m_Content.anchoredPosition + ToContentSpace(Overflow(Vector2.zero)));
            }
            else if (m_Dragging && m_Inertia && dt > 0f)
            {
                m_Velocity = Vector2.Lerp(m_Velocity, (position - m_PrevPosition) / dt, Mathf.Clamp01(dt * 10f));
            }
            if (m_Content.anchoredPosition != m_PrevPosition)
            {
                m_PrevPosition = m_Content.anchoredPosition;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}
