using System.Collections.Generic;
using System.IO;

/// <summary>
/// The faction role table, Blueprints/db_FactionPermissions.json: one row per role.
/// </summary>
public class FactionPermissionsDataManager : DataManager<FactionPermissionData>
{
	private static FactionPermissionsDataManager _instance;

	public static FactionPermissionsDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new FactionPermissionsDataManager(Path.Combine("Blueprints", "db_FactionPermissions.json"));
			}
			return _instance;
		}
	}

	public FactionPermissionsDataManager(string path)
	{
		FilePath = path;
	}

	/// <summary>
	/// The ID of the highest-ranking role (the highest FactionRank); null with an empty table.
	/// </summary>
	public string GetHighestRole()
	{
		FactionPermissionData highest = null;
		foreach (FactionPermissionData data in GetDatabase())
		{
			if (highest == null || data.FactionRank > highest.FactionRank)
			{
				highest = data;
			}
		}
		return highest != null ? highest.ID : null;
	}

	/// <summary>
	/// The role steps ranks away from the given role among the table's ranks (-1 is the next rank
	/// below, 1 the next above); null for an unknown role or a step past the lowest or highest rank.
	/// </summary>
	public FactionPermissionData GetTargetRole(string role, int steps)
	{
		FactionPermissionData current = GetData(role, true);
		if (current == null)
		{
			return null;
		}
		List<int> ranks = new List<int>();
		foreach (FactionPermissionData data in GetDatabase())
		{
			if (!ranks.Contains(data.FactionRank))
			{
				ranks.Add(data.FactionRank);
			}
		}
		ranks.Sort();
		int index = ranks.IndexOf(current.FactionRank) + steps;
		if (index < 0 || index >= ranks.Count)
		{
			return null;
		}
		foreach (FactionPermissionData data in GetDatabase())
		{
			if (data.FactionRank == ranks[index])
			{
				return data;
			}
		}
		return null;
	}

	/// <summary>
	/// The permissions of the member's role, or null for no member or a role not in the table.
	/// </summary>
	public static FactionPermissionData GetMemberPermissions(AllianceUserData member)
	{
		if (member == null || string.IsNullOrEmpty(member.Role))
		{
			return null;
		}
		return Instance.GetData(member.Role, true);
	}
}
