using UnityEngine;

using System;
using System.Collections.Generic;

/// <summary>
/// One badge of the badge table (Blueprints/db_Badge.json): its name and art, the wrestler stat it
/// requires, its slot shape, and the effects it grants, each growing from a min to a max value
/// over the badge's levels.
/// </summary>
public class BadgeData : ILoadableData
{
	/// <summary>
	/// One effect of a badge: the BadgeEffectScript method that computes it, the gem colour it
	/// applies to, and its value at level 1 and at max level.
	/// </summary>
	public class EffectInfo
	{
		/// <summary>
		/// Name of a public static method of BadgeEffectScript; empty when the slot is unused.
		/// </summary>
		public string EffectScript = string.Empty;

		/// <summary>
		/// A GemType name, e.g. Red.
		/// </summary>
		public string EffectType = string.Empty;

		public int EffectMin;

		public int EffectMax;

		/// <summary>
		/// What the effect changes, from the script's name: stat scripts change wrestler stats,
		/// GemWeight the gem spawn weights, ExtraEnergyPercent the energy gain.
		/// </summary>
		public BadgeItem.ScriptType ScriptType
		{
			get
			{
				switch (EffectScript)
				{
				case "StatFlat":
				case "StatPercent":
					return BadgeItem.ScriptType.WrestlerStat;
				case "GemWeight":
					return BadgeItem.ScriptType.GemWeight;
				case "ExtraEnergyPercent":
					return BadgeItem.ScriptType.Energy;
				default:
					return BadgeItem.ScriptType.None;
				}
			}
		}
	}

	#region ILoadableData
	private string _ID;
	private string _Name;
	private string _BadgeTexture;
	private int _Rarity;
	private int _MaxLevel;
	private int _SlotShape;
	private GemType _RequiredStat;
	private int _RequiredStatMin;
	private int _RequiredStatMax;
	private int _MinTalentScoreBadge;
	private int _MaxTalentScoreBadge;
	private EffectInfo[] _Effects = new EffectInfo[0];

	public string ID
	{
		get { return _ID; }
	}

	public string Name
	{
		get { return _Name; }
	}

	/// <summary>
	/// Resource path of the badge's sprite.
	/// </summary>
	public string BadgeTexture
	{
		get { return _BadgeTexture; }
	}

	/// <summary>
	/// Number of stars shown on the badge tile.
	/// </summary>
	public int Rarity
	{
		get { return _Rarity; }
	}

	public int MaxLevel
	{
		get { return _MaxLevel; }
	}

	/// <summary>
	/// The shape of wrestler badge slot the badge fits in.
	/// </summary>
	public int SlotShape
	{
		get { return _SlotShape; }
	}

	/// <summary>
	/// The wrestler stat (by its gem colour) that must exceed RequiredStatValue to wear the badge.
	/// </summary>
	public GemType RequiredStat
	{
		get { return _RequiredStat; }
	}

	public int RequiredStatMin
	{
		get { return _RequiredStatMin; }
	}

	public int RequiredStatMax
	{
		get { return _RequiredStatMax; }
	}

	public int MinTalentScoreBadge
	{
		get { return _MinTalentScoreBadge; }
	}

	public int MaxTalentScoreBadge
	{
		get { return _MaxTalentScoreBadge; }
	}

	public EffectInfo[] Effects
	{
		get { return _Effects; }
	}

	public void Populate(Dictionary<string, object> dict)
	{
		_ID = TFUtils.LoadString(dict, "ID");
		_Name = TFUtils.LoadLocalizedString(dict, "Name", string.Empty);
		_BadgeTexture = TFUtils.LoadString(dict, "BadgeTexture", string.Empty);
		_Rarity = TFUtils.LoadInt(dict, "Rarity", 1);
		_MaxLevel = TFUtils.LoadInt(dict, "MaxLevel", 1);
		_SlotShape = TFUtils.LoadInt(dict, "SlotShape", 0);

		string requiredStat = TFUtils.LoadString(dict, "RequiredStat", string.Empty);
		_RequiredStat = string.IsNullOrEmpty(requiredStat) ? GemType.None : (GemType)Enum.Parse(typeof(GemType), requiredStat);
		_RequiredStatMin = TFUtils.LoadInt(dict, "RequiredStatMin", 0);
		_RequiredStatMax = TFUtils.LoadInt(dict, "RequiredStatMax", _RequiredStatMin);
		_MinTalentScoreBadge = TFUtils.LoadInt(dict, "MinTalentScoreBadge", 0);
		_MaxTalentScoreBadge = TFUtils.LoadInt(dict, "MaxTalentScoreBadge", _MinTalentScoreBadge);

		// Effects is a list of objects { EffectScript, EffectType, EffectMin, EffectMax }.
		List<EffectInfo> effects = new List<EffectInfo>();
		List<object> effectList = dict.ContainsKey("Effects") ? dict["Effects"] as List<object> : null;
		if (effectList != null)
		{
			foreach (object entry in effectList)
			{
				Dictionary<string, object> effectDict = entry as Dictionary<string, object>;
				if (effectDict == null)
				{
					continue;
				}

				EffectInfo effect = new EffectInfo();
				effect.EffectScript = TFUtils.LoadString(effectDict, "EffectScript", string.Empty);
				effect.EffectType = TFUtils.LoadString(effectDict, "EffectType", string.Empty);
				effect.EffectMin = TFUtils.LoadInt(effectDict, "EffectMin", 0);
				effect.EffectMax = TFUtils.LoadInt(effectDict, "EffectMax", effect.EffectMin);
				effects.Add(effect);
			}
		}
		_Effects = effects.ToArray();
	}
	#endregion
}
