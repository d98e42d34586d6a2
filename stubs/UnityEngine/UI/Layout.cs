// Stand-in for Unity's UI layout: layout groups place (and, where they control it, size) their active
// children in rows, columns or a grid from their padding, spacing and alignment, whenever their
// children or sizes change (checked each frame) or a rebuild is forced; a canvas scaler sets its
// canvas's scale factor and size from the screen. Preferred sizes come from layout elements, texts,
// sprites and nested groups.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_MinWidth = -1f;
        [SerializeField] float m_MinHeight = -1f;
        [SerializeField] float m_PreferredWidth = -1f;
        [SerializeField] float m_PreferredHeight = -1f;

        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        [NonSerialized] int signature;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }

        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        protected List<RectTransform> Children()
        {
            var list = new List<RectTransform>();
            foreach (Transform t in transform)
            {
                var rt = t as RectTransform;
                if (rt != null && rt.gameObject.activeSelf) list.Add(rt);
            }
            return list;
        }

        // Fractions of the free space before the children: 0, 0.5 or 1 from the left, and from the top.
        protected float AlignFraction(int axis) { return axis == 0 ? (int)m_ChildAlignment % 3 * 0.5f : (int)m_ChildAlignment / 3 * 0.5f; }
        protected float Padding(int axis, bool start) { return axis == 0 ? (start ? m_Padding.left : m_Padding.right) : (start ? m_Padding.top : m_Padding.bottom); }
        protected float PaddingTotal(int axis) { return Padding(axis, true) + Padding(axis, false); }

        // Puts a child of the given size at the given distance from this rect's left (x) or top (y) edge.
        protected void Place(RectTransform child, int axis, float fromEdge, float size, bool setSize)
        {
            Rect r = rectTransform.rect;
            if (setSize)
            {
                Vector2 s = child.sizeDelta;
                s[axis] = size;
                child.sizeDelta = s;
            }
            // Only the position, and the size where asked, change here; Unity's layout groups also
            // reset the child's anchors to the top left and place it by anchoredPosition.
            Vector3 p = child.localPosition;
            p[axis] = axis == 0 ? r.xMin + fromEdge + size * child.pivot.x : r.yMax - fromEdge - size * (1f - child.pivot.y);
            child.localPosition = p;
        }

        internal abstract void Arrange();
        internal abstract float PreferredSize(int axis);

        internal static float Preferred(RectTransform rt, int axis)
        {
            float best = 0f;
            LayoutElement e = rt.GetComponent<LayoutElement>();
            if (e != null && e.enabled)
            {
                float min = axis == 0 ? e.minWidth : e.minHeight, pref = axis == 0 ? e.preferredWidth : e.preferredHeight;
                if (pref >= 0f) return Math.Max(pref, min);
                best = Math.Max(best, min);
            }
            Text text = rt.GetComponent<Text>();
            if (text != null && text.enabled) best = Math.Max(best, axis == 0 ? text.preferredWidth : text.preferredHeight);
            Image image = rt.GetComponent<Image>();
            // Every image type counts with its sprite's full rect size here; Unity divides by the
            // sprite's pixels per unit and, for sliced and tiled images, uses only the border
            // sizes.
            if (image != null && image.enabled && image.sprite != null) best = Math.Max(best, image.sprite.rect.size[axis]);
            LayoutGroup group = rt.GetComponent<LayoutGroup>();
            if (group != null && group.enabled) best = Math.Max(best, group.PreferredSize(axis));
            return best;
        }

        int Signature()
        {
            unchecked
            {
                int h = rectTransform.rect.size.GetHashCode();
                foreach (RectTransform c in Children())
                {
                    h = h * 31 + c.GetInstanceID();
                    h = h * 31 + c.sizeDelta.GetHashCode();
                    Text t = c.GetComponent<Text>();
                    if (t != null) h = h * 31 + t.text.GetHashCode() + t.fontSize;
                }
                return h;
            }
        }

        internal void Rebuild()
        {
            if (rectTransform == null) return;
            Arrange();
            signature = Signature();
        }

        protected override void OnEnable() { signature = 0; }

        void LateUpdate()
        {
            if (rectTransform != null && Signature() != signature) Rebuild();
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }
        public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; } }
        public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; } }

        protected abstract int MainAxis { get; }
        bool Controls(int axis) { return axis == 0 ? m_ChildControlWidth : m_ChildControlHeight; }
        bool Expands(int axis) { return axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight; }
        float ChildSize(RectTransform c, int axis) { return Controls(axis) ? Preferred(c, axis) : c.rect.size[axis]; }

        internal override float PreferredSize(int axis)
        {
            List<RectTransform> children = Children();
            float size = 0f;
            foreach (RectTransform c in children)
                size = axis == MainAxis ? size + ChildSize(c, axis) : Math.Max(size, ChildSize(c, axis));
            if (axis == MainAxis && children.Count > 1) size += m_Spacing * (children.Count - 1);
            return size + PaddingTotal(axis);
        }

        // The width is settled first, as a text's preferred height depends on it.
        internal override void Arrange()
        {
            List<RectTransform> children = Children();
            for (int axis = 0; axis < 2; axis++)
            {
                float inner = rectTransform.rect.size[axis] - PaddingTotal(axis);
                var sizes = new float[children.Count];
                for (int i = 0; i < sizes.Length; i++) sizes[i] = ChildSize(children[i], axis);
                if (axis == MainAxis)
                {
                    float total = m_Spacing * Math.Max(0, sizes.Length - 1);
                    foreach (float s in sizes) total += s;
                    // Extra space is shared only when the group also controls child sizes; in
                    // Unity, force expand without size control still spreads the children over the
                    // free space while leaving their sizes alone.
                    if (Controls(axis) && Expands(axis) && total < inner && sizes.Length > 0)
                    {
                        for (int i = 0; i < sizes.Length; i++) sizes[i] += (inner - total) / sizes.Length;
                        total = inner;
                    }
                    float at = Padding(axis, true) + (inner - total) * AlignFraction(axis);
                    for (int i = 0; i < sizes.Length; i++)
                    {
                        Place(children[i], axis, at, sizes[i], Controls(axis));
                        at += sizes[i] + m_Spacing;
                    }
                }
                else
                {
                    for (int i = 0; i < sizes.Length; i++)
                    {
                        if (Controls(axis) && Expands(axis)) sizes[i] = inner;
                        Place(children[i], axis, Padding(axis, true) + (inner - sizes[i]) * AlignFraction(axis), sizes[i], Controls(axis));
                    }
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override int MainAxis { get { return 0; } }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override int MainAxis { get { return 1; } }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        [SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Spacing;
        [SerializeField] Constraint m_Constraint;
        [SerializeField] int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }

        int Columns(int count, float width)
        {
            if (m_Constraint == Constraint.FixedColumnCount) return Math.Max(1, m_ConstraintCount);
            if (m_Constraint == Constraint.FixedRowCount) return Math.Max(1, (count + m_ConstraintCount - 1) / Math.Max(1, m_ConstraintCount));
            return Math.Max(1, (int)((width + m_Spacing.x) / Math.Max(0.001f, m_CellSize.x + m_Spacing.x)));
        }

        internal override float PreferredSize(int axis)
        {
            int count = Children().Count;
            // For the flexible constraint the preferred height here also uses the square-root
            // column count; Unity counts the columns from the group's current width when it works
            // out the height.
            int columns = m_Constraint == Constraint.Flexible ? (int)Math.Ceiling(Math.Sqrt(count)) : Columns(count, 0f);
            int lines = axis == 0 ? Math.Min(columns, count) : (count + columns - 1) / Math.Max(1, columns);
            return lines * m_CellSize[axis] + Math.Max(0, lines - 1) * m_Spacing[axis] + PaddingTotal(axis);
        }

        internal override void Arrange()
        {
            List<RectTransform> children = Children();
            if (children.Count == 0) return;
            Vector2 inner = rectTransform.rect.size - new Vector2(PaddingTotal(0), PaddingTotal(1));
            int columns = Math.Min(Columns(children.Count, inner.x), children.Count);
            int rows = (children.Count + columns - 1) / columns;
            var block = new Vector2(columns * m_CellSize.x + (columns - 1) * m_Spacing.x, rows * m_CellSize.y + (rows - 1) * m_Spacing.y);
            for (int i = 0; i < children.Count; i++)
            {
                int[] cell = { i % columns, i / columns };
                for (int axis = 0; axis < 2; axis++)
                {
                    float at = Padding(axis, true) + (inner[axis] - block[axis]) * AlignFraction(axis) + cell[axis] * (m_CellSize[axis] + m_Spacing[axis]);
                    Place(children[i], axis, at, m_CellSize[axis], true);
                }
            }
        }
    }

    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            // Only layout groups are rebuilt; Unity's rebuild also drives the other layout
            // controllers, such as ContentSizeFitter.
            foreach (LayoutGroup g in layoutRoot.GetComponentsInChildren<LayoutGroup>()) if (g.enabled) g.Rebuild();
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        [SerializeField] ScaleMode m_UiScaleMode;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Math.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        protected override void OnEnable() { Apply(); }
        void Update() { Apply(); }

        // A root screen-space canvas covers the screen: its size is the screen's divided by its scale.
        void Apply()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || canvas.renderMode == RenderMode.WorldSpace) return;
            float scale = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float w = Screen.width / Math.Max(1f, m_ReferenceResolution.x), h = Screen.height / Math.Max(1f, m_ReferenceResolution.y);
                // Match width or height blends the two ratios linearly here, while Unity blends
                // their base-2 logarithms: with ratios 1 and 4 and a match of 0.5 this gives 2.5,
                // and Unity gives 2.
                scale = m_ScreenMatchMode == ScreenMatchMode.Expand ? Math.Min(w, h) : m_ScreenMatchMode == ScreenMatchMode.Shrink ? Math.Max(w, h) : Mathf.Lerp(w, h, m_MatchWidthOrHeight);
            }
            else if (m_UiScaleMode == ScaleMode.ConstantPhysicalSize) scale = Screen.dpi / 96f;
            // The physical mode divides the dpi by 96 here; Unity divides it by the dots per
            // chosen physical unit (72 for its default, points) and uses a fallback dpi when
            // Screen.dpi is 0.
            canvas.scaleFactor = scale;
            var rt = transform as RectTransform;
            if (rt == null || transform.parent != null) return;
            rt.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            if (canvas.renderMode != RenderMode.ScreenSpaceOverlay) return;
            rt.localScale = new Vector3(scale, scale, scale);
            rt.localPosition = new Vector3(Screen.width * rt.pivot.x, Screen.height * rt.pivot.y, 0f);
        }
    }

    public class GraphicRaycaster : BaseRaycaster { }
}
