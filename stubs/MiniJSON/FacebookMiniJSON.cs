// Stand-in for the copy of MiniJSON that the Facebook SDK carries (namespace Facebook.MiniJSON): the same parser and writer.
using System;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return global::MiniJSON.Json.Deserialize(json);
        }

        public static string Serialize(object obj)
        {
            return global::MiniJSON.Json.Serialize(obj);
        }
    }
}
