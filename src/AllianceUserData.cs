using System.Collections.Generic;

/// <summary>
/// One member of an alliance (or a player who asked to join one): who they are, their role in the
/// alliance and the rank that role has (1 Recruit up to 4 Leader on the old ranks, 5 for the
/// owner), and their power.
/// </summary>
public class AllianceUserData
{
	/// <summary>
	/// The role names of the old ranks 1 to 4, used when the role table has no row for a rank.
	/// </summary>
	private static readonly string[] OLD_RANK_ROLES = { "Recruit", "Enforcer", "Officer", "Leader" };

	/// <summary>
	/// A member known by name and ID, at a rank, with the power, level, last-online time
	/// (milliseconds since 1970; 0 for online now) and place in the faction given.
	/// </summary>
	public AllianceUserData(string name, string id, int rank, int playerPower, int playerLevel, long lastOnline, int playerRankInFaction)
	{
		Name = name;
		Id = id;
		Rank = rank;
		Role = RankToRole(rank);
		PlayerPower = playerPower;
		PlayerLevel = playerLevel;
		LastOnline = lastOnline;
		PlayerRankInFaction = playerRankInFaction;
	}

	/// <summary>
	/// A member who has just joined, known by name, ID and avatar, at a rank (0 until the server
	/// tells it), with the power, level and last-online time given.
	/// </summary>
	public AllianceUserData(string name, string id, string avatar, int rank, int playerPower, int playerLevel, long lastOnline)
	{
		Name = name;
		Id = id;
		Avatar = avatar;
		Rank = rank;
		PlayerPower = playerPower;
		PlayerLevel = playerLevel;
		LastOnline = lastOnline;
	}

	public string Id { get; set; }

	public string Name { get; set; }

	public int Rank { get; set; }

	/// <summary>
	/// The ID of the member's role in the faction permission table.
	/// </summary>
	public string Role { get; set; }

	public int PlayerPower { get; set; }

	public string Avatar { get; set; }

	public int PlayerLevel { get; set; }

	/// <summary>
	/// When the member was last online, in milliseconds since 1970; 0 while online.
	/// </summary>
	public long LastOnline { get; set; }

	/// <summary>
	/// The member's place among the faction's members.
	/// </summary>
	public int PlayerRankInFaction { get; set; }

	/// <summary>
	/// The rank of a role: its FactionRank in the role table, else its old rank (1 Recruit,
	/// 2 Enforcer, 3 Officer, 4 Leader), else 1.
	/// </summary>
	public static int RoleToRank(string role)
	{
		if (string.IsNullOrEmpty(role))
		{
			return 1;
		}
		FactionPermissionData data = FactionPermissionsDataManager.Instance.IsLoaded ? FactionPermissionsDataManager.Instance.GetData(role, true) : null;
		if (data != null)
		{
			return data.FactionRank;
		}
		int index = System.Array.IndexOf(OLD_RANK_ROLES, role);
		return index >= 0 ? index + 1 : 1;
	}

	/// <summary>
	/// The role at a rank: the role table's row with that FactionRank, else the old rank's role,
	/// else "Recruit".
	/// </summary>
	public static string RankToRole(int rank)
	{
		if (FactionPermissionsDataManager.Instance.IsLoaded)
		{
			foreach (FactionPermissionData data in FactionPermissionsDataManager.Instance.GetDatabase())
			{
				if (data.FactionRank == rank)
				{
					return data.ID;
				}
			}
		}
		if (rank >= 1 && rank <= OLD_RANK_ROLES.Length)
		{
			return OLD_RANK_ROLES[rank - 1];
		}
		return OLD_RANK_ROLES[0];
	}

	/// <summary>
	/// The role's name in the player's language: the role table's name for the role, else the role
	/// ID itself; empty for no role.
	/// </summary>
	public static string LoadLocalizedRole(string role)
	{
		if (string.IsNullOrEmpty(role))
		{
			return string.Empty;
		}
		FactionPermissionData data = FactionPermissionsDataManager.Instance.IsLoaded ? FactionPermissionsDataManager.Instance.GetData(role, true) : null;
		if (data != null && !string.IsNullOrEmpty(data.Name))
		{
			return LORNETIALocalization.Get(data.Name);
		}
		return role;
	}

	/// <summary>
	/// The member's role name in the player's language.
	/// </summary>
	public string GetRoleName()
	{
		return LoadLocalizedRole(Role);
	}

	/// <summary>
	/// "Online" for the player and for a member online now (LastOnline 0), "Offline" when unknown
	/// (negative), else "Last Online: " and how long ago.
	/// </summary>
	public string GetLastOnlineText()
	{
		if (LastOnline == 0 || Id == Singleton<SessionManager>.Instance.PlayerID)
		{
			return LORNETIALocalization.Get("!!ONLINE");
		}
		if (LastOnline < 0)
		{
			return LORNETIALocalization.Get("!!OFFLINE");
		}
		System.DateTime lastOnline = TFUtils.ServerTimestamp(LastOnline);
		return LORNETIALocalization.Get("!!LAST_ONLINE") + ": " + AllianceRosterController.GetTimeAgo(lastOnline);
	}

	/// <summary>
	/// Takes the fields present in the server's member object (id, name, rank, role, power, level,
	/// last_online, rank_in_faction);
	/// missing ones keep their values.
	/// </summary>
	public void LoadFromDict(Dictionary<string, object> dict)
	{
		if (dict == null)
		{
			return;
		}
		Id = TFUtils.LoadString(dict, "id", Id);
		Name = TFUtils.LoadString(dict, "name", Name);
		Rank = TFUtils.LoadInt(dict, "rank", Rank);
		Role = TFUtils.LoadString(dict, "role", Role);
		PlayerPower = TFUtils.LoadInt(dict, "power", PlayerPower);
		PlayerLevel = TFUtils.LoadInt(dict, "level", PlayerLevel);
		LastOnline = TFUtils.LoadLong(dict, "last_online", LastOnline);
		PlayerRankInFaction = TFUtils.LoadInt(dict, "rank_in_faction", PlayerRankInFaction);
	}
}
