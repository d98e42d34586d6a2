using System;
using System.Collections.Generic;

/// <summary>
/// The player's alliance and the alliance members known to the client, kept across scenes.
/// Without an alliance, PlayerAlliance is a placeholder with a blank name (see
/// AllianceData.hasRealAllianceName), never null.
/// </summary>
public class AllianceManager : Singleton<AllianceManager>
{
	private Dictionary<string, AllianceUserData> m_UserData = new Dictionary<string, AllianceUserData>();

	/// <summary>
	/// IDs of the alliances the player has applied to and that have not answered yet.
	/// </summary>
	private List<string> m_PendingApplications = new List<string>();

	/// <summary>
	/// Set by ForceNextUpdate until the update it asks for is sent.
	/// </summary>
	private bool m_ForcedUpdatePending;

	/// <summary>
	/// While set, the roster screens list placeholder members instead of the known member data.
	/// </summary>
	public bool debug_mode;

	/// <summary>
	/// Raised when something changed in the alliance that the open alliance screens should redraw
	/// for (see ForceNextUpdate).
	/// </summary>
	public event Action onAllianceForceUpdate;

	/// <summary>
	/// Raised whenever the list of alliances the player has applied to changes.
	/// </summary>
	public event Action OnPendingApplicationAllianceIdsChanged;

	/// <summary>
	/// The last PVE quest the player reached, kept for the faction screens.
	/// </summary>
	public QuestData LastPVEQuest { get; set; }

	/// <summary>
	/// Another name of Instance.
	/// </summary>
	public static AllianceManager INSTANCE
	{
		get { return Instance; }
	}

	/// <summary>
	/// The player's alliance is known from the login on, so the manager outlives scene loads.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		KeepOnlyFirst();
	}

	public AllianceData PlayerAlliance { get; set; } = new AllianceData(string.Empty, " ");

	/// <summary>
	/// True once the server has told the client which alliance the player is in (if any).
	/// </summary>
	public bool PlayerAllianceLoaded { get; set; }

	/// <summary>
	/// A copy of the player's alliance as it was before the latest update, for analytics events
	/// that describe the change (a transfer of ownership, a kick).
	/// </summary>
	public AllianceData PreUpdateAllianceDataForAnalytics { get; set; }

	/// <summary>
	/// IDs of the alliances that have invited the player and that the player has not answered.
	/// </summary>
	public List<string> PendingInviteAllianceIds { get; set; } = new List<string>();

	/// <summary>
	/// IDs of the alliances the player has blocked.
	/// </summary>
	public List<string> BlockedAllianceIds { get; set; } = new List<string>();

	/// <summary>
	/// Players found by the latest search for someone to invite.
	/// </summary>
	public List<AllianceUserData> InviteeUserData { get; set; } = new List<AllianceUserData>();

	/// <summary>
	/// Other alliances the client has looked up (by ID).
	/// </summary>
	public List<AllianceData> OtherAlliances { get; private set; } = new List<AllianceData>();

	/// <summary>
	/// The alliances open for joining, as the server listed them last.
	/// </summary>
	public List<AllianceData> OpenAlliances { get; private set; } = new List<AllianceData>();

	/// <summary>
	/// The alliances the latest search by name found.
	/// </summary>
	public List<AllianceData> LastSearchResult { get; private set; } = new List<AllianceData>();

	/// <summary>
	/// The player's rank in the alliance; 1 (the lowest) while the player's member data is not
	/// known.
	/// </summary>
	public int PlayerRank
	{
		get
		{
			AllianceUserData player = GetPlayerUserData();
			return player != null ? player.Rank : 1;
		}
	}

	/// <summary>
	/// The player's role ID in the alliance, or "None" without one.
	/// </summary>
	public string PlayerRole
	{
		get
		{
			AllianceUserData player = GetPlayerUserData();
			return (player != null && !string.IsNullOrEmpty(player.Role)) ? player.Role : WPAnalyticsManager.FACTION_ROLE_NONE;
		}
	}

	/// <summary>
	/// The known member data for this user ID, or null.
	/// </summary>
	public AllianceUserData GetAllianceUserData(string userId)
	{
		AllianceUserData data;
		if (userId != null && m_UserData.TryGetValue(userId, out data))
		{
			return data;
		}
		return null;
	}

	/// <summary>
	/// Stores the member data under its Id, replacing what was known for that user.
	/// </summary>
	public void AddAllianceUserData(AllianceUserData data)
	{
		if (data != null && data.Id != null)
		{
			m_UserData[data.Id] = data;
		}
	}

	/// <summary>
	/// Stores the member data unless data for that user is already known.
	/// </summary>
	public void AddAllianceUserDataIfNotExist(AllianceUserData data)
	{
		if (data != null && data.Id != null && !m_UserData.ContainsKey(data.Id))
		{
			m_UserData[data.Id] = data;
		}
	}

	/// <summary>
	/// Forgets the member data of this user.
	/// </summary>
	public void RemoveAllianceUserData(string userId)
	{
		if (userId != null)
		{
			m_UserData.Remove(userId);
		}
	}

	/// <summary>
	/// The IDs of the alliances the player has applied to.
	/// </summary>
	public IEnumerator<string> GetPendingApplicationEnumerator()
	{
		// A copy, so an answer that arrives while the caller walks the list cannot break the walk.
		return new List<string>(m_PendingApplications).GetEnumerator();
	}

	/// <summary>
	/// Replaces the list of alliances the player has applied to.
	/// </summary>
	public void SetPendingApplications(List<string> allianceIds)
	{
		m_PendingApplications = allianceIds != null ? new List<string>(allianceIds) : new List<string>();
		RaisePendingApplicationsChanged();
	}

	/// <summary>
	/// Notes an application to this alliance (once).
	/// </summary>
	public void AddPendingApplication(string allianceId)
	{
		if (allianceId != null && !m_PendingApplications.Contains(allianceId))
		{
			m_PendingApplications.Add(allianceId);
			RaisePendingApplicationsChanged();
		}
	}

	/// <summary>
	/// Drops the application to this alliance.
	/// </summary>
	public void RemovePendingApplication(string allianceId)
	{
		if (m_PendingApplications.Remove(allianceId))
		{
			RaisePendingApplicationsChanged();
		}
	}

	/// <summary>
	/// Whether the player has applied to this alliance and it has not answered.
	/// </summary>
	public bool IsPendingApplication(string allianceId)
	{
		return allianceId != null && m_PendingApplications.Contains(allianceId);
	}

	/// <summary>
	/// The permissions of this member's role in the player's alliance, or null when the member or
	/// the role is not known.
	/// </summary>
	public FactionPermissionData GetPermissionData(string userId)
	{
		return FactionPermissionsDataManager.GetMemberPermissions(GetAllianceUserData(userId));
	}

	/// <summary>
	/// How long the player's alliance data is taken as fresh, in seconds
	/// (MiscParams.DurationAsOnline minutes); the alliance screens ask for it again on this cycle.
	/// </summary>
	public float PlayerFactionUpdateCycle()
	{
		return MiscParams.DurationAsOnline * 60f;
	}

	/// <summary>
	/// How long ago the player's alliance data last arrived.
	/// </summary>
	public TimeSpan GetPlayerFactionDataUpdateDelta()
	{
		return TFUtils.ServerTimeUtc - Singleton<ICMultiplayer>.Instance.PlayerFactionLastUpdatedTime;
	}

	/// <summary>
	/// Whether the player's alliance data must be asked for again: it never arrived, was marked
	/// stale, or is older than one update cycle.
	/// </summary>
	public bool IsPlayerFactionDataUpdateRequired()
	{
		if (Singleton<ICMultiplayer>.Instance.PlayerFactionLastUpdatedTime == default(DateTime))
		{
			return true;
		}
		return GetPlayerFactionDataUpdateDelta().TotalSeconds >= PlayerFactionUpdateCycle();
	}

	/// <summary>
	/// Marks the player's alliance data stale: on a coming frame (once, however often this is
	/// called meanwhile) the server is asked for it, and when its answer has been taken the open
	/// alliance screens are told to redraw (onAllianceForceUpdate).
	/// </summary>
	public void ForceNextUpdate()
	{
		Singleton<ICMultiplayer>.Instance.PlayerFactionLastUpdatedTime = default(DateTime);
		m_ForcedUpdatePending = true;
	}

	/// <summary>
	/// Sends the update ForceNextUpdate asked for, once the player is in an alliance, the session is
	/// ready and no blocking exchange is running.
	/// </summary>
	private void Update()
	{
		if (!m_ForcedUpdatePending)
		{
			return;
		}
		if (!PlayerAlliance.hasRealAllianceName())
		{
			m_ForcedUpdatePending = false;
			return;
		}
		if (!Singleton<SessionManager>.Instance.IsReady() || Singleton<ICMultiplayer>.Instance.IsBlocked())
		{
			return;
		}
		m_ForcedUpdatePending = false;
		Multiplayer.Multiplayer.GetPlayerAlliance(Singleton<SessionManager>.Instance.theSession, OnForcedUpdateDone).Execute();
	}

	private void OnForcedUpdateDone(bool success, Dictionary<string, object> dict)
	{
		if (onAllianceForceUpdate != null)
		{
			onAllianceForceUpdate();
		}
	}

	/// <summary>
	/// Rebuilds the player's list of wrestlers waiting for the faction's help to heal
	/// (PlayerData.HealRequestedSS) from the player's help requests in the faction chat that are
	/// still open, then calls back with success and {"heal_requested_ss": the list}. Without an
	/// alliance the list is emptied.
	/// </summary>
	public void UpdateHealRequestData(MessageCallback callback)
	{
		List<string> requested = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.HealRequestedSS;
		requested.Clear();
		if (PlayerAlliance.hasRealAllianceName())
		{
			string playerId = Singleton<SessionManager>.Instance.PlayerID;
			ChatChannel channel = Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION);
			foreach (ChatEntryInfo entry in channel.chatEntries)
			{
				AllianceHelpChat help = entry as AllianceHelpChat;
				if (help != null && help.UDID == playerId && help.IsActive && !requested.Contains(help.WrestlerId))
				{
					requested.Add(help.WrestlerId);
				}
			}
		}
		if (callback != null)
		{
			Dictionary<string, object> reply = new Dictionary<string, object>();
			reply["heal_requested_ss"] = new List<string>(requested);
			callback(true, reply);
		}
	}

	/// <summary>
	/// Takes the player's own alliance standing from the server: "role" (or the old "rank"),
	/// "blocked_syndicate_ids", "pending_apply_syndicate_ids" and "pending_invite_syndicate_ids"
	/// (lists of IDs). Missing keys leave what is known.
	/// </summary>
	public void LoadPlayerDataFromDict(Dictionary<string, object> dict)
	{
		if (dict == null)
		{
			return;
		}
		if (dict.ContainsKey("role") || dict.ContainsKey("rank"))
		{
			string playerId = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;
			AllianceUserData player = GetAllianceUserData(playerId);
			if (player == null)
			{
				player = new AllianceUserData(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Name, playerId, 1, 0, 0, 0, 0);
				AddAllianceUserData(player);
			}
			if (dict.ContainsKey("role"))
			{
				player.Role = TFUtils.LoadString(dict, "role", player.Role);
				player.Rank = AllianceUserData.RoleToRank(player.Role);
			}
			else
			{
				player.Rank = TFUtils.LoadInt(dict, "rank", player.Rank);
				player.Role = AllianceUserData.RankToRole(player.Rank);
			}
		}
		List<string> ids = LoadIdList(dict, "blocked_syndicate_ids");
		if (ids != null)
		{
			BlockedAllianceIds = ids;
		}
		ids = LoadIdList(dict, "pending_apply_syndicate_ids");
		if (ids != null)
		{
			SetPendingApplications(ids);
		}
		ids = LoadIdList(dict, "pending_invite_syndicate_ids");
		if (ids != null)
		{
			PendingInviteAllianceIds = ids;
		}
	}

	/// <summary>
	/// Forgets everything about the alliance the player has left: its members, the lists of
	/// applications, invites and searches. PlayerAlliance itself is left for the caller, which
	/// still needs its ID.
	/// </summary>
	public void Reset()
	{
		m_UserData.Clear();
		m_PendingApplications.Clear();
		RaisePendingApplicationsChanged();
		PendingInviteAllianceIds.Clear();
		InviteeUserData.Clear();
		OtherAlliances.Clear();
		OpenAlliances.Clear();
		LastSearchResult.Clear();
	}

	/// <summary>
	/// A list of IDs stored under key (as a list of strings or of any values), or null.
	/// </summary>
	private static List<string> LoadIdList(Dictionary<string, object> dict, string key)
	{
		object value;
		if (!dict.TryGetValue(key, out value) || value == null)
		{
			return null;
		}
		List<string> strings = value as List<string>;
		if (strings != null)
		{
			return new List<string>(strings);
		}
		List<object> objects = value as List<object>;
		if (objects == null)
		{
			return null;
		}
		List<string> ids = new List<string>();
		foreach (object id in objects)
		{
			if (id != null)
			{
				ids.Add(id.ToString());
			}
		}
		return ids;
	}

	private void RaisePendingApplicationsChanged()
	{
		if (OnPendingApplicationAllianceIdsChanged != null)
		{
			OnPendingApplicationAllianceIdsChanged();
		}
	}

	private AllianceUserData GetPlayerUserData()
	{
		return GetAllianceUserData(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
	}
}
