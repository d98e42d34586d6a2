using System;
using System.Collections.Generic;

/// <summary>
/// Small helpers the XML data rows use on the lists and texts they read.
/// </summary>
public static class XmlDataExtensions
{
	/// <summary>
	/// The item at index, or the type's default (null for texts) when the index is out of range.
	/// </summary>
	public static T At<T>(this IList<T> list, int index)
	{
		if (list == null || index < 0 || index >= list.Count)
		{
			return default(T);
		}
		return list[index];
	}

	/// <summary>
	/// Reads the text as a member name of the enum T (case as written, surrounding spaces ignored).
	/// False, with value left at the default, for null, empty or unknown names.
	/// </summary>
	public static bool TryEnum<T>(this string text, out T value) where T : struct
	{
		value = default(T);
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		string name = text.Trim();
		if (!Enum.IsDefined(typeof(T), name))
		{
			return false;
		}
		value = (T)Enum.Parse(typeof(T), name);
		return true;
	}
}
