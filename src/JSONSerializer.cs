using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using MiniJSON;

/// <summary>
/// Writes an object as JSON and reads one back, by reflection over its type: an object becomes a
/// JSON object of its public instance fields (by field name), a List or array a JSON array, a
/// Dictionary with string keys a JSON object, an enum its name; strings, numbers and bools stay as
/// they are. Reading fills a new object of the type from the JSON the same way; keys the type has
/// no field for are skipped, and fields the JSON leaves out keep their defaults.
/// </summary>
public static class JSONSerializer
{
	/// <summary>
	/// The JSON text of obj (read as the given type); indented with tabs, one value a line, when
	/// prettyPrint is set.
	/// </summary>
	public static string Serialize(Type type, object obj, bool prettyPrint)
	{
		StringBuilder builder = new StringBuilder();
		Write(ToJsonValue(type, obj), builder, prettyPrint, 0);
		return builder.ToString();
	}

	/// <summary>
	/// A new object of the type filled from the JSON text; null when the text is not JSON. A value
	/// that does not fit its field's type throws.
	/// </summary>
	public static object Deserialize(Type type, string json)
	{
		object parsed = Json.Deserialize(json);
		if (parsed == null)
		{
			return null;
		}
		return FromJsonValue(type, parsed);
	}

	/// <summary>
	/// The value as MiniJSON values: Dictionary, List, string, number, bool or null.
	/// </summary>
	private static object ToJsonValue(Type type, object value)
	{
		if (value == null)
		{
			return null;
		}
		if (type == null || type == typeof(object))
		{
			type = value.GetType();
		}
		if (value is string || value is bool || type.IsPrimitive || value is decimal)
		{
			return value;
		}
		if (type.IsEnum)
		{
			return value.ToString();
		}
		IDictionary dictionary = value as IDictionary;
		if (dictionary != null)
		{
			Type valueType = GetDictionaryValueType(type);
			Dictionary<string, object> result = new Dictionary<string, object>();
			foreach (DictionaryEntry entry in dictionary)
			{
				result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ToJsonValue(valueType, entry.Value);
			}
			return result;
		}
		IList list = value as IList;
		if (list != null)
		{
			Type itemType = GetListItemType(type);
			List<object> result = new List<object>();
			foreach (object item in list)
			{
				result.Add(ToJsonValue(itemType, item));
			}
			return result;
		}
		Dictionary<string, object> fields = new Dictionary<string, object>();
		foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			fields[field.Name] = ToJsonValue(field.FieldType, field.GetValue(value));
		}
		return fields;
	}

	/// <summary>
	/// The MiniJSON value as a value of the type.
	/// </summary>
	private static object FromJsonValue(Type type, object value)
	{
		if (value == null)
		{
			return null;
		}
		if (type == typeof(object))
		{
			return value;
		}
		if (type == typeof(string))
		{
			return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		if (type.IsEnum)
		{
			string name = value as string;
			return name != null ? Enum.Parse(type, name, true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
		}
		if (type == typeof(bool) || type.IsPrimitive || type == typeof(decimal))
		{
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
		Type nullable = Nullable.GetUnderlyingType(type);
		if (nullable != null)
		{
			return FromJsonValue(nullable, value);
		}
		if (type.IsArray)
		{
			List<object> items = (List<object>)value;
			Type itemType = type.GetElementType();
			Array array = Array.CreateInstance(itemType, items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				array.SetValue(FromJsonValue(itemType, items[i]), i);
			}
			return array;
		}
		object result = Activator.CreateInstance(type);
		IDictionary dictionary = result as IDictionary;
		if (dictionary != null)
		{
			Type keyType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(string);
			Type valueType = GetDictionaryValueType(type);
			foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)value)
			{
				dictionary[FromJsonValue(keyType, entry.Key)] = FromJsonValue(valueType, entry.Value);
			}
			return result;
		}
		IList list = result as IList;
		if (list != null)
		{
			Type itemType = GetListItemType(type);
			foreach (object item in (List<object>)value)
			{
				list.Add(FromJsonValue(itemType, item));
			}
			return result;
		}
		Dictionary<string, object> fields = (Dictionary<string, object>)value;
		foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			object fieldValue;
			if (fields.TryGetValue(field.Name, out fieldValue))
			{
				field.SetValue(result, FromJsonValue(field.FieldType, fieldValue));
			}
		}
		return result;
	}

	private static Type GetDictionaryValueType(Type type)
	{
		return type.IsGenericType && type.GetGenericArguments().Length == 2 ? type.GetGenericArguments()[1] : typeof(object);
	}

	private static Type GetListItemType(Type type)
	{
		if (type.IsArray)
		{
			return type.GetElementType();
		}
		return type.IsGenericType && type.GetGenericArguments().Length == 1 ? type.GetGenericArguments()[0] : typeof(object);
	}

	/// <summary>
	/// Writes a MiniJSON value; objects and arrays are broken over lines when pretty.
	/// </summary>
	private static void Write(object value, StringBuilder builder, bool pretty, int depth)
	{
		Dictionary<string, object> dictionary = value as Dictionary<string, object>;
		List<object> list = value as List<object>;
		if (dictionary != null)
		{
			builder.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, object> entry in dictionary)
			{
				if (!first)
				{
					builder.Append(',');
				}
				NewLine(builder, pretty, depth + 1);
				builder.Append(Json.Serialize(entry.Key));
				builder.Append(pretty ? ": " : ":");
				Write(entry.Value, builder, pretty, depth + 1);
				first = false;
			}
			if (!first)
			{
				NewLine(builder, pretty, depth);
			}
			builder.Append('}');
		}
		else if (list != null)
		{
			builder.Append('[');
			bool first = true;
			foreach (object item in list)
			{
				if (!first)
				{
					builder.Append(',');
				}
				NewLine(builder, pretty, depth + 1);
				Write(item, builder, pretty, depth + 1);
				first = false;
			}
			if (!first)
			{
				NewLine(builder, pretty, depth);
			}
			builder.Append(']');
		}
		else
		{
			builder.Append(Json.Serialize(value));
		}
	}

	private static void NewLine(StringBuilder builder, bool pretty, int depth)
	{
		if (pretty)
		{
			builder.Append('\n');
			builder.Append('\t', depth);
		}
	}
}
