using System.IO;

/// <summary>
/// The rules-based event milestone table (Blueprints/db_RBEMilestone.json): every milestone of
/// every event by its number, which the server uses to name the milestones a player can claim.
/// </summary>
/// <remarks>
/// The milestones build their rewards as the rows load, so the tables a reward can name load first.
/// </remarks>
public class RBEMilestoneDataManager : DataManager<RBEMilestoneData>
{
	private static RBEMilestoneDataManager _instance;

	public RBEMilestoneDataManager(string path)
	{
		FilePath = path;
		AddRewardTableDependencies();
	}

	public static RBEMilestoneDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new RBEMilestoneDataManager(Path.Combine("Blueprints", "db_RBEMilestone.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The milestone with this number, or null when the table has none.
	/// </summary>
	public RBEMilestoneEntry GetMilestoneEntryOfNumberID(int milestoneNumID)
	{
		RBEMilestoneData data = GetData(milestoneNumID.ToString(), true);
		return data != null ? data.Milestone : null;
	}
}
