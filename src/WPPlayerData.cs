/*
 * Holds one player's locally kept profile state and rebuilds it from a loaded key/value
 * dictionary. That state covers names, ban state, cooldown timestamps, ad counters, blocked users,
 * faction join requests, notices, boosts, FTE flags and rank XP. LoadFromDict fills most fields,
 * then LoadFromDict_New fills ID, Name and ban state, falling back to the names the first call
 * read, so the two run in that order. Methods that change blocked users, join requests, chat
 * counters or daily timers save through PlayerInfoScript.SaveWP right after the change. Timers
 * compare server-clock Unix seconds with stored timestamps, and rank XP changes refresh a cached
 * level record that the rank and level-up checks read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Some members reach the player data through PlayerInfoScript's SaveData.PlayerData rather than
/// through this, so they act on that instance. These are the daily gacha migration, the rank
/// refresh and the cash contract start check.
/// </summary>
public class WPPlayerData
{
	/// <summary>
	/// DisableWarnings is sized from this enum's count and indexed by its values. Each flag is
	/// saved under "DisableWarning" plus the member name, e.g. "DisableWarningHealth", so renaming
	/// a member loses its stored flag.
	/// </summary>
	public enum DisableWarningType
	{
		Health,
		Talent,
		Advantage,
        Consumable,
		SetTrainer,
		TrainerInTrain,
		TrainerNoBuff,
		TrainerDisAdvantage,
		SetNoBuffEffectTrainer,
        TrainerInActiveContract
	}

    /// <summary>
    /// Values come straight from the loaded integer through Enum.IsDefined, so the numbers matter:
    /// NotBanned is -1 and the rest count up from 0, with EntireApp 0 through TournamentAndChat 3.
    /// </summary>
    public enum BanType
    {
        NotBanned = -1,
        EntireApp,
        TournamentOnly,
        ChatOnly,
        TournamentAndChat
    }

    /// <summary>
    /// Derived only from the ban length: a zero length gives PermaBan and any other length gives
    /// Suspension. NotBanned (0) is only the field's starting value.
    /// </summary>
    public enum BanStatus
    {
        NotBanned = 0,
        PermaBan,
        Suspension,
    }

	public string ID = "12345"; // uniqueIdentifier i.e. PlayerID;
	public string Name = "me!";
	
	public string PlayerName;
	public string MultiplayerPlayerName;
	public ulong MultiplayerBroadcastTimeLast = 0; // this is the time that me broadcasted to other players about our available matches;
	
	public string saveDataJson;

	/// <summary>
	/// One flag per DisableWarningType member, indexed by the enum's integer value; the array
	/// length follows the enum's member count.
	/// </summary>
	public bool[] DisableWarnings = new bool[System.Enum.GetNames(typeof(DisableWarningType)).Length];

	public bool LocalNotificationsEnabled = true;

	/// <summary>
	/// Server-clock Unix seconds of the last claim; 0 makes the countdown report the token as
	/// available.
	/// </summary>
	public uint DailyGachaLastReceivedTime = 0;
	public uint DailyBagLastReceivedTime = 0;

	public bool UsingFacebook = false;

	/// <summary>
	/// Unix seconds of the last reset of each chat counter, loaded through LoadUint and so within
	/// uint range.
	/// </summary>
	public long ChatLastReceivedAt;
	public long AllianceChatLastReceivedAt;
	public long FactionFeudChatLastReceivedAt;

	/// <summary>
	/// AdvertCountToday and AdvertCountTodayEnd form a pair: the first watch of a window sets the
	/// end time, and CheckResetAdvertCountToday zeroes both together.
	/// </summary>
	public int AdvertCountLifetime;
	public int AdvertCountToday;
	public long AdvertCountTodayEnd;
	public long AdvertNoFillSeenTime;

	public RosterInventoryController.SortType rosterSortType;
	public bool rosterReverseSort;

	public long CreatedAt; // what time was this player created;
	/// <summary>
	/// Unix seconds of the last level-up, read by GetTimeSinceLastLevelup to time each level for
	/// analytics.
	/// </summary>
	public long LevelupAt;
	/// <summary>
	/// 0 means unset; reading GetTimeSinceLastFTEComplete replaces that 0 with CreatedAt.
	/// </summary>
	public long FTECompleteAt;

	public int HighestPurchase = 0;

	public bool UserBanned = false;
    /// <summary>
    /// Filled together with UserBannedUntil, UserBanReason and UserBanType by LoadBanStatus;
    /// UserBanned itself is copied from the loaded flag.
    /// </summary>
    public BanType UserBanStatus = BanType.NotBanned;
    public DateTime UserBannedUntil = new DateTime();
    public string UserBanReason = string.Empty;

    public bool PlayerDataLoaded = false;

    /// <summary>
    /// Holds the BanStatus (PermaBan or Suspension), while UserBanStatus above holds the BanType
    /// scope; both come from ParseBanStatus.
    /// </summary>
    public WPPlayerData.BanStatus UserBanType = WPPlayerData.BanStatus.NotBanned;

    /// <summary>
    /// Raised with the user's id only after the blocked list has changed and been saved, never on a
    /// no-op call.
    /// </summary>
    public event Action<string> onBlockUser;
	public event Action<string> onUnblockUser;

	/// <summary>
	/// Keyed by the id passed to BlockUser. On load it is rebuilt from two parallel arrays,
	/// BlockedUsers_uuid and BlockedUsers_name.
	/// </summary>
	private Dictionary<string, string> BlockedUsers = new Dictionary<string, string>(); // uuid / username;

	public List<BoostItem> ActiveBoosts = new List<BoostItem>();
	/// <summary>
	/// Faction id mapped to the Unix second of the player's last join request, used to throttle
	/// repeat requests.
	/// </summary>
	public Dictionary<string, long> JoinRequestedFactions = new Dictionary<string, long>();

	// Cash contract tier feature
	public long TrainerBuildShared;
	public WPCashContract CashContract;
	public WPCashContractOffers ValidCashContractOffers = new WPCashContractOffers();

    // Game difficulty
    private int GameDifficulty; // 0=Easy, 1=Normal, 2=Difficult;
	
	// Selected mode difficulty
	public int SelectedDifficulty = 0;
	
	// User selected wrestler
	public string SelectedWrestlerID = string.Empty;
	/// <summary>
	/// Rebuilt from "SelectedConsumableIDs" on load; entries that are not strings become null.
	/// </summary>
	public List<string> SelectedConsumableIDs = new List<string>();

	// rank
	private ObscuredInt _RankXP = 0;

	// Indicates if we should make a specific break for a kicked player.
	public bool ShowKickPopup = true;

	// XP data for player levels.
	public XPTableData RankXPTable;

	// Cached rank data.
	private XPLevelData _RankXpLevelData = null;

	/// <summary>
	/// AddNotice appends and RemoveFirstNotice takes index 0, so notices come out oldest first.
	/// </summary>
	public List<GameNoticeNode> Notices = new List<GameNoticeNode>();

	// PIP
	public int PIPCount = 0;
	public int PIPCountMax = 10;
	public int PIPCountRate = 60;

	// Stamina (PVE/PVP)
	public uint PVEStaminaFullAtTime = 0;
	public uint PVPStaminaFullAtTime = 0;
	public uint ExtraPVEStamina = 0;
	public uint ExtraPVPStamina = 0;

	// Player First Time Experience tracker.
	public Dictionary<string, int> FTETracker = new Dictionary<string, int>();

    public int DailyRewardNotificationProgress = -1; // -1 is default, 0 is initialized but complete, 1-5 is in progress, 6 is all complete.

    // stacks requested to Heal
	public List<string> HealRequestedSS = new List<string>();

	/// <summary>
	/// Records or overwrites this faction's request time with the current server Unix second, so a
	/// repeat request restarts the cooldown checked by CanMakeNewRequest; saves immediately.
	/// </summary>
	public void SaveJoinRequest( string _faction_id )
	{
		if ( JoinRequestedFactions.ContainsKey( _faction_id ) )
			JoinRequestedFactions[ _faction_id ] = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );
		else
			JoinRequestedFactions.Add( _faction_id, UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc ) );

		Singleton<PlayerInfoScript>.Instance.SaveWP();
	}

	/// <summary>
	/// A faction never requested is always allowed. Otherwise the wait is
	/// FactionJoinRequestBlockMin minutes in seconds; with 30 minutes, a request stamped at 1000
	/// allows a new one from 2800 on.
	/// </summary>
	public bool CanMakeNewRequest( string _faction_id )
	{
		if (JoinRequestedFactions.ContainsKey(_faction_id) == false)
		{
			return true;
		}
		
		long prev_time = JoinRequestedFactions[ _faction_id ];
		long time_diff = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc ) - prev_time;
		
		// The >= comparison allows the request exactly when the full block period has elapsed.
		if (time_diff >= MiscParams.FactionJoinRequestBlockMin * 60)
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Drops every stored request time, so every faction passes CanMakeNewRequest again, then
	/// saves.
	/// </summary>
	public void ClearJoinRequest()
	{
		JoinRequestedFactions.Clear();
		Singleton<PlayerInfoScript>.Instance.SaveWP();
	}

	/// <summary>
	/// Duplicates return before Add, which would throw on an existing key, so the first username
	/// stored for an id stays.
	/// </summary>
	public void BlockUser(string UDID, string username)
	{
		if (IsUserBlocked(UDID))
		{
            return;
		}

		BlockedUsers.Add(UDID, username);
		Singleton<PlayerInfoScript>.Instance.SaveWP();

		if(onBlockUser != null)
		{
			onBlockUser(UDID);
		}
	}

	/// <summary>
	/// An id that is not blocked returns early, with no save and no onUnblockUser.
	/// </summary>
	public void UnblockUser(string UDID)
	{
		if (!IsUserBlocked(UDID))
		{
			return;
		}

		BlockedUsers.Remove(UDID);
		Singleton<PlayerInfoScript>.Instance.SaveWP();

		if(onUnblockUser!= null)
		{
			onUnblockUser(UDID);
		}
	}

	public bool IsUserBlocked(string UDID)
	{
		return BlockedUsers.ContainsKey(UDID);
	}

	/// <summary>
	/// Returns the live dictionary enumerator; blocking or unblocking while it is in use
	/// invalidates it.
	/// </summary>
	public Dictionary<string, string>.Enumerator GetBlockedUsersEnumerator()
	{
		return BlockedUsers.GetEnumerator();
    }

	/// <summary>
	/// Returns false and sets name to null when the id is not blocked.
	/// </summary>
	public bool FindBlockedUserName(string udid, out string name)
	{
		return BlockedUsers.TryGetValue(udid, out name);
	}

	/// <summary>
	/// Most scalar fields fall back to a default when their key is missing. Collections are cleared
	/// first, so data absent from the dictionary leaves them empty rather than keeping earlier
	/// contents. It also pushes values into other singletons: the roster stack count, the faction
	/// feud animation flags and the legal boosts.
	/// </summary>
	public void LoadFromDict(Dictionary<string, object> dict)
	{				
		PlayerName = TFUtils.LoadString( dict, "PlayerName", string.Empty );
		MultiplayerPlayerName = TFUtils.LoadString( dict, "MultiplayerPlayerName", string.Empty );
		MultiplayerBroadcastTimeLast = TFUtils.LoadULong( dict, "MultiplayerBroadcastTimeLast", 0 );

		// A failure reading the wrestler id leaves SelectedWrestlerID at its current value instead
		// of aborting the load.
		try
		{
			SelectedWrestlerID = TFUtils.LoadString( dict, "SelectedWrestlerID", string.Empty );
		} catch {
			// Leave as default on exception.
		}

		SelectedConsumableIDs.Clear();
		if ( dict.ContainsKey( "SelectedConsumableIDs" ) )
		{
			object[] o = dict[ "SelectedConsumableIDs" ] as object[];

			for (int i = 0; i < o.Length; ++i )
			{
				SelectedConsumableIDs.Add( o[i] as string );
			}
		}

		SelectedDifficulty = TFUtils.LoadInt( dict, "SelectedDifficulty", 0 );

		// Stored under PVEStaminaTime and PVPStaminaTime, not under the field names.
		PVEStaminaFullAtTime = TFUtils.LoadUint( dict, "PVEStaminaTime", 0 );
		PVPStaminaFullAtTime = TFUtils.LoadUint( dict, "PVPStaminaTime", 0 );

		ExtraPVEStamina = TFUtils.LoadUint( dict, "ExtraPVEStamina", 0 );
		ExtraPVPStamina = TFUtils.LoadUint( dict, "ExtraPVPStamina", 0 );

		// Read as unsigned seconds and widened into the long fields.
		CreatedAt = TFUtils.LoadUint( dict, "CreatedAt", 0 );
		LevelupAt = TFUtils.LoadUint( dict, "LevelupAt", 0 );
		
        HighestPurchase = TFUtils.LoadInt( dict, "HighestPurchase", 0 );

		// The save key is DailyRewardNoticeProgress, which differs from the field name.
		DailyRewardNotificationProgress = TFUtils.LoadInt( dict, "DailyRewardNoticeProgress", -1 );

		DailyGachaLastReceivedTime = TFUtils.LoadUint( dict, "DailyGachaLastReceivedTime", 0 );
		DailyBagLastReceivedTime = TFUtils.LoadUint( dict, "DailyBagLastReceivedTime", 0 );
		// A save with a gacha time but no bag time moves that time to the bag timer and clears the
		// gacha one. For example, gacha 5000 and bag 0 become gacha 0 and bag 5000. The gacha
		// field on PlayerInfoScript's save data is also zeroed before SaveWP.
		if( DailyBagLastReceivedTime == 0 && DailyGachaLastReceivedTime != 0 )
		{
			// Move the old gacha time over to the bag time and reset the gacha time.
			DailyBagLastReceivedTime = DailyGachaLastReceivedTime;
			DailyGachaLastReceivedTime = 0;

			// Save off the results so we don't have to check for this again:
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DailyGachaLastReceivedTime = DailyGachaLastReceivedTime;
            Singleton<PlayerInfoScript>.Instance.SaveWP();
        }
        // The roster's stack count lives in StackCountManager, not in this class; it is loaded
        // under PosterStackCount and cleared by ResetPosterStackCounter.
        Singleton<StackCountManager>.Instance.Set( StackCountType.Stack_Roster, TFUtils.LoadInt( dict, "PosterStackCount", 0 ) );
		
		ChatLastReceivedAt = TFUtils.LoadUint(dict, "ChatLastReceivedAt", 0);
		AllianceChatLastReceivedAt = TFUtils.LoadUint(dict, "AllianceChatLastReceivedAt", 0);
		FactionFeudChatLastReceivedAt = TFUtils.LoadUint(dict, "FactionFeudChatLastReceivedAt", 0);

		UsingFacebook = TFUtils.LoadBool( dict, "UsingFacebook", false );

		AdvertCountLifetime = TFUtils.LoadInt( dict, "AdvertCountLifetime", 0 );
		AdvertCountToday = TFUtils.LoadInt( dict, "AdvertCountToday", 0 );
		AdvertCountTodayEnd = TFUtils.LoadUint( dict, "AdvertCountTodayEnd", 0 );

		// Each flag is looked up by member name, e.g. index 0 reads "DisableWarningHealth"; this
		// works because the enum values run from 0 to Length-1.
		for (int i = 0; i < DisableWarnings.Length; ++i)
		{
			DisableWarnings[i] = TFUtils.LoadBool( dict, "DisableWarning" + System.Enum.GetName( typeof( DisableWarningType ), i ), false );
		}

		LocalNotificationsEnabled = TFUtils.LoadBool( dict, "LocalNotificationsEnabled", true );

		// An unknown stored sort name makes Enum.Parse throw, which falls back to Stardom, the
		// same result as a missing key.
		try
		{
			rosterSortType = (RosterInventoryController.SortType)System.Enum.Parse( typeof( RosterInventoryController.SortType ), TFUtils.LoadString( dict, "RosterSortType", "Stardom" ) );
		}
		catch ( System.Exception )
		{
			rosterSortType = RosterInventoryController.SortType.Stardom;
		}

		rosterReverseSort = TFUtils.LoadBool( dict, "RosterReverseSort", false );

		// Blocked User List
		BlockedUsers.Clear();
		// Both parallel arrays must be present and equal in length, or no blocked users are
		// loaded. Each uuid is paired with the name at the same index.
		if ( dict.ContainsKey("BlockedUsers_uuid") && dict.ContainsKey("BlockedUsers_name"))
		{
			object[] blockedUserUuids = dict["BlockedUsers_uuid"] as object[];
			object[] blockedUserNames = dict[ "BlockedUsers_name" ] as object[];
			
			if (blockedUserUuids.Length == blockedUserNames.Length)
			{
				for (int i = 0; i < blockedUserUuids.Length; ++i)
				{
					BlockedUsers.Add(blockedUserUuids[i] as string, blockedUserNames[i] as string);
				}
			}
		}

		JoinRequestedFactions.Clear();
		// Times must arrive as an int[] matching the ids in length; any other shape leaves the
		// request list empty. Each int is widened to long.
		if ( dict.ContainsKey("RequestedFaction_id") && dict.ContainsKey("RequestedFaction_time") )
		{
			object[] _ids = dict["RequestedFaction_id"] as object[];
			int[] _timestamps = dict[ "RequestedFaction_time" ] as int[];
			
			if (_ids != null && _timestamps != null && _ids.Length == _timestamps.Length)
			{
				for (int i = 0; i < _ids.Length; ++i)
				{
					JoinRequestedFactions.Add(_ids[i] as string, System.Convert.ToInt64(_timestamps[i]));
				}
			}
		}

		// The four faction feud flag sets are read only while FactionWars_r14_Active is set. Each
		// entry is cast to bool and passed to FactionFeudManager under its key.
		if( Singleton<UIManager>.Instance.FactionWars_r14_Active )
		{
			if( dict.ContainsKey( "FactionFeudBrawlAnims" ) )
			{
				Dictionary<string,object> faModeID = TFUtils.TryLoadDict( dict, "FactionFeudBrawlAnims" );
				foreach( string k in faModeID.Keys )
				{
					Singleton<FactionFeudManager>.Instance.LoadBrawlMatchMakeAnim( k, (bool)faModeID[k] );
				}
			}

			if( dict.ContainsKey( "FactionFeudBrawlEndAnims" ) )
			{
				Dictionary<string,object> faFeudID = TFUtils.TryLoadDict( dict, "FactionFeudBrawlEndAnims" );
				foreach( string k in faFeudID.Keys )
				{
					Singleton<FactionFeudManager>.Instance.LoadBrawlEndBrawlAnim( k, (bool)faFeudID[k] );
				}
			}

			if( dict.ContainsKey( "FactionFeudFeudEndAnims" ) )
			{
				Dictionary<string,object> faFeudEndID = TFUtils.TryLoadDict( dict, "FactionFeudFeudEndAnims" );

				foreach( string k in faFeudEndID.Keys )
				{
					Singleton<FactionFeudManager>.Instance.LoadFeudEndAnim( k, (bool) faFeudEndID[k] );
				}
			}

			if( dict.ContainsKey( "FactionFeudFeudStartNotification" ) )
			{
				Dictionary<string,object> faFeudStartID = TFUtils.TryLoadDict( dict, "FactionFeudFeudStartNotification" );

				foreach( string k in faFeudStartID.Keys )
				{
					Singleton<FactionFeudManager>.Instance.LoadFeudStartNotification( k, (bool) faFeudStartID[k] );
				}
			}
		}

		DeserializeNotices( ( object[] ) dict[ "Notices" ] );	

		// Boost details, ignore null or missing.
		if ( dict.ContainsKey( "Boosts" ) )
		{
			DeserializeBoosts( (object[])dict[ "Boosts" ] );
		}

		DeserializeFTETracker( ( object[] ) dict[ "FTETracker" ] );

		// Runs after ActiveBoosts has been rebuilt from this save.
		Singleton<BoostController>.Instance.InitLegalBoosts();
	}

	/// <summary>
	/// ID and Name fall back to PlayerName and MultiplayerPlayerName as LoadFromDict left them. It
	/// then sends the name to analytics, applies the ban fields and marks the data as loaded.
	/// </summary>
	public void LoadFromDict_New( Dictionary<string, object> dict )
	{
		ID = TFUtils.LoadString( dict, "PlayerId", PlayerName );
		Name = TFUtils.LoadString( dict, "Name", MultiplayerPlayerName );
		Singleton<WPAnalyticsManager>.Instance.SetProperty( "player_name", Name );

		bool userBanned = TFUtils.LoadBool( dict, "BanHammer", false );
		// The -1 default matches BanType.NotBanned, and a length of 0 means no end time.
		int banType = TFUtils.LoadInt( dict, "BanHammerType", -1 );
		long banTimestampSeconds = TFUtils.LoadLong( dict, "BanHammerLength", 0L );
		string reason = TFUtils.LoadString( dict, "BanHammerReason", string.Empty );
		LoadBanStatus( userBanned, banType, banTimestampSeconds, reason );
        PlayerDataLoaded = true;
	}

    /// <summary>
    /// Copies the parsed ban onto the four fields; UserBanned is taken as given and does not depend
    /// on the parsed values.
    /// </summary>
    public void LoadBanStatus(bool bBanned, int iStatus, long lDateTimestamp, string sReason)
    {
        UserBanned = bBanned;
        BanParameters banParams = ParseBanStatus(iStatus, lDateTimestamp, sReason);
        UserBanStatus = banParams.UserBanStatus;
        UserBannedUntil = banParams.UserBannedUntil;
        UserBanType = banParams.UserBanType;
        UserBanReason = banParams.UserBanReason;
    }

    /// <summary>
    /// Arguments (1, 0, r) give TournamentOnly, a far-future end date and PermaBan. Arguments (3,
    /// 3600, r) give TournamentAndChat and Suspension, ending at ServerTimestamp(3600000). An
    /// undefined status such as 7 leaves UserBanStatus at the default of BanParameters.
    /// </summary>
    public BanParameters ParseBanStatus(int iStatus, long lDateTimestamp, string sReason)
    {
        BanParameters banParams = new BanParameters();
        if (Enum.IsDefined(typeof(BanType), iStatus))
        {
            banParams.UserBanStatus = (BanType)iStatus;
        }

        // A zero length is treated as permanent and gets a fixed far-future end date.
        if (lDateTimestamp == 0)
        {
            DateTime permaBanDate = new DateTime(2200, 1, 1);
            banParams.UserBannedUntil = permaBanDate.ToUniversalTime();
            banParams.UserBanType = BanStatus.PermaBan;
        }
        else
        {
            // The length in seconds is multiplied by 1000 because ServerTimestamp receives
            // milliseconds here.
            banParams.UserBannedUntil = TFUtils.ServerTimestamp(lDateTimestamp * 1000L);
            banParams.UserBanType = BanStatus.Suspension;
        }
        banParams.UserBanReason = sReason;
        return banParams;
    }

	/// <summary>
	/// Each element is handed to a new BoostItem's Deserialize; the list is replaced, not merged.
	/// </summary>
	private void DeserializeBoosts( object[] boostArray )
	{
		ActiveBoosts.Clear();

		foreach ( object o in boostArray )
		{
			Dictionary<string, object> static_dict = o as Dictionary<string, object>;
			BoostItem new_boost = new BoostItem();
			
			if( new_boost != null )
			{
				new_boost.Deserialize( static_dict );
				
				ActiveBoosts.Add( new_boost );
			}
		}
	}

	/// <summary>
	/// Each entry names its concrete class in "Type", resolved with Type.GetType and built with its
	/// parameterless constructor. Entries whose type is empty, cannot be resolved or is not a
	/// GameNoticeNode are dropped without error. The order of the kept entries is preserved.
	/// </summary>
	private void DeserializeNotices( object[] noticeArray )
	{
		Notices.Clear();

		foreach ( object o in noticeArray )
		{
			Dictionary<string, object> static_dict = o as Dictionary<string, object>;

			string id  = TFUtils.LoadString( static_dict, "ID", string.Empty );
			string typeString = TFUtils.LoadString( static_dict, "Type", string.Empty );

			Type type = string.IsNullOrEmpty( typeString ) ? null : Type.GetType( typeString );
			object newNode = ( type != null ) ? Activator.CreateInstance( type ) : null;

			GameNoticeNode newNotice = newNode as GameNoticeNode;
			
			if( newNotice != null )
			{
				newNotice.ID = id;
				newNotice.MyType = newNotice.GetType();
				newNotice.Deserialize( static_dict );

				Notices.Add( newNotice );
			}
		}

	}

	/// <summary>
	/// Each entry gives a KEY and a VALUE, and a missing VALUE counts as 1. Dictionary.Add throws
	/// if a KEY repeats.
	/// </summary>
	private void DeserializeFTETracker( object[] nodeArray )
	{
		FTETracker.Clear();

		foreach ( object o in nodeArray )
		{
			Dictionary<string, object> static_dict = o as Dictionary<string, object>;
			string key  = TFUtils.LoadString( static_dict, "KEY", string.Empty );
			int val = TFUtils.LoadInt( static_dict, "VALUE", 1 );
			FTETracker.Add( key, val );
		}
	}
	
	/// <summary>
	/// Server-clock Unix time minus CreatedAt, in seconds.
	/// </summary>
	public double TimeSinceCreation
	{
		get { return UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc ) - CreatedAt; }		
	}
	
	public double GetTimeSinceLastLevelup
	{
		get { return UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc ) - LevelupAt; }
	}
	
	/// <summary>
	/// Stamps the level-up time and refreshes which menu items are unlocked, but only in the front
	/// end when a bottom menu exists.
	/// </summary>
	public void SetTimeForLevelUp()
	{
		LevelupAt = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );
		if (LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd() && Singleton<BottomMenuController>.HasInstance)
		{
			Singleton<BottomMenuController>.Instance.RefreshMenuUnlockStatus();
		}
	}
	
	public void SetTimeForCreation()
	{
		CreatedAt = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );
	}
	
	public void SetTimeForFTE()
	{
		FTECompleteAt = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );
	}
	
	/// <summary>
	/// The getter has a side effect: an unset FTECompleteAt becomes CreatedAt, so for a player who
	/// never completed the FTE the result is the time since creation.
	/// </summary>
	public double GetTimeSinceLastFTEComplete
	{
		get 
		{
			if (FTECompleteAt == 0)
			{
				FTECompleteAt = CreatedAt;
			}
			
			return UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc ) - FTECompleteAt; 
		}
	}
	
	public void SetGameDifficulty(int _diff)
	{
		GameDifficulty = _diff;
	}
	
	public int GetGameDifficulty()
	{
		return GameDifficulty;
	}

	#region Rank Xp Data

	/// <summary>
	/// Every assignment, including the += in AddPlayerRankXP, refreshes the cached level data;
	/// ObscuredInt keeps the value masked in memory.
	/// </summary>
	public int RankXP 
	{
		get {  return _RankXP; }
		set 
		{
			_RankXP = value;
			RefreshRankXpData();
		}
	}

	// Cache the rank data for the current RankXP.
	public XPLevelData RankXpLevelData	
	{
		get	
		{
			// Built on first read once RankXPTable is set, and stays null while there is no table.
			if ( _RankXpLevelData == null
				&& RankXPTable != null )
			{
				RefreshRankXpData();
			}
			return _RankXpLevelData; 
		}
	}

	/// <summary>
	/// These three forward straight to RankXPTable, which must be set, and do not touch the cache.
	/// </summary>
	public XPLevelData RankXpLevelDataAt( int rankXp )
	{
		return RankXPTable.GetLevelData( rankXp );
	}

	public int GetPlayerRankFromXp( int rankXp )
	{
		return RankXPTable.GetCurrentLevel( rankXp );
	}

	public int GetXpToReachRank( int rank )
	{
		return RankXPTable.GetXpToReachLevel( rank );
	}

	/// <summary>
	/// Recomputes the cached level record for the rank XP held by PlayerInfoScript's save data.
	/// With no table it does nothing, leaving any earlier cache in place.
	/// </summary>
	public void RefreshRankXpData()
	{
		if ( RankXPTable != null )
		{
			_RankXpLevelData = RankXPTable.GetLevelData( Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP );
		}
	}

	#endregion Rank Xp Data

	#region ItemStackManagement

	public void AddNotice( GameNoticeNode notice )
	{
		Notices.Add( notice );
	}

	public void RemoveFirstNotice()
	{
		// RemoveAt(0) throws on an empty list, so the caller must know a notice exists.
		Notices.RemoveAt( 0 );
	}

	public void RemoveNotice( GameNoticeNode _node )
	{
		Notices.Remove( _node );
	}

	#endregion ItemStackManagement

	#region DailyTimer

	public void ResetDailyGachaRespawnTime()
	{
		string _currency = MiscParams.DailyGachaCurrencyName;
		// Restarts the gacha cooldown from the current server time, then saves.
		DailyGachaLastReceivedTime = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );
		Singleton<PlayerInfoScript>.Instance.SaveWP();
	}

	/// <summary>
	/// Seconds left until the next gacha token: last time plus DailyGachaRespawnMin minutes minus
	/// now, clamped at 0. For example, last 1000, 60 minutes (3600 s) and now 2000 give 2600; a
	/// last time of 0 goes negative and so gives 0.
	/// </summary>
	public int GetDailyGachaTokenAvailableTime()
	{
		uint current_time = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );

		int respawn_time = MiscParams.DailyGachaRespawnMin * 60;

		// uint plus int promotes to long in C#, so the subtraction cannot wrap below zero before
		// the cast to int.
		int remaining_time = ( int ) ( DailyGachaLastReceivedTime + respawn_time - current_time );

		return ( remaining_time <= 0 ) ? 0 : remaining_time;
	}

	public bool CheckDailyGachaTokenAvailability()
	{
		// Locked until tutorial block Backstage4 is complete, whatever the timer says.
		if ( Singleton<TutorialController>.Instance.IsBlockComplete("Backstage4") == false )
		{
			return false;
		}

		return ( GetDailyGachaTokenAvailableTime() == 0 );
	}

	public void ClaimDailyGachaToken()
	{
		if ( !CheckDailyGachaTokenAvailability() )
			return;

		// Only reached when the token is available. The block for GET_DAILY_GACHA_TOKEN is
		// registered with this op before Execute runs, and the local timer is not reset here.
		TFServerOp op = Multiplayer.Multiplayer.GetDailyGachaToken( Singleton<SessionManager>.Instance.theSession, null );
		Singleton<ICMultiplayer>.Instance.BlockTillMessage( ICMPMessageType.GET_DAILY_GACHA_TOKEN, null, op );
		op.Execute();
	}

	public void ResetDailyBagRespawnTime()
	{
		string _currency = MiscParams.DailyBagCurrencyName;
		// Restarts the bag cooldown from the current server time, then saves.
		DailyBagLastReceivedTime = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );
		Singleton<PlayerInfoScript>.Instance.SaveWP();
	}

	public int GetDailyBagTokenAvailableTime()
	{
		uint current_time = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );

		int respawn_time = MiscParams.DailyBagRespawnMin * 60;

		// Same long-promoted arithmetic as the gacha timer, using DailyBagLastReceivedTime and
		// DailyBagRespawnMin.
		int remaining_time = (int)(DailyBagLastReceivedTime + respawn_time - current_time);

		return ( remaining_time <= 0 ) ? 0 : remaining_time;
	}

	public bool CheckDailyBagTokenAvailability()
	{
		if ( Singleton<TutorialController>.Instance.IsBlockComplete("Backstage4") == false )
		{
			return false;
		}

		return ( GetDailyBagTokenAvailableTime() == 0 );		
	}

	public void ClaimDailyBagToken( MessageCallback callback = null )
	{
		if ( !CheckDailyBagTokenAvailability() )
			return;
		
		// Same flow as the gacha claim, but the caller's callback is passed to the server op.
		TFServerOp op = Multiplayer.Multiplayer.GetDailyBagToken( Singleton<SessionManager>.Instance.theSession, callback );
		Singleton<ICMultiplayer>.Instance.BlockTillMessage( ICMPMessageType.GET_DAILY_BAG_TOKEN, null, op );
		op.Execute();
	}
	#endregion DailyTimer

	#region Chat Time Management

	public void ResetChatStackCounter()
	{
		// Each chat reset zeroes its StackCountManager counter, stamps the matching LastReceivedAt
		// field with the server time and saves.
		Singleton<StackCountManager>.Instance.Set( StackCountType.stack_GlobalChat, 0 );
		ChatLastReceivedAt = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );
		Singleton<PlayerInfoScript>.Instance.SaveWP();
	}

	public void ResetAllianceChatStackCounter()
	{
		Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_AllianceChat, 0);
		AllianceChatLastReceivedAt = UnityExtensions.UnixTimestamp(TFUtils.ServerTimeUtc);
		Singleton<PlayerInfoScript>.Instance.SaveWP();
	}

	/// <summary>
	/// Clears the roster's new-poster counter (saved as PosterStackCount) once the roster is seen.
	/// </summary>
	public void ResetPosterStackCounter()
	{
		Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_Roster, 0);
		Singleton<PlayerInfoScript>.Instance.SaveWP();
	}

	public void ResetFactionFeudChatStackCounter()
	{
		Singleton<StackCountManager>.Instance.Set(StackCountType.stack_FactionFeudChat, 0);
		FactionFeudChatLastReceivedAt = UnityExtensions.UnixTimestamp(TFUtils.ServerTimeUtc);
		Singleton<PlayerInfoScript>.Instance.SaveWP();
	}

	#endregion Chat Time Management

	#region First Time Experience Manager
	
	public bool IsExperienced( string _key )
	{
		if ( FTETracker.ContainsKey( _key ) )
		{
			int value = FTETracker[_key];

			// Only a stored value above zero counts; a missing key or a zero or negative value
			// means not experienced.
			if ( value > 0 )
			{
				return true;
			}
		}

		return false;
	}

	public void SetExperience( string _key )
	{
		// Overwrites any accumulated count with 1.
		FTETracker[ _key ] = 1;
	}

	public void SetExperience( string _key, int _value )
	{
		FTETracker[ _key ] = _value;
	}

	public void ClearExperience( string _key )
	{
		if ( FTETracker.ContainsKey( _key ) )
		{
			FTETracker.Remove( _key );
		}
	}
	
	public void SetSSBadgeStackInfo( string _key, string _ssgid, int _v)
	{
		// Badge counts share FTETracker under the key header plus the id, e.g.
		// SS_MOVE_BADGE_HEADER with "w1" gives "SSBadge_Movew1". A zero is never stored, which
		// reads the same because GetSSBadgeStackInfo returns 0 for a missing key, but it also
		// leaves an existing value unchanged.
		if (_v == 0)
			return;
		
		string new_key = _key + _ssgid;
		FTETracker[new_key] = _v;
	}
	
	public void ClearSSBadgeStackInfo( string _key, string _ssgid)
	{
		string new_key = _key + _ssgid;
		if ( FTETracker.ContainsKey( new_key ) )
		{
			FTETracker.Remove( new_key );
		}
	}
	
	public int GetSSBadgeStackInfo( string _key, string _ssgid )
	{
		string new_key = _key + _ssgid;
		if ( FTETracker.ContainsKey( new_key ) )
		{
			return FTETracker[new_key];
		}
		
		return 0;
	}

	public const string SS_MOVE_BADGE_HEADER = "SSBadge_Move";
	
	public const string SS_TRAINER_BADGE_HEADER = "SSBadge_Trainer";

	/// <summary>
	/// Adds to an existing count, or starts one at _value, and returns the new total; two default
	/// calls on a new key return 1, then 2.
	/// </summary>
	public int AccumulateExperience( string _key, int _value = 1 )
	{
		if ( FTETracker.ContainsKey( _key ) )
		{
			FTETracker[ _key ] += _value;
		}
		else
		{
			FTETracker[_key] = _value;
		}

		return FTETracker[ _key ];
	}

	public int GetAccumulatedExperience( string _key )
	{
		if ( FTETracker.ContainsKey( _key ) )
		{
			return FTETracker[ _key ];
		}

		return 0;
	}

	#endregion

	#region Player Rank Processing

	public int GetPlayerRank()
	{
		// Refreshes the cache once if it is empty; without an XP table the method falls back to
		// rank 1.
		if ( _RankXpLevelData == null )
		{
			RefreshRankXpData();
		}

		if ( _RankXpLevelData != null )
		{
			return _RankXpLevelData.mCurrentLevel;
		}

		return 1;
	}

	public void SetPlayerRankXP( int _xp, WPAnalyticsTransaction _transaction )
	{
		// Sets an absolute total and reports the signed change to analytics; going from 500 to 450
		// tracks -50. An unchanged total returns without tracking.
		int difference = _xp - RankXP;
		if( difference == 0 )
		{
			return;
		}
		
		RankXP = _xp;

		Singleton<WPAnalyticsManager>.Instance.TrackCurrencyTransaction("PlayerRankXP", difference, RankXP, _transaction);
	}

	public void AddPlayerRankXP( int _xp, WPAnalyticsTransaction _transaction = null )
	{
		if ( _xp == 0 )
		{
			return;
		}

		// The setter refreshes the cached level before analytics records the delta and the new
		// total. No level-up check happens here; CheckForLevelUpFromXp does that.
		RankXP += _xp;
		Singleton<WPAnalyticsManager>.Instance.TrackCurrencyTransaction("PlayerRankXP", _xp, RankXP, _transaction);
	}

	/// <summary>
	/// Grants the rank XP a one-time experience gives: the MiscParams row named the key + "XP".
	/// </summary>
	public void AddPlayerRankXP( string _experience_key, WPAnalyticsTransaction _transaction = null )
	{
		AddPlayerRankXP( MiscParams.GetInt( _experience_key + "XP", 0 ), _transaction );
	}

	public bool CheckForLevelUpFromXp( int _xp_added, bool _immediate_presentation = false )
	{
		if ( _xp_added <= 0 )
		{
			return false;
		}

		// Call this after the XP has been added, since the previous level is the level at RankXP
		// minus the amount. With RankXP 1200 after adding 300, it compares the level at 900 with
		// the level at 1200.
		int prev_level = GetPlayerRankFromXp( RankXP - _xp_added );
		int curr_level = GetPlayerRank();

		return CheckForLevelUp( prev_level, curr_level, _immediate_presentation );
	}

	/// <summary>
	/// Returns false when no level was gained. Otherwise it walks each gained level in turn; from 3
	/// to 5 it handles 4, then 5, each with its own analytics event, level-up timestamp and rankup
	/// notice.
	/// </summary>
	public bool CheckForLevelUp( int pre_level, int curr_level, bool _immediate_presentation = false )
	{
		if ( curr_level <= pre_level )
		{
			return false;
		}

		while ( curr_level > pre_level )
		{
			int new_level = ++pre_level;

			// Read before SetTimeForLevelUp so it measures time since the previous level-up; for
			// the second and later levels in one call it is close to zero.
			double time_to_level = GetTimeSinceLastLevelup;
			Singleton<WPAnalyticsManager>.Instance.TrackPlayerLevelup(new_level, time_to_level);
			SetTimeForLevelUp();

			// Create a notice to view the levelup popup.
			RankupRewardNoticeNode.CreateRankupRewardNotice( new_level );

			// If enabled this will force the presentation to be immediate.
			if ( _immediate_presentation == true )
			{
				// Assume level in notice popup.
				if (PlayerRankRewardsDataManager.Instance.GetData(new_level.ToString(), true) != null && LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene())
                {
                    // Shown only in the battle scene, and only when the rank rewards data has an
                    // entry for the new level.
                    Singleton<GameNoticeManager>.Instance.ShowPlayerRankUpPopup();
                }

				// Only allow once per function call.
				_immediate_presentation = false;
			}
		}

		return true;
	}

	#endregion Player Rank Processing

	public void SetLocalPushNotification()
	{
		// Schedules at most one mail notification eight hours (8 × 3600 = 28800 s) ahead, picked
		// by which unread counts are above zero. When cash contracts are active, it also schedules
		// one for the end of the next contract bag's cooldown.
		int offset_time = 8 * 3600;

		int mailAmount = Singleton<MailManager>.Instance.GetUnreadMailCount();
		int rewardAmount = Singleton<MailManager>.Instance.GetUnreadRewardCount();
		if (mailAmount > 0 && rewardAmount > 0)
		{
			string puf_string = LORNETIALocalization.Get("!!LOCAL_PUSH_UNREAD_REWARD_AND_MESSAGE");
			LORNETIASingleton<WPLocalNotificationManager>.Instance.ScheduleLocalNotification(offset_time, puf_string);
		}
		else if (mailAmount > 0)
		{
			string puf_string = LORNETIALocalization.Get("!!LOCAL_PUSH_UNCLAIMED_REWARD");
			LORNETIASingleton<WPLocalNotificationManager>.Instance.ScheduleLocalNotification(offset_time, puf_string);
		}
		else if (rewardAmount > 0)
		{
			string puf_string = LORNETIALocalization.Get("!!LOCAL_PUSH_UNREAD_MESSAGE");
			LORNETIASingleton<WPLocalNotificationManager>.Instance.ScheduleLocalNotification(offset_time, puf_string);
		}

		// Push notification for cash contract free bag cooldown
		if (Singleton<UIManager>.Instance.HCContracts_Active && CashContract != null)
		{
			int remainingTime = CashContract.GetNextBagAvailableTime();
			// GetNextBagAvailableTime returns the seconds left, so a zero (bag ready or contract
			// finished) schedules nothing.
			if (remainingTime > 0)
			{
				string puf_string = LORNETIALocalization.Get("!!LOCAL_PUSH_CASHCONTRACT_BAG_READY");
				LORNETIASingleton<WPLocalNotificationManager>.Instance.ScheduleLocalNotification(remainingTime, puf_string);
			}
		}
	}

	#region Advert Handling
	public void CheckResetAdvertCountToday()
	{
		// Resets both counters when they disagree (a count with no end time, or an end time with a
		// zero count) or when the window end has passed. With count 3 and end 5000, both become 0
		// at any time from 5000 on.
		if ( ( AdvertCountToday > 0 ) != ( AdvertCountTodayEnd > 0 )
			|| ( AdvertCountTodayEnd > 0 && UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc ) >= AdvertCountTodayEnd ) )
		{
			AdvertCountToday = 0;
			AdvertCountTodayEnd = 0;
		}
	}

	public void TrackAdWatch()
	{
		// Opens a 24-hour (86400 s) window on the first watch, then bumps both counts, reports the
		// lifetime count as a user attribute and refreshes offers. An expired window is not reset
		// here; CheckResetAdvertCountToday does that.
		if ( AdvertCountToday == 0 || AdvertCountTodayEnd <= 0 )
			AdvertCountTodayEnd = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc ) + 3600 * 24 /* 1 day */;
		
		++AdvertCountLifetime;
		++AdvertCountToday;
		Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplum( "lp.ads_watched", AdvertCountLifetime );

        Singleton<SessionManager>.Instance.theSession.LeanplumVariables.UpdateOffers();
	}

	public void TrackAdNoFillSeen()
	{
		// Stamps the time an ad request had no fill, then refreshes offers.
		AdvertNoFillSeenTime = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );

        Singleton<SessionManager>.Instance.theSession.LeanplumVariables.UpdateOffers();
	}
	#endregion

    /// <summary>
    /// A running cash contract: its data, its start time, how many scheduled bags have been claimed
    /// and when the last one was.
    /// </summary>
    public class WPCashContract
    {
        public string CashContractID;

        public uint ContractStartTime;

        public uint LastTimeClaimed;

		public int BagCountAlreadyClaimed;

        public CashContractData data;

		public bool isActive = true;

        public WPCashContract(string contractID)
        {
            this.CashContractID = contractID;
            // If the lookup finds nothing, data stays null. CheckBaseBagAvailability then returns
            // false, and GetNextBagAvailableTime returns 0 before touching it.
            this.data = CashContractDataManager.Instance.GetData(contractID);
        }

        public WPCashContract(CashContractData data)
        {
            this.CashContractID = data.ID;
            this.data = data;
        }

        public double GetTimeSinceLastTimeClaimed
        {
            // With no claim yet (LastTimeClaimed 0) this is the whole current Unix time.
            get { return UnityExtensions.UnixTimestamp(TFUtils.ServerTimeUtc) - LastTimeClaimed; }
        }

        public void OpenBag()
        {
            // Only the tutorial gate and the finished state are checked here, not the cooldown;
            // IsBagReadyToOpen covers the cooldown.
            if ( !CheckBaseBagAvailability() )
                return;

            LastTimeClaimed = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );
            BagCountAlreadyClaimed++;
        }

        public bool IsBagReadyToOpen()
        {
            bool bagReady = false;
            if (IsContractFinished())
            {
                return false;
            }
                
            // The first bag is ready as soon as the contract starts; later bags only once the drop
            // interval has passed since the last claim.
            if ( BagCountAlreadyClaimed == 0 )
            {
                return true;
            }
        
            if ( GetNextBagAvailableTime() == 0 )
            {
                return true;
            }
            return bagReady;
        }

		// Returns measured in seconds, set to zero if ready to open bag;
        public int GetNextBagAvailableTime()
		{
			// A contract never claimed, finished or without data reports 0.
			if ( data == null || IsContractFinished () || LastTimeClaimed <= 0 )
				return 0;

			uint current_time = UnityExtensions.UnixTimestamp( TFUtils.ServerTimeUtc );
			
            // DropIntervalInHours 24 gives 86400 s; a last claim at 1000 with now at 50000 leaves
            // 37400.
            int respawn_time = (int) ( data.DropIntervalInHours * 60 * 60 );
			
            int remaining_time = ( int ) ( LastTimeClaimed + respawn_time - current_time );
			
            return ( remaining_time <= 0 ) ? 0 : remaining_time;
		}

        public bool CheckBaseBagAvailability()
        {
            if ( Singleton<TutorialController>.Instance.IsBlockComplete("Backstage4") == false )
                return false;

			if ( data == null || IsContractFinished () )
				return false;

            return true;
        }

		public bool IsContractFinished()
		{
			// Finished when deactivated, or when the claimed count reaches the number of entries
			// in the rewards schedule; with 7 scheduled rewards, the 7th claim finishes it.
			// Requires data to be set.
			return (!isActive || !(BagCountAlreadyClaimed < data.RewardsSchedule.Count));
		}

        public static bool IsReadyToStartCashContract()
        {
            // Returns false while the player's current contract is still running. Otherwise it
            // returns what RemoveOffersForOwnedTokens reports after pruning the offers.
            PlayerInfoScript info = Singleton<PlayerInfoScript>.Instance;
            WPCashContract contract = info.SaveData.PlayerData.CashContract;
            if (contract != null)
            {
                if (!contract.IsContractFinished())
                {
                    return false;
                }
            }
            
            bool bValid = info.SaveData.PlayerData.ValidCashContractOffers.RemoveOffersForOwnedTokens();
            return bValid;
        }
    }
}
