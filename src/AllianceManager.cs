using System.Collections.Generic;

/// <summary>
/// The player's alliance and the alliance members known to the client. Without an alliance,
/// PlayerAlliance is a placeholder with a blank name (see AllianceData.hasRealAllianceName), never
/// null.
/// </summary>
public class AllianceManager : Singleton<AllianceManager>
{
	private Dictionary<string, AllianceUserData> m_UserData = new Dictionary<string, AllianceUserData>();

	/// <summary>
	/// Another name of Instance.
	/// </summary>
	public static AllianceManager INSTANCE
	{
		get { return Instance; }
	}

	public AllianceData PlayerAlliance { get; set; } = new AllianceData(string.Empty, " ");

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

	private AllianceUserData GetPlayerUserData()
	{
		return GetAllianceUserData(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
	}
}
