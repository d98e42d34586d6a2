using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A league's map, loaded by its league tile (PVELeagueTileScript): a node for each of the
/// league's map rewards, which shows what the reward gives (PVERewardInfoController).
/// </summary>
public class PVEMapScript : MonoBehaviour
{
	/// <summary>
	/// Made for each map reward under RewardNodeParent; a click on its button shows the reward.
	/// </summary>
	public GameObject RewardNodePrefab;
	public Transform RewardNodeParent;

	private LeagueData mLeague;

	/// <summary>
	/// Shows the league's map: remembers the league its nodes stand for and places its reward nodes.
	/// </summary>
	public void PopulateMap(LeagueData league)
	{
		mLeague = league;
		RewardNodeParent.DestroyAllChildren();
		foreach (MapRewardData reward in league.MapRewards)
		{
			GameObject node = RewardNodeParent.InstantiateAsChild(RewardNodePrefab);
			node.name = reward.ID;
			MapRewardData shown = reward;
			node.GetComponent<Button>().onClick.AddListener(delegate { PVERewardInfoController.Instance.PopulatePVEPrep(shown); });
		}
	}
}
