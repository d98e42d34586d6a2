/*
 * Holds AI-versus-AI match setups as nested serializable data with no behavior: each match lists
 * wrestlers, and each wrestler carries its own abilities and trainers.
 */
using System;
using UnityEngine;

[Serializable]
public class AIvsAISettings : ScriptableObject
{
	[Serializable]
	public class AbilitySetting
	{
		public string abilityID;

		public int abilityLevel;

		/// <summary>
		/// Starts at -1 unless the asset stores another value.
		/// </summary>
		public int abilityPriority = -1;
	}

	[Serializable]
	public class TrainerSetting
	{
		public string wrestlerID;

		public int talent;
	}

	[Serializable]
	public class WrestlerSetting
	{
		public string wrestlerID;

		public int wrestlerLevel;

		public int aiLevel;

		public AIvsAISettings.AbilitySetting[] abilities;

		public AIvsAISettings.TrainerSetting[] trainers;
	}

	[Serializable]
	public class MatchSetting
	{
		public string matchId;

		public SpecialMatchType matchType;

		public int matchLoops;

		public AIvsAISettings.WrestlerSetting[] wrestlers;
	}

	/// <summary>
	/// Top-level list, with one entry per match setup.
	/// </summary>
	public AIvsAISettings.MatchSetting[] matches;
}
