using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The strings table: turns a text key (such as "!!BUTTON_RETRY", stored with its "!!" as the
/// code writes it) into the text to show. The table is a flat JSON object of key to text, shipped
/// as the text resource Strings/en (Assets/Resources/Strings/en.json) and read on first use. A key
/// with no entry, or any text that is not a key, is shown as it is.
/// </summary>
public static class KFFLocalization
{
	private const string TABLE_RESOURCE = "Strings/en";

	private static Dictionary<string, string> mStrings;

	public static string Get(string key)
	{
		if (key == null)
		{
			return string.Empty;
		}
		string text;
		if (Strings.TryGetValue(key, out text) && text != null)
		{
			return text;
		}
		return key;
	}

	private static Dictionary<string, string> Strings
	{
		get
		{
			if (mStrings == null)
			{
				mStrings = LoadTable();
			}
			return mStrings;
		}
	}

	private static Dictionary<string, string> LoadTable()
	{
		TextAsset table = Resources.Load<TextAsset>(TABLE_RESOURCE);
		if (table == null)
		{
			Debug.LogWarning("KFFLocalization: no strings table " + TABLE_RESOURCE + "; keys are shown as they are");
			return new Dictionary<string, string>();
		}
		return JsonMapper.ToObject<Dictionary<string, string>>(table.text) ?? new Dictionary<string, string>();
	}
}
