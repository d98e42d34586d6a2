// Stand-ins for Unity's textures, sprites, materials, shaders and fonts: each keeps its size, pixels,
// bytes and properties; nothing is uploaded or drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, DefaultHDR = 9 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpriteMeshType { FullRect, Tight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width;
        [SerializeField] internal int m_Height;

        protected Texture() { }

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] m_Bytes;
        Color[] m_Pixels;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            m_Bytes = (byte[])data.Clone();
            // The data is never decoded into pixels here, so GetPixel gives clear and EncodeToPNG
            // gives blank pixels after loading a JPEG, unlike Unity, which decodes the image.
            m_Pixels = null;
            int w, h;
            if (ImageSize(data, out w, out h)) { m_Width = w; m_Height = h; }
            // True is returned for any non-empty data, even when no size could be read, unlike
            // Unity, which returns false for data it cannot load.
            return true;
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte marker = d[i + 1];
                int length = (d[i + 2] << 8) | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return true;
                }
                i += 2 + length;
            }
            return false;
        }

        /// <summary>
        /// makeNoLongerReadable is ignored in this stub, so pixels stay readable, unlike Unity.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        Color[] Pixels()
        {
            if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color[Math.Max(0, m_Width * m_Height)];
            return m_Pixels;
        }

        public Color GetPixel(int x, int y)
        {
            // A texture whose pixels were never set gives clear here, unlike Unity, which returns
            // its decoded or stored colour.
            if (m_Pixels == null || m_Width <= 0 || m_Height <= 0) return Color.clear;
            // Coordinates are always clamped, whatever wrapMode says, unlike Unity, which repeats
            // them when the wrap mode is Repeat.
            x = Math.Max(0, Math.Min(m_Width - 1, x));
            y = Math.Max(0, Math.Min(m_Height - 1, y));
            return Pixels()[y * m_Width + x];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels()[y * m_Width + x] = color;
        }
        public Color[] GetPixels() { return (Color[])Pixels().Clone(); }
        public void SetPixels(Color[] colors)
        {
            Color[] p = Pixels();
            Array.Copy(colors, p, Math.Min(colors.Length, p.Length));
        }

        public byte[] EncodeToPNG()
        {
            // PNG bytes that were loaded and not changed since are handed back as they are, unlike
            // Unity, which encodes the pixels again.
            if (m_Pixels == null && m_Bytes != null && m_Bytes.Length > 8 && m_Bytes[0] == 0x89 && m_Bytes[1] == 'P') return (byte[])m_Bytes.Clone();
            int w = Math.Max(1, m_Width), h = Math.Max(1, m_Height);
            var raw = new byte[h * (w * 4 + 1)];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color32 c = GetPixel(x, h - 1 - y);
                    int o = y * (w * 4 + 1) + 1 + x * 4;
                    raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b; raw[o + 3] = c.a;
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            BigEndian(header, 0, w); BigEndian(header, 4, h);
            header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header);
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            BigEndian(b, 0, data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            Array.Copy(data, 0, b, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            BigEndian(b, 8 + data.Length, (int)~crc);
            s.Write(b, 0, b.Length);
        }
    }

    public class RenderTexture : Texture
    {
        [NonSerialized] bool created;
        public int depth;
        public RenderTextureFormat format;

        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format;
        }

        public bool Create() { created = true; return true; }
        public bool IsCreated() { return created; }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] float m_PixelsPerUnit = 100f;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            if (texture == null) return null;
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit, name = "" };
        }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null) m_Texture = new Texture2D((int)m_Rect.width, (int)m_Rect.height) { name = name };
                return m_Texture;
            }
        }
        public Rect rect { get { return m_Rect; } }
        public Vector2 pivot { get { return new Vector2(m_Pivot.x * m_Rect.width, m_Pivot.y * m_Rect.height); } }
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
                return new Bounds(new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0f), size);
            }
        }
    }

    public class Material : Object
    {
        [SerializeField] Shader m_Shader;
        List<string> propertyNames = new List<string>();
        List<object> propertyValues = new List<object>();

        Material() { }
        public Material(Shader shader) { m_Shader = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            propertyNames = new List<string>(source.propertyNames);
            propertyValues = new List<object>(source.propertyValues);
            name = source.name;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        object Get(string property)
        {
            int i = propertyNames.IndexOf(property);
            return i < 0 ? null : propertyValues[i];
        }
        void Set(string property, object value)
        {
            int i = propertyNames.IndexOf(property);
            if (i < 0) { propertyNames.Add(property); propertyValues.Add(value); }
            else propertyValues[i] = value;
        }

        /// <summary>
        /// _Color and _MainTex are reported for every material regardless of shader, unlike Unity,
        /// which asks the shader.
        /// </summary>
        public bool HasProperty(string propertyName) { return propertyName == "_Color" || propertyName == "_MainTex" || propertyNames.Contains(propertyName); }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Color GetColor(string propertyName)
        {
            object v = Get(propertyName);
            // A property never set gives white for _Color and clear otherwise, not the default
            // declared by the shader as in Unity.
            return v is Color ? (Color)v : propertyName == "_Color" ? Color.white : Color.clear;
        }
        public void SetColor(string propertyName, Color color) { Set(propertyName, color); }

        public float GetFloat(string propertyName) { object v = Get(propertyName); return v is float ? (float)v : 0f; }
        public void SetFloat(string propertyName, float value) { Set(propertyName, value); }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Texture GetTexture(string propertyName) { return Get(propertyName) as Texture; }
        public void SetTexture(string propertyName, Texture texture) { Set(propertyName, texture); }

        public Vector2 mainTextureOffset { get { object v = Get("_MainTex_Offset"); return v is Vector2 ? (Vector2)v : Vector2.zero; } set { Set("_MainTex_Offset", value); } }
        public Vector2 mainTextureScale { get { object v = Get("_MainTex_Scale"); return v is Vector2 ? (Vector2)v : Vector2.one; } set { Set("_MainTex_Scale", value); } }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        Shader() { }

        public static Shader Find(string name)
        {
            Shader s;
            // A shader is made for any name, so this never returns null, unlike Unity, which
            // returns null when no shader has that name.
            if (!found.TryGetValue(name, out s) || !s) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        /// <summary>
        /// The size is ignored here.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname); }
    }
}
