// Stand-in for the MiniJSON script (namespace MiniJSON): parses JSON into Dictionary<string, object>,
// List<object>, string, long, double, bool and null (System.Text.Json reads the text), and writes them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                // Comments in the text are skipped here. MiniJSON's own parser has no notion of
                // comments.
                var options = new JsonReaderOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip, AllowMultipleValues = true };
                var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json), options);
                if (!reader.Read())
                {
                    return null;
                }
                return ReadValue(ref reader);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ReadValue(ref Utf8JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.StartObject:
                    var dict = new Dictionary<string, object>();
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
                    {
                        string key = reader.GetString();
                        reader.Read();
                        dict[key] = ReadValue(ref reader);
                    }
                    return dict;
                case JsonTokenType.StartArray:
                    var list = new List<object>();
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                    {
                        list.Add(ReadValue(ref reader));
                    }
                    return list;
                case JsonTokenType.String:
                    return reader.GetString();
                case JsonTokenType.Number:
                    long l;
                    string text = Encoding.UTF8.GetString(reader.ValueSpan);
                    // A number becomes a double here when its text has '.', 'e' or 'E', or when it
                    // does not fit a long. MiniJSON's own parser checks only for '.' and returns
                    // the long its failed parse leaves, 0. For example, "1e3" gives 1000.0 here
                    // but 0 in MiniJSON, and "99999999999999999999" gives a double here but 0
                    // there.
                    if (text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && reader.TryGetInt64(out l))
                    {
                        return l;
                    }
                    return reader.GetDouble();
                case JsonTokenType.True:
                    return true;
                case JsonTokenType.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Serialize(object obj)
        {
            var builder = new StringBuilder();
            SerializeValue(obj, builder);
            return builder.ToString();
        }

        static void SerializeValue(object value, StringBuilder builder)
        {
            IList list;
            IDictionary dict;
            string s;
            if (value == null)
            {
                builder.Append("null");
            }
            else if ((s = value as string) != null)
            {
                SerializeString(s, builder);
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if ((list = value as IList) != null)
            {
                builder.Append('[');
                bool first = true;
                foreach (object item in list)
                {
                    if (!first) builder.Append(',');
                    SerializeValue(item, builder);
                    first = false;
                }
                builder.Append(']');
            }
            else if ((dict = value as IDictionary) != null)
            {
                builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry e in dict)
                {
                    if (!first) builder.Append(',');
                    SerializeString(e.Key.ToString(), builder);
                    builder.Append(':');
                    SerializeValue(e.Value, builder);
                    first = false;
                }
                builder.Append('}');
            }
            else if (value is char)
            {
                SerializeString(new string((char)value, 1), builder);
            }
            else if (value is float)
            {
                builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is int || value is uint || value is long || value is sbyte || value is byte || value is short || value is ushort || value is ulong)
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is double || value is decimal)
            {
                builder.Append(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
            }
            else
            {
                SerializeString(value.ToString(), builder);
            }
        }

        static void SerializeString(string str, StringBuilder builder)
        {
            builder.Append('"');
            foreach (char c in str)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c >= 32 && c <= 126)
                        {
                            builder.Append(c);
                        }
                        else
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        break;
                }
            }
            builder.Append('"');
        }
    }
}
