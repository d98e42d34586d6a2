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
