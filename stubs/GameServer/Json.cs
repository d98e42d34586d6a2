// Part of the plain stand-in for the game's server (not the real server): small helpers over
// System.Text.Json's nodes for reading requests and building replies.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>Reading values out of JSON objects without throwing, and writing count tables.</summary>
    public static class Json
    {
        public static JsonObject TryParseObject(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                return JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Str(JsonObject o, string key)
        {
            JsonNode n = o == null ? null : o[key];
            if (n == null)
                return null;
            JsonValue v = n as JsonValue;
            string s;
            if (v != null && v.TryGetValue(out s))
                return s;
            return n.ToJsonString();
        }

        public static long Long(JsonObject o, string key)
        {
            JsonValue v = (o == null ? null : o[key]) as JsonValue;
            if (v == null)
                return 0;
            long l;
            int i;
            double d;
            string s;
            if (v.TryGetValue(out l)) return l;
            if (v.TryGetValue(out i)) return i;
            if (v.TryGetValue(out d)) return (long)d;
            if (v.TryGetValue(out s) && long.TryParse(s, out l)) return l;
            return 0;
        }

        public static bool Bool(JsonObject o, string key)
        {
            JsonValue v = (o == null ? null : o[key]) as JsonValue;
            bool b;
            string s;
            if (v == null) return false;
            if (v.TryGetValue(out b)) return b;
            if (v.TryGetValue(out s)) return s == "true" || s == "1";
            return Long(o, key) != 0;
        }

        /// <summary>The strings of a JSON array; an absent or non-array value gives an empty list.</summary>
        public static List<string> Strings(JsonObject o, string key)
        {
            var list = new List<string>();
            JsonArray a = (o == null ? null : o[key]) as JsonArray;
            if (a == null)
                return list;
            foreach (JsonNode n in a)
            {
                if (n != null)
                    list.Add(n is JsonValue && n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString());
            }
            return list;
        }

        /// <summary>Replaces the table's contents with a {name: number} object's; null leaves it.</summary>
        public static void ReadCounts(JsonObject o, Dictionary<string, int> into)
        {
            if (o == null)
                return;
            into.Clear();
            foreach (KeyValuePair<string, JsonNode> pair in o)
                into[pair.Key] = (int)Long(o, pair.Key);
        }

        public static JsonObject Counts(Dictionary<string, int> counts, string keyPrefix = "")
        {
            var o = new JsonObject();
            foreach (KeyValuePair<string, int> pair in counts)
                o[keyPrefix + pair.Key] = pair.Value;
            return o;
        }
    }
}
