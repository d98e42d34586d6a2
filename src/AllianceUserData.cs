using System.Collections.Generic;

/// <summary>
/// One member of an alliance (or a player who asked to join one): who they are, their role in the
/// alliance and the rank that role has (1 Recruit up to 4 Leader on the old ranks, 5 for the
/// owner), and their power.
/// </summary>
public class AllianceUserData
{
	public string Id { get; set; }

	public string Name { get; set; }

	public int Rank { get; set; }

	/// <summary>
	/// The ID of the member's role in the faction permission table.
	/// </summary>
	public string Role { get; set; }

	public int PlayerPower { get; set; }

	/// <summary>
	/// Takes the fields present in the server's member object (id, name, rank, role, power);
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
	}
}
