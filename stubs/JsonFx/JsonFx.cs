// Stand-in for the JsonFx serializer (JsonFx.Json): JsonWriter writes an object's public fields and
// read-write properties as JSON (System.Text.Json does the writing), leaving out [JsonIgnore] members.
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class JsonIgnoreAttribute : Attribute
    {
    }

    public class JsonWriter
    {
        static readonly JsonSerializerOptions options = CreateOptions();

        public static string Serialize(object value)
        {
            if (value == null)
            {
                return "null";
            }
            return JsonSerializer.Serialize(value, value.GetType(), options);
        }

        static JsonSerializerOptions CreateOptions()
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(LeaveOutMembers);
            var o = new JsonSerializerOptions
            {
                IncludeFields = true,
                TypeInfoResolver = resolver,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            };
            o.Converters.Add(new JsonStringEnumConverter());
            o.Converters.Add(new DateTimeWriter());
            return o;
        }

        static void LeaveOutMembers(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            bool anonymous = info.Type.IsDefined(typeof(CompilerGeneratedAttribute), false);
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                MemberInfo member = info.Properties[i].AttributeProvider as MemberInfo;
                if (member == null)
                {
                    continue;
                }
                bool ignored = member.IsDefined(typeof(JsonIgnoreAttribute), true)
                    || member.IsDefined(typeof(Pathfinding.Serialization.JsonFx.JsonIgnoreAttribute), true);
                var field = member as FieldInfo;
                var property = member as PropertyInfo;
                if (!anonymous && field != null && field.IsInitOnly)
                {
                    ignored = true;
                }
                if (!anonymous && property != null && property.GetSetMethod() == null)
                {
                    ignored = true;
                }
                if (ignored)
                {
                    info.Properties.RemoveAt(i);
                }
            }
        }

        sealed class DateTimeWriter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                return DateTime.Parse(reader.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            }

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
            {
                if (value.Kind == DateTimeKind.Local)
                {
                    value = value.ToUniversalTime();
                }
                writer.WriteStringValue(value.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", CultureInfo.InvariantCulture));
            }
        }
    }
}

namespace Pathfinding.Serialization.JsonFx
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class JsonIgnoreAttribute : Attribute
    {
    }
}
