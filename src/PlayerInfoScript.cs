using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Holds the player's save (SaveData) and the state of the current session (StateData) for the
/// whole run. The save travels as one JSON text, the "client_data" of the server's game reply:
/// Load reads it at login (a new player gets a fresh save), and SaveWP writes it back to the
/// server. Its parts are "PlayerData" (the keys WPPlayerData.LoadFromDict and LoadFromDict_New read),
/// "ResourcesData", "PVEProgressionData" and "MultiplayerData" (the PVP line-ups).
/// </summary>
public class PlayerInfoScript : Singleton<PlayerInfoScript>
{
	/// <summary>
	/// The save format written by Serialize.
	/// </summary>
	public const int SAVE_VERSION = 1;

	private const string CLIENT_DATA_KEY = "client_data";
	private const string PLAYER_DATA_KEY = "PlayerData";
	private const string RESOURCES_DATA_KEY = "ResourcesData";
	private const string PVE_PROGRESSION_KEY = "PVEProgressionData";
	private const string MULTIPLAYER_DATA_KEY = "MultiplayerData";
	private const string ANALYTICS_REPOPULATE_KEY = "AnalyticsRepopulate";

	public PlayerSaveData SaveData { get; private set; } = new PlayerSaveData();

	public GameStateData StateData { get; private set; } = new GameStateData();

	/// <summary>
	/// True once a save has been loaded for the logged-in player.
	/// </summary>
	public bool IsInitialized { get; private set; }

	public static PlayerInfoScript INSTANCE
	{
		get { return Instance; }
	}

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// The save is loaded and so are the game's data tables.
	/// </summary>
	public bool IsReady()
	{
		return IsInitialized && SessionManager.HasInstance && SessionManager.Instance.IsLoadDataDone();
	}

	/// <summary>
	/// Sends the save to the server. The callback runs when the server has answered (whether or not
	/// it took the save), or at once when there is nothing to send: no save loaded yet, or no
	/// logged-in session.
	/// </summary>
	public void SaveWP(Action onSaved = null)
	{
		Session session = SessionManager.HasInstance ? SessionManager.Instance.theSession : null;
		if (!IsInitialized || session == null || !session.PlayerIsLoggedIn())
		{
			TFUtils.DebugLog("SaveWP: no loaded save or no session; nothing sent.");
			if (onSaved != null)
			{
				onSaved();
			}
			return;
		}

		TFServerOp op = Multiplayer.Multiplayer.PostClientData(session, Serialize(SaveData), delegate(bool success, Dictionary<string, object> dict)
		{
			if (!success)
			{
				TFUtils.ErrorLog("SaveWP: the server did not take the save.");
			}
			if (onSaved != null)
			{
				onSaved();
			}
		});
		op.Execute();
	}

	/// <summary>
	/// Fills a new player's save: the creation and last level-up times are now.
	/// </summary>
	public void InitNewSaveFile(PlayerSaveData save)
	{
		save.PlayerData.SetTimeForCreation();
		save.PlayerData.LevelupAt = save.PlayerData.CreatedAt;
	}

	/// <summary>
	/// The save as JSON, in the form Load reads back.
	/// </summary>
	public string Serialize(PlayerSaveData save)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["version"] = SAVE_VERSION;
		dict[PLAYER_DATA_KEY] = PlayerDataToDict(save.PlayerData);
		dict[RESOURCES_DATA_KEY] = save.ResourcesData.ToSaveDict();
		dict[PVE_PROGRESSION_KEY] = save.PVEProgressionData.ToSaveDict();
		dict[MULTIPLAYER_DATA_KEY] = save.MultiplayerData.ToSaveDict();
		return Json.Serialize(dict);
	}

	/// <summary>
	/// Finds the save text in the server's game reply: "client_data" inside "data", or at the top.
	/// clientData is the dictionary holding it (so it can be replaced there). Returns null when the
	/// reply has none; a new player's save is "new".
	/// </summary>
	public static string GetClientDataFromDict(Dictionary<string, object> dict, out Dictionary<string, object> clientData)
	{
		clientData = null;
		if (dict == null)
		{
			return null;
		}

		Dictionary<string, object> holder = TFUtils.TryLoadDict(dict, "data");
		if (holder == null || !holder.ContainsKey(CLIENT_DATA_KEY))
		{
			holder = dict.ContainsKey(CLIENT_DATA_KEY) ? dict : holder;
		}
		clientData = holder;

		object value;
		if (holder == null || !holder.TryGetValue(CLIENT_DATA_KEY, out value) || value == null)
		{
			return null;
		}
		string text = value as string;
		return text ?? Json.Serialize(value);
	}

	/// <summary>
	/// The XP table of the player's rank (a row of db_XPTable.json).
	/// </summary>
	public const string PLAYER_RANK_XP_TABLE = "XP_PlayerRank";

	/// <summary>
	/// Makes the save in the server's game reply the player's save. A reply whose save is missing,
	/// "new" or unreadable gives a fresh save for the logged-in player.
	/// </summary>
	public static void Load(Dictionary<string, object> dict)
	{
		Dictionary<string, object> clientData;
		string saveText = GetClientDataFromDict(dict, out clientData);

		PlayerInfoScript info = Instance;
		PlayerSaveData save = new PlayerSaveData();
		save.PlayerData.RankXPTable = XPTableDataManager.Instance.GetData(PLAYER_RANK_XP_TABLE, false);
		// Installed before it is filled: the player data's loader reaches back through this
		// singleton to the save it is loading.
		info.SaveData = save;

		Dictionary<string, object> saveDict = null;
		if (!string.IsNullOrEmpty(saveText) && !saveText.StartsWith("new"))
		{
			saveDict = Json.Deserialize(saveText) as Dictionary<string, object>;
			if (saveDict == null)
			{
				TFUtils.ErrorLog("PlayerInfoScript: the save could not be read; starting a new one.");
			}
		}

		if (saveDict == null)
		{
			save.PlayerData.PlayerName = CurrentPlayerID();
			info.InitNewSaveFile(save);
		}
		else
		{
			LoadSave(save, saveDict);
		}
		info.IsInitialized = true;
	}

	/// <summary>
	/// Makes sure the game is logged in to the server. A session still logging in goes on
	/// (SessionManager drives the login); with reload, a logged-in session reloads the game, so it
	/// logs in again (as the social account just linked).
	/// </summary>
	public void DoLogin(bool reload = false)
	{
		Session session = SessionManager.HasInstance ? SessionManager.Instance.theSession : null;
		if (reload && session != null && session.PlayerIsLoggedIn())
		{
			session.ReloadGame();
		}
	}

	/// <summary>
	/// The player logged in with the social account: the save remembers it and is sent.
	/// </summary>
	public void OnFacebookLogin()
	{
		SaveData.PlayerData.UsingFacebook = true;
		SaveWP();
	}

	/// <summary>
	/// Brings the PVP line-ups up to date with the roster (see WPMultiplayerData.RefreshWrestlers).
	/// </summary>
	public void UpdateMultiplayerData()
	{
		SaveData.MultiplayerData.RefreshWrestlers();
	}

	/// <summary>
	/// The gacha's reveal items, one per reward: the reward with what it was converted to as the
	/// extra entry. A poster is a duplicate when it gave training points or a fusion (or, with no
	/// usage reported, when the player had its wrestler already); a new wrestler shows the recruit
	/// animation once per group. A skin is a duplicate when it was converted.
	/// </summary>
	public List<RewardItem> GetRewardItemsFromRewardEntries(List<RewardEntry> entries)
	{
		List<RewardItem> items = new List<RewardItem>();
		if (entries == null)
		{
			return items;
		}
		HashSet<string> recruitedGroups = new HashSet<string>();
		foreach (RewardEntry entry in entries)
		{
			if (entry == null)
			{
				continue;
			}
			bool duplicated = false;
			bool canShowRecruit = false;
			InventoryItem item = entry.ItemRewarded;
			if (item != null && item.ItemType == InventoryItemType.Poster && item.Poster != null && item.Poster.WrestlerToRecruit != null)
			{
				string groupID = item.Poster.WrestlerToRecruit.GroupID;
				if (item.PosterUsage == PosterUsageType.None)
				{
					duplicated = SaveData.ResourcesData.GetWrestlerBySSGroupID(groupID) != null || recruitedGroups.Contains(groupID);
				}
				else
				{
					duplicated = item.PosterUsage != PosterUsageType.New;
				}
				canShowRecruit = !duplicated && recruitedGroups.Add(groupID);
			}
			else if (item != null && item.ItemType == InventoryItemType.Skin)
			{
				duplicated = entry.ConvertedToItem != null;
			}
			items.Add(new RewardItem(entry, duplicated, canShowRecruit, entry.ConvertedToItem, false));
		}
		return items;
	}

	/// <summary>
	/// Sends the save after the player's name changed.
	/// </summary>
	public static void SavePlayerName()
	{
		Instance.SaveWP();
	}

	/// <summary>
	/// Gives the player a new generated name, "Player" and eight digits.
	/// </summary>
	public static void GenerateNewPlayerName()
	{
		Instance.SaveData.PlayerData.PlayerName = "Player" + UnityEngine.Random.Range(10000000, 100000000).ToString();
	}

	/// <summary>
	/// Keeps on the device whether the analytics device properties must be filled again at the next
	/// start (after the player switched accounts).
	/// </summary>
	public static void SaveAnalyticsRepopulate(bool repopulate)
	{
		PlayerPrefs.SetInt(ANALYTICS_REPOPULATE_KEY, repopulate ? 1 : 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// A countdown for a season or timer label: "2d 5h" from a day up, "05:04:03" from an hour up,
	/// "04:03" below. Negative times count as 0.
	/// </summary>
	public static string BuildSeasonDaysString(int seconds)
	{
		TimeSpan t = TimeSpan.FromSeconds(Math.Max(seconds, 0));
		int days = t.Days, hours = t.Hours, minutes = t.Minutes, secs = t.Seconds;
		if (days > 0)
		{
			return string.Format("{0}d {1}h", days, hours);
		}
		if (hours > 0)
		{
			return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, secs);
		}
		return string.Format("{0:00}:{1:00}", minutes, secs);
	}

	/// <summary>
	/// A clock countdown: "05:04:03", with the days in front from a day up ("1d 05:04:03").
	/// Negative times count as 0.
	/// </summary>
	public static string BuildTimerString(int seconds)
	{
		TimeSpan t = TimeSpan.FromSeconds(Math.Max(seconds, 0));
		int days = t.Days, hours = t.Hours, minutes = t.Minutes, secs = t.Seconds;
		if (days > 0)
		{
			return string.Format("{0}d {1:00}:{2:00}:{3:00}", days, hours, minutes, secs);
		}
		return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, secs);
	}

	private static string CurrentPlayerID()
	{
		Session session = SessionManager.HasInstance ? SessionManager.Instance.theSession : null;
		if (session != null && session.ThePlayer != null)
		{
			return session.ThePlayer.playerId;
		}
		return string.Empty;
	}

	private static void LoadSave(PlayerSaveData save, Dictionary<string, object> saveDict)
	{
		Dictionary<string, object> playerDict = TFUtils.TryLoadDict(saveDict, PLAYER_DATA_KEY) ?? new Dictionary<string, object>();
		Dictionary<string, object> playerData = WithArrays(playerDict);
		save.PlayerData.LoadFromDict(playerData);
		save.PlayerData.LoadFromDict_New(playerData);

		Dictionary<string, object> resources = TFUtils.TryLoadDict(saveDict, RESOURCES_DATA_KEY);
		if (resources != null)
		{
			save.ResourcesData.LoadSaveDict(resources);
		}

		save.PVEProgressionData.DeserializePVEProgress(TFUtils.TryLoadDict(saveDict, PVE_PROGRESSION_KEY));

		Dictionary<string, object> multiplayer = TFUtils.TryLoadDict(saveDict, MULTIPLAYER_DATA_KEY);
		if (multiplayer != null)
		{
			save.MultiplayerData.LoadSaveDict(multiplayer);
		}
	}

	/// <summary>
	/// The player data's loader takes its lists as arrays: whole numbers as int[], anything else as
	/// object[]. The lists it reads without a check ("Notices", "FTETracker") are added empty when
	/// missing.
	/// </summary>
	private static Dictionary<string, object> WithArrays(Dictionary<string, object> dict)
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> pair in dict)
		{
			List<object> list = pair.Value as List<object>;
			result[pair.Key] = list != null ? ToArray(list) : pair.Value;
		}
		if (!result.ContainsKey("Notices"))
		{
			result["Notices"] = new object[0];
		}
		if (!result.ContainsKey("FTETracker"))
		{
			result["FTETracker"] = new object[0];
		}
		return result;
	}

	private static object ToArray(List<object> list)
	{
		bool allInts = list.Count > 0;
		foreach (object item in list)
		{
			if (!(item is long || item is int) || Convert.ToInt64(item) > int.MaxValue || Convert.ToInt64(item) < int.MinValue)
			{
				allInts = false;
				break;
			}
		}
		if (!allInts)
		{
			return list.ToArray();
		}
		int[] ints = new int[list.Count];
		for (int i = 0; i < list.Count; i++)
		{
			ints[i] = Convert.ToInt32(list[i]);
		}
		return ints;
	}

	/// <summary>
	/// The player data under the keys WPPlayerData.LoadFromDict reads, with the faction feud's
	/// seen flags while that feature is on (the loader reads them only then).
	/// </summary>
	private static Dictionary<string, object> PlayerDataToDict(WPPlayerData player)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		if (Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.FactionWars_r14_Active && Singleton<FactionFeudManager>.HasInstance)
		{
			foreach (KeyValuePair<string, Dictionary<string, bool>> flags in Singleton<FactionFeudManager>.Instance.SeenFlagsBySaveKey())
			{
				Dictionary<string, object> seen = new Dictionary<string, object>();
				foreach (KeyValuePair<string, bool> flag in flags.Value)
				{
					seen[flag.Key] = flag.Value;
				}
				dict[flags.Key] = seen;
			}
		}
		dict["PlayerName"] = player.PlayerName ?? string.Empty;
		dict["MultiplayerPlayerName"] = player.MultiplayerPlayerName ?? string.Empty;
		dict["MultiplayerBroadcastTimeLast"] = player.MultiplayerBroadcastTimeLast;
		dict["SelectedWrestlerID"] = player.SelectedWrestlerID ?? string.Empty;
		dict["SelectedConsumableIDs"] = player.SelectedConsumableIDs.ConvertAll<object>(id => id);
		dict["SelectedDifficulty"] = player.SelectedDifficulty;
		dict["PVEStaminaTime"] = player.PVEStaminaFullAtTime;
		dict["PVPStaminaTime"] = player.PVPStaminaFullAtTime;
		dict["ExtraPVEStamina"] = player.ExtraPVEStamina;
		dict["ExtraPVPStamina"] = player.ExtraPVPStamina;
		dict["CreatedAt"] = player.CreatedAt;
		dict["LevelupAt"] = player.LevelupAt;
		dict["HighestPurchase"] = player.HighestPurchase;
		dict["DailyRewardNoticeProgress"] = player.DailyRewardNotificationProgress;
		dict["DailyGachaLastReceivedTime"] = player.DailyGachaLastReceivedTime;
		dict["DailyBagLastReceivedTime"] = player.DailyBagLastReceivedTime;
		dict["PosterStackCount"] = Singleton<StackCountManager>.Instance.Get(StackCountType.Stack_Roster);
		dict["ChatLastReceivedAt"] = player.ChatLastReceivedAt;
		dict["AllianceChatLastReceivedAt"] = player.AllianceChatLastReceivedAt;
		dict["FactionFeudChatLastReceivedAt"] = player.FactionFeudChatLastReceivedAt;
		dict["UsingFacebook"] = player.UsingFacebook;
		dict["AdvertCountLifetime"] = player.AdvertCountLifetime;
		dict["AdvertCountToday"] = player.AdvertCountToday;
		dict["AdvertCountTodayEnd"] = player.AdvertCountTodayEnd;

		string[] warningNames = Enum.GetNames(typeof(WPPlayerData.DisableWarningType));
		for (int i = 0; i < warningNames.Length && i < player.DisableWarnings.Length; i++)
		{
			dict["DisableWarning" + warningNames[i]] = player.DisableWarnings[i];
		}

		dict["LocalNotificationsEnabled"] = player.LocalNotificationsEnabled;
		dict["RosterSortType"] = player.rosterSortType.ToString();
		dict["RosterReverseSort"] = player.rosterReverseSort;

		List<object> blockedIDs = new List<object>();
		List<object> blockedNames = new List<object>();
		Dictionary<string, string>.Enumerator blocked = player.GetBlockedUsersEnumerator();
		while (blocked.MoveNext())
		{
			blockedIDs.Add(blocked.Current.Key);
			blockedNames.Add(blocked.Current.Value);
		}
		dict["BlockedUsers_uuid"] = blockedIDs;
		dict["BlockedUsers_name"] = blockedNames;

		List<object> factionIDs = new List<object>();
		List<object> factionTimes = new List<object>();
		foreach (KeyValuePair<string, long> request in player.JoinRequestedFactions)
		{
			factionIDs.Add(request.Key);
			factionTimes.Add((int)request.Value);
		}
		dict["RequestedFaction_id"] = factionIDs;
		dict["RequestedFaction_time"] = factionTimes;

		List<object> notices = new List<object>();
		foreach (GameNoticeNode notice in player.Notices)
		{
			Dictionary<string, object> noticeDict = notice.mDataDict != null ? new Dictionary<string, object>(notice.mDataDict) : new Dictionary<string, object>();
			noticeDict["ID"] = notice.ID;
			noticeDict["Type"] = notice.GetType().FullName;
			notices.Add(noticeDict);
		}
		dict["Notices"] = notices;

		List<object> boosts = new List<object>();
		foreach (BoostItem boost in player.ActiveBoosts)
		{
			Dictionary<string, object> boostDict = new Dictionary<string, object>();
			boost.SaveToDict(boostDict);
			boosts.Add(boostDict);
		}
		dict["Boosts"] = boosts;

		List<object> tracker = new List<object>();
		foreach (KeyValuePair<string, int> entry in player.FTETracker)
		{
			Dictionary<string, object> entryDict = new Dictionary<string, object>();
			entryDict["KEY"] = entry.Key;
			entryDict["VALUE"] = entry.Value;
			tracker.Add(entryDict);
		}
		dict["FTETracker"] = tracker;
		return dict;
	}
}
