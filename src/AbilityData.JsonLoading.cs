using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The move card row as the JSON ability tables give it (see AbilityDataManager and
/// PassiveAbilityDataManager): its colour class, its icon and its texts.
/// </summary>
public partial class AbilityData : ILoadableData
{
	/// <summary>
	/// The gem colour the move belongs to; the first innate card's colour is its wrestler's class.
	/// </summary>
	public GemType CType;

	/// <summary>
	/// Resource path of the move's icon sprite; empty when the row has none.
	/// </summary>
	public string MoveCardIconTexture;

	/// <summary>
	/// The wrestler animator trigger the move plays; empty when it plays none.
	/// </summary>
	public string AnimTrigger;

	/// <summary>
	/// True when the move's script runs before its animation, which the submission start plays
	/// later.
	/// </summary>
	public bool PlayAnimAfterScript;

	/// <summary>
	/// Name of the AbilityTriggerScript method the move runs; empty when it has none.
	/// </summary>
	public string TriggerScript;

	/// <summary>
	/// The highest level the move card can reach (the MaxLevel column; 1 when absent).
	/// </summary>
	public int MaxLevel;

	/// <summary>
	/// The help panel's text for a move whose script asks the player to pick (a localization key,
	/// stored looked up).
	/// </summary>
	public string Instructions;

	/// <summary>
	/// The script's bounds, TriggerMinVal1..6 and TriggerMaxVal1..6 (each typed as ParseValData
	/// reads it; null when the row leaves it empty): the script's Nth value lies between them by the
	/// move's level.
	/// </summary>
	public readonly object[] TriggerMinVals = new object[6];
	public readonly object[] TriggerMaxVals = new object[6];

	/// <summary>
	/// The row of the move's trigger script, or null when it has none.
	/// </summary>
	public TriggerScriptData triggerScriptData
	{
		get { return string.IsNullOrEmpty(TriggerScript) ? null : TriggerScriptDataManager.Instance.GetData(TriggerScript, true); }
	}

	/// <summary>
	/// True when using the move ends the user's turn.
	/// </summary>
	public bool EndTurn;

	/// <summary>
	/// False when gem matches made by the move give no move points; true unless the row says so.
	/// </summary>
	public bool GenerateMP = true;

	/// <summary>
	/// When a passive ability's script runs by itself.
	/// </summary>
	public WhenToCall WTCall;

	/// <summary>
	/// True when the move is of the Defensive kind (abilityType holds Defensive).
	/// </summary>
	public bool Defensive
	{
		get { return (abilityType & AbilityType.Defensive) != 0; }
	}

	/// <summary>
	/// Reads the columns ID, Name and MoveName (localization keys, stored looked up), Description,
	/// LongDescription, GemType (a GemType name, None when missing), AbilityType (an AbilityType
	/// name, None when missing), MoveCardIconTexture, AssetBundleName, AssetName, SoundEffect,
	/// Notes, AnimTrigger, PlayAnimAfterScript, TriggerScript, MaxLevel, Cost (the move points it
	/// takes), Instructions, TriggerMinVal1..6 and TriggerMaxVal1..6, EndTurn, GenerateMP (true when
	/// missing) and WhenToCall (a WhenToCall name, None when missing). An unknown GemType, AbilityType or WhenToCall name throws, stopping the table's load.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		id = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadLocalizedString(dict, "Name", string.Empty);
		moveName = TFUtils.LoadLocalizedString(dict, "MoveName", Name);
		description = TFUtils.LoadString(dict, "Description", string.Empty);
		moveLongDescription = TFUtils.LoadLocalizedString(dict, "LongDescription", string.Empty);
		notes = TFUtils.LoadString(dict, "Notes", string.Empty);

		CType = (GemType)Enum.Parse(typeof(GemType), TFUtils.LoadString(dict, "GemType", GemType.None.ToString()));
		abilityType = (AbilityType)Enum.Parse(typeof(AbilityType), TFUtils.LoadString(dict, "AbilityType", AbilityType.None.ToString()));

		MoveCardIconTexture = TFUtils.LoadString(dict, "MoveCardIconTexture", string.Empty);
		AssetBundleName = TFUtils.LoadString(dict, "AssetBundleName", string.Empty);
		AssetName = TFUtils.LoadString(dict, "AssetName", string.Empty);
		soundEffectName = TFUtils.LoadString(dict, "SoundEffect", string.Empty);

		AnimTrigger = TFUtils.LoadString(dict, "AnimTrigger", string.Empty);
		PlayAnimAfterScript = TFUtils.LoadBool(dict, "PlayAnimAfterScript", false);
		TriggerScript = TFUtils.LoadString(dict, "TriggerScript", string.Empty);
		MaxLevel = TFUtils.LoadInt(dict, "MaxLevel", 1);
		level1AbilityUserMovepointCost = TFUtils.LoadInt(dict, "Cost", 0);
		Instructions = TFUtils.LoadLocalizedString(dict, "Instructions", string.Empty);
		for (int i = 0; i < TriggerMinVals.Length; i++)
		{
			bool parsed;
			TriggerMinVals[i] = ParseValData(TFUtils.LoadString(dict, "TriggerMinVal" + (i + 1), string.Empty), out parsed);
			TriggerMaxVals[i] = ParseValData(TFUtils.LoadString(dict, "TriggerMaxVal" + (i + 1), string.Empty), out parsed);
		}
		EndTurn = TFUtils.LoadBool(dict, "EndTurn", false);
		GenerateMP = TFUtils.LoadBool(dict, "GenerateMP", true);
		WTCall = (WhenToCall)Enum.Parse(typeof(WhenToCall), TFUtils.LoadString(dict, "WhenToCall", WhenToCall.None.ToString()));
	}

	/// <summary>
	/// The colour of the move's class, as banners and backgrounds of its card are tinted: the gem
	/// colour of CType from the shared sprites holder.
	/// </summary>
	public Color GetGemColor()
	{
		return Singleton<SharedSpritesHolder>.Instance.GetGemColor(CType);
	}

	/// <summary>
	/// The colour of texts that show the move's class (titles and names tinted by the wrestler's
	/// first card). The holder keeps one colour per gem, so this is the same as GetGemColor.
	/// </summary>
	public Color GetGemColorForText()
	{
		return GetGemColor();
	}

	/// <summary>
	/// Turns one value cell of a move's script arguments into the typed value the scripts read: an
	/// int, a float, true/false, a GemType name or a GemModifier name (in that order of trial), or
	/// else the text itself. Empty text gives null. parsed tells whether the text was one of the
	/// typed forms rather than kept as text.
	/// </summary>
	public static object ParseValData(string text, out bool parsed)
	{
		parsed = false;
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}

		string t = text.Trim();
		parsed = true;

		int intValue;
		if (int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
		{
			return intValue;
		}
		float floatValue;
		if (float.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
		{
			return floatValue;
		}
		bool boolValue;
		if (bool.TryParse(t, out boolValue))
		{
			return boolValue;
		}
		if (Enum.IsDefined(typeof(GemType), t))
		{
			return (GemType)Enum.Parse(typeof(GemType), t);
		}
		if (Enum.IsDefined(typeof(GemModifier), t))
		{
			return (GemModifier)Enum.Parse(typeof(GemModifier), t);
		}

		parsed = false;
		return text;
	}
}
