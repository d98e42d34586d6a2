// Stand-in for the SimpleJSON library (JSONNode/JSONClass/JSONArray/JSONData) in the renamed copy under
// Cymetec_SimpleJSON. System.Text.Json reads the text; values are kept as text, as SimpleJSON keeps them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Cymetec_SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (JsonDocument doc = JsonDocument.Parse(aJSON, options))
            {
                return FromElement(doc.RootElement);
            }
        }

        static JSONNode FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JSONClass();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        obj[p.Name] = FromElement(p.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    var arr = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        arr.Add(FromElement(item));
                    }
                    return arr;
                case JsonValueKind.String:
                    return new JSONData(e.GetString());
                default:
                    return new JSONData(e.GetRawText());
            }
        }
    }

    public class JSONNode
    {
        public virtual JSONNode this[string aKey]
        {
            get { return null; }
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual IEnumerable<JSONNode> Childs
        {
            get { yield break; }
        }

        public virtual int AsInt
        {
            get
            {
                int v;
                // AsInt and AsFloat parse with the invariant culture, so "1.5" reads as 1.5 in any
                // locale; SimpleJSON's own getters parse with the current culture.
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
            }
        }

        public virtual float AsFloat
        {
            get
            {
                float v;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f;
            }
        }

        public virtual bool AsBool
        {
            get
            {
                bool v;
                return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value);
            }
        }

        public virtual JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && a is JSONLazyCreator)
            {
                return true;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 32) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }

    public class JSONClass : JSONNode
    {
        readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
        readonly List<string> m_Keys = new List<string>();

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                // Assigning through a missing key's node, as in node["a"]["b"] = x or
                // node["a"].Value = x, is dropped here; SimpleJSON's lazy creator adds the new
                // node to its parent.
                return m_Dict.TryGetValue(aKey, out node) ? node : new JSONLazyCreator();
            }
            set
            {
                if (!m_Dict.ContainsKey(aKey))
                {
                    m_Keys.Add(aKey);
                }
                m_Dict[aKey] = value;
            }
        }

        public override int Count
        {
            get { return m_Dict.Count; }
        }

        public IEnumerable<string> Keys
        {
            get { return m_Keys; }
        }

        public override IEnumerable<JSONNode> Childs
        {
            get
            {
                foreach (string key in m_Keys)
                {
                    yield return m_Dict[key];
                }
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder("{");
            foreach (string key in m_Keys)
            {
                if (sb.Length > 1) sb.Append(", ");
                sb.Append('"').Append(Escape(key)).Append("\":").Append(m_Dict[key] == null ? "null" : m_Dict[key].ToString());
            }
            return sb.Append('}').ToString();
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> m_List = new List<JSONNode>();

        public override int Count
        {
            get { return m_List.Count; }
        }

        public void Add(JSONNode aItem)
        {
            m_List.Add(aItem);
        }

        public override IEnumerable<JSONNode> Childs
        {
            get { return m_List; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder("[");
            foreach (JSONNode item in m_List)
            {
                if (sb.Length > 1) sb.Append(", ");
                sb.Append(item == null ? "null" : item.ToString());
            }
            return sb.Append(']').ToString();
        }
    }

    public class JSONData : JSONNode
    {
        string m_Data;

        public JSONData(string aData)
        {
            m_Data = aData;
        }

        public override string Value
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public override string ToString()
        {
            return "\"" + Escape(m_Data) + "\"";
        }
    }

    internal class JSONLazyCreator : JSONNode
    {
        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(); }
            set { }
        }

        public override string ToString()
        {
            return "";
        }
    }
}
