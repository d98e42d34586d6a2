// Stand-in for Unity's UI graphics and Text: state only (text, font settings, colour, material); a text's
// preferred size and line count are measured plainly from its characters and font size. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }

    public sealed class TextGenerator
    {
        readonly UI.Text owner;
        internal TextGenerator(UI.Text owner) { this.owner = owner; }
        /// <summary>
        /// In this stub, lineCount re-measures the owner's current text at each read, while Unity's
        /// TextGenerator reports the lines from its last Populate call.
        /// </summary>
        public int lineCount { get { return owner.Lines(owner.WrapWidth()).Count; } }
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        /// <summary>
        /// The body is empty here, so nothing is cleared, while Unity's VertexHelper.Clear empties
        /// its vertex, colour, UV and index lists.
        /// </summary>
        public void Clear() { }
    }

    public static class GraphicRegistry
    {
        static readonly Dictionary<Canvas, List<Graphic>> graphics = new Dictionary<Canvas, List<Graphic>>();

        public static void RegisterGraphicForCanvas(Canvas c, Graphic graphic)
        {
            if (c == null) return;
            List<Graphic> list;
            if (!graphics.TryGetValue(c, out list)) graphics[c] = list = new List<Graphic>();
            if (!list.Contains(graphic)) list.Add(graphic);
        }

        public static void UnregisterGraphicForCanvas(Canvas c, Graphic graphic)
        {
            List<Graphic> list;
            if (c == null || !graphics.TryGetValue(c, out list)) return;
            list.Remove(graphic);
            if (list.Count == 0) graphics.Remove(c);
        }
    }

    public abstract class Graphic : UIBehaviour
    {
        static Material defaultUI;

        // Kept as object so that the views table leaves it empty: no material means the default one.
        [SerializeField] object m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [NonSerialized] Canvas registeredWith;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (defaultUI == null) defaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                return defaultUI;
            }
        }

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material
        {
            get { Material m = m_Material as Material; return m != null ? m : defaultGraphicMaterial; }
            set { m_Material = value; }
        }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.gameObject.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        /// <summary>
        /// Here the result is isActiveAndEnabled alone, and sp, eventCamera and any
        /// ICanvasRaycastFilter components on the parents (such as a CanvasGroup) are ignored,
        /// unlike Unity's Graphic.Raycast, which consults them.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return isActiveAndEnabled; }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

        protected override void OnEnable()
        {
            registeredWith = canvas;
            GraphicRegistry.RegisterGraphicForCanvas(registeredWith, this);
        }

        protected override void OnDisable()
        {
            GraphicRegistry.UnregisterGraphicForCanvas(registeredWith, this);
            registeredWith = null;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        static readonly Regex RichTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);

        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] TextAnchor m_Alignment;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] bool m_RichText = true;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }

        /// <summary>
        /// Every read builds a new generator here, whereas Unity's Text hands back one cached
        /// generator instance.
        /// </summary>
        public TextGenerator cachedTextGenerator { get { return new TextGenerator(this); } }

        // Each character is half the font size wide; a line is the font size times the line spacing high.
        float CharWidth { get { return m_FontSize * 0.5f; } }

        public virtual float preferredWidth
        {
            get
            {
                float widest = 0f;
                foreach (string line in Lines(0f)) widest = Math.Max(widest, line.Length * CharWidth);
                return widest;
            }
        }

        public virtual float preferredHeight { get { return Lines(WrapWidth()).Count * m_FontSize * m_LineSpacing; } }

        internal float WrapWidth()
        {
            RectTransform rt = rectTransform;
            return m_HorizontalOverflow == HorizontalWrapMode.Wrap && rt != null ? rt.rect.width : 0f;
        }

        // The lines the text breaks into at the given width (0: only at line breaks); a word longer
        // than the width is broken where the width ends.
        internal List<string> Lines(float width)
        {
            string shown = m_RichText ? RichTag.Replace(m_Text, "") : m_Text;
            var lines = new List<string>();
            int fit = width > 0f && CharWidth > 0f ? Math.Max(1, (int)(width / CharWidth)) : int.MaxValue;
            foreach (string paragraph in shown.Replace("\r\n", "\n").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (candidate.Length <= fit) { line = candidate; continue; }
                    if (line.Length > 0) lines.Add(line);
                    line = word;
                    while (line.Length > fit) { lines.Add(line.Substring(0, fit)); line = line.Substring(fit); }
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
