using System.Collections.Generic;

/// <summary>
/// One faction role and what it may do. The ID is the role (such as "Recruit"); FactionRank
/// orders the roles, higher ranking above lower.
/// </summary>
public class FactionPermissionData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the role's name.
	/// </summary>
	public string Name { get; private set; }

	public int FactionRank { get; private set; }

	/// <summary>
	/// May change the faction's name, logo and texts.
	/// </summary>
	public bool EditFactionDetails { get; private set; }

	/// <summary>
	/// May change who can join.
	/// </summary>
	public bool EditFactionStatus { get; private set; }

	/// <summary>
	/// May accept join requests.
	/// </summary>
	public bool MemberAccept { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
		FactionRank = TFUtils.LoadInt(dict, "FactionRank", 0);
		EditFactionDetails = TFUtils.LoadBool(dict, "EditFactionDetails", false);
		EditFactionStatus = TFUtils.LoadBool(dict, "EditFactionStatus", false);
		MemberAccept = TFUtils.LoadBool(dict, "MemberAccept", false);
	}
}
