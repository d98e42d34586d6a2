using System;
using System.Collections.Generic;

/// <summary>
/// One gem modifier's row of the gem modifier table (keyed by the GemModifier name): its names and
/// descriptions, which side of the match it works on, which gem colours may carry it, and its icon.
/// </summary>
public class GemModifierData : ILoadableData
{
	/// <summary>
	/// Who a modifier works on, counted from the gem's owner: Owner (index 0 in the labels' colouring),
	/// Opponent (index 1) or Both.
	/// </summary>
	public enum AffectedPlayer
	{
		Owner,
		Opponent,
		Both
	}

	public GemModifier gemModifier;

	public AffectedPlayer affectedPlayer;

	private List<GemType> m_ValidGemTypes = new List<GemType>();

	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the name.
	/// </summary>
	public string DisplayName { get; private set; }

	/// <summary>
	/// Localization key of the text shown to the player the modifier works on.
	/// </summary>
	public string Description_AffectsSelf { get; private set; }

	/// <summary>
	/// Localization key of the text shown to the player the modifier works against.
	/// </summary>
	public string Description_AffectsOpponent { get; private set; }

	private string m_TexturePath;

	private string m_TexturePath_Opponent;

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "GemModifierID", string.Empty);
		gemModifier = ParseEnum(ID, GemModifier.None);
		DisplayName = TFUtils.LoadString(dict, "DisplayName", string.Empty);
		Description_AffectsSelf = TFUtils.LoadString(dict, "Description_AffectsSelf", string.Empty);
		Description_AffectsOpponent = TFUtils.LoadString(dict, "Description_AffectsOpponent", string.Empty);
		affectedPlayer = ParseEnum(TFUtils.LoadString(dict, "AffectedPlayer", "Both"), AffectedPlayer.Both);

		string texture = TFUtils.LoadString(dict, "Texture", string.Empty);
		m_TexturePath = string.IsNullOrEmpty(texture) ? null : "UI/" + texture;
		string opponentTexture = TFUtils.LoadString(dict, "Texture_Opponent", string.Empty);
		m_TexturePath_Opponent = string.IsNullOrEmpty(opponentTexture) ? null : "UI/" + opponentTexture;

		// Colours are listed by GemType name, separated by commas; an empty list lets every colour
		// carry the modifier.
		m_ValidGemTypes.Clear();
		string gemTypes = TFUtils.LoadString(dict, "GemTypes", string.Empty);
		foreach (string name in gemTypes.Split(','))
		{
			string trimmed = name.Trim();
			if (trimmed.Length > 0)
			{
				m_ValidGemTypes.Add(ParseEnum(trimmed, GemType.None));
			}
		}
	}

	/// <summary>
	/// Whether the modifier works on targetPlayerIndex for a gem owned by ownerPlayerIndex. A gem with no
	/// owner (below 0) works on everyone, as does a modifier for Both.
	/// </summary>
	public bool AffectsPlayer(int targetPlayerIndex, int ownerPlayerIndex)
	{
		if (affectedPlayer == AffectedPlayer.Both || ownerPlayerIndex < 0)
		{
			return true;
		}

		if (affectedPlayer == AffectedPlayer.Owner)
		{
			return targetPlayerIndex == ownerPlayerIndex;
		}

		return targetPlayerIndex != ownerPlayerIndex;
	}

	/// <summary>
	/// A modifier that works on one side only belongs to the player who placed it, so it can be stolen.
	/// </summary>
	public bool HasOwnership()
	{
		return affectedPlayer != AffectedPlayer.Both;
	}

	public bool IsValidGemType(GemType gemType)
	{
		return m_ValidGemTypes.Count == 0 || m_ValidGemTypes.Contains(gemType);
	}

	/// <summary>
	/// The icon for a gem owned by ownerPlayerIndex (player 1 uses the opponent icon when there is one).
	/// A "{0}" in the path is replaced with the counter, so a multiplier can show x2, x3, ... Null when the
	/// modifier has no icon.
	/// </summary>
	public string GetTexturePath(int ownerPlayerIndex, int counter)
	{
		string path = (ownerPlayerIndex == 1 && !string.IsNullOrEmpty(m_TexturePath_Opponent)) ? m_TexturePath_Opponent : m_TexturePath;
		if (string.IsNullOrEmpty(path))
		{
			return null;
		}

		return path.Replace("{0}", counter.ToString());
	}

	public string GetParsedDescription_AffectsSelf(PZGameBlock block, float levelGrowth)
	{
		return ParseDescription(Description_AffectsSelf, block, levelGrowth);
	}

	public string GetParsedDescription_AffectsOpponent(PZGameBlock block, float levelGrowth)
	{
		return ParseDescription(Description_AffectsOpponent, block, levelGrowth);
	}

	/// <summary>
	/// The localized text with "{0}" replaced by the gem's counter and "{1}" by the modifier's
	/// parameters interpolated at levelGrowth (the counter when the parameters are not numbers).
	/// </summary>
	private static string ParseDescription(string key, PZGameBlock block, float levelGrowth)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}

		string text = KFFLocalization.Get(key);
		if (block == null)
		{
			return text;
		}

		int counter = block.Counter;
		int value = counter;
		if (block.gemModifierParam1 is int && block.gemModifierParam2 is int)
		{
			int min = (int)block.gemModifierParam1;
			int max = (int)block.gemModifierParam2;
			value = (int)(min + (max - min) * levelGrowth);
		}

		return text.Replace("{0}", counter.ToString()).Replace("{1}", value.ToString());
	}

	private static T ParseEnum<T>(string name, T defaultValue) where T : struct
	{
		T value;
		if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out value))
		{
			return value;
		}
		return defaultValue;
	}
}
