using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One faction feud (a war between factions) as the server describes it: its ID and name, when it
/// is announced, starts and ends, its art and colours, the scoring rules and leaderboard it uses,
/// the fight-card slots each member fills, and how many consumables a feud fight allows.
/// </summary>
public class FactionFeudData
{
	public string ID;

	public string Name;

	/// <summary>
	/// When the feud is announced, starts and ends (UTC).
	/// </summary>
	public DateTime priorTime;
	public DateTime startTime;
	public DateTime endTime;

	/// <summary>
	/// The ID of the feud's rows in the scoring table (FactionFeudScoringDataManager).
	/// </summary>
	public string scoringID;

	/// <summary>
	/// The leaderboard (with its reward tiers) of this feud; null when the table has no row for it.
	/// </summary>
	public FactionFeudLeaderboardData leaderboard;

	/// <summary>
	/// How many consumables a feud fight allows.
	/// </summary>
	public int consumableLimit;

	/// <summary>
	/// Art downloaded on demand: the leaderboard header, the feud screens' background and the
	/// battle hub logo.
	/// </summary>
	public string headerOTAArt;
	public string backgroundOTAArt;
	public string battleHubOTAArt;

	/// <summary>
	/// The feud's colours, used to tint its screens.
	/// </summary>
	public Color primaryColor1 = Color.white;
	public Color primaryColor2 = Color.white;
	public Color secondaryColor1 = Color.white;
	public Color secondaryColor2 = Color.white;

	/// <summary>
	/// The slots of the roster each member fights with, in order.
	/// </summary>
	public FightCardSlotTemplateData[] slots = new FightCardSlotTemplateData[0];

	/// <summary>
	/// Takes the fields present in the server's feud object: "id", "name", "prior_time",
	/// "start_time" and "end_time" (seconds since 1970), "scoring_id", "leaderboard_id",
	/// "consumable_limit", "header_art", "background_art", "battle_hub_art", the colours
	/// "primary_color_1", "primary_color_2", "secondary_color_1", "secondary_color_2" (HTML colours
	/// such as "#FF8800") and "slots" (a list of slot objects). Missing ones keep their values.
	/// </summary>
	public void LoadFromDict(Dictionary<string, object> dict)
	{
		if (dict == null)
		{
			return;
		}
		ID = TFUtils.LoadString(dict, "id", ID);
		Name = TFUtils.LoadString(dict, "name", Name);
		priorTime = LoadTime(dict, "prior_time", priorTime);
		startTime = LoadTime(dict, "start_time", startTime);
		endTime = LoadTime(dict, "end_time", endTime);
		scoringID = TFUtils.LoadString(dict, "scoring_id", scoringID);
		string leaderboardId = TFUtils.TryLoadString(dict, "leaderboard_id");
		if (leaderboardId != null)
		{
			leaderboard = FactionFeudLeaderboardDataManager.Instance.GetData(leaderboardId, true);
		}
		consumableLimit = TFUtils.LoadInt(dict, "consumable_limit", consumableLimit);
		headerOTAArt = TFUtils.LoadString(dict, "header_art", headerOTAArt);
		backgroundOTAArt = TFUtils.LoadString(dict, "background_art", backgroundOTAArt);
		battleHubOTAArt = TFUtils.LoadString(dict, "battle_hub_art", battleHubOTAArt);
		primaryColor1 = UnityUtils.LoadHtmlColor(dict, "primary_color_1", primaryColor1);
		primaryColor2 = UnityUtils.LoadHtmlColor(dict, "primary_color_2", primaryColor2);
		secondaryColor1 = UnityUtils.LoadHtmlColor(dict, "secondary_color_1", secondaryColor1);
		secondaryColor2 = UnityUtils.LoadHtmlColor(dict, "secondary_color_2", secondaryColor2);

		List<object> slotList = TFUtils.LoadList<object>(dict, "slots");
		if (slotList != null)
		{
			List<FightCardSlotTemplateData> loaded = new List<FightCardSlotTemplateData>();
			foreach (object slot in slotList)
			{
				Dictionary<string, object> slotDict = slot as Dictionary<string, object>;
				if (slotDict != null)
				{
					loaded.Add(new FightCardSlotTemplateData(slotDict));
				}
			}
			slots = loaded.ToArray();
		}
	}

	private static DateTime LoadTime(Dictionary<string, object> dict, string key, DateTime defaultValue)
	{
		if (!dict.ContainsKey(key) || dict[key] == null)
		{
			return defaultValue;
		}
		return TFUtils.ServerTimestamp(TFUtils.LoadLong(dict, key) * 1000L);
	}
}
