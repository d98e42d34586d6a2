using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// The profanity filter (Blueprints/db_ProfanityFilter.json, one word a row) that faction names,
/// headlines, recruiting messages, mass mail and chat pass through. A word matches as a whole
/// word in any letter case, so "class" does not match "ass".
/// </summary>
public class ProfanityFilterDataManager : DataManager<ProfanityFilterData>
{
	private static ProfanityFilterDataManager _instance;

	private Regex m_Pattern;

	public ProfanityFilterDataManager(string path)
	{
		FilePath = path;
	}

	public static ProfanityFilterDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ProfanityFilterDataManager(Path.Combine("Blueprints", "db_ProfanityFilter.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// True when the text holds a listed word; false for null or empty text, or before the table
	/// has loaded.
	/// </summary>
	public bool ContainsProfanity(string text)
	{
		if (string.IsNullOrEmpty(text) || m_Pattern == null)
		{
			return false;
		}
		return m_Pattern.IsMatch(text);
	}

	/// <summary>
	/// The text with every listed word replaced by as many '*' as it has letters ("Darn it" gives
	/// "**** it" when "darn" is listed). Null and empty text come back as they are.
	/// </summary>
	public string ReplaceProfanity(string text)
	{
		if (string.IsNullOrEmpty(text) || m_Pattern == null)
		{
			return text;
		}
		return m_Pattern.Replace(text, match => new string('*', match.Length));
	}

	public override void Unload()
	{
		base.Unload();
		m_Pattern = null;
	}

	/// <summary>
	/// Builds one pattern of all the words, longest first so a longer word wins over a word it
	/// starts with.
	/// </summary>
	protected override void PostLoad()
	{
		List<string> words = new List<string>();
		foreach (ProfanityFilterData data in DatabaseArray)
		{
			if (!string.IsNullOrEmpty(data.ID) && !words.Contains(data.ID))
			{
				words.Add(data.ID);
			}
		}

		if (words.Count == 0)
		{
			m_Pattern = null;
			return;
		}

		words.Sort((a, b) => b.Length.CompareTo(a.Length));
		StringBuilder pattern = new StringBuilder();
		foreach (string word in words)
		{
			if (pattern.Length > 0)
			{
				pattern.Append('|');
			}
			pattern.Append(Regex.Escape(word));
		}
		m_Pattern = new Regex(@"(?<![\p{L}\p{N}])(?:" + pattern + @")(?![\p{L}\p{N}])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
	}
}
