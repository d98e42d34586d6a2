/*
 * Fills a faction row from tier info, writing each label only if it is assigned. Null tier info
 * leaves every label unchanged. The member count reads as current over total, such as "12/30". The
 * image and trophyTierInfo fields are not written here.
 */
using UnityEngine;
using UnityEngine.UI;

public class FactionFeudLeaderboardFactionTileScript : MonoBehaviour
{
	public Text                                   val_factionName;
	public Text                                   val_memberCount;
	public Text                                   val_rank;
	public Text                                   val_level;
	public Text                                   val_warScore;
	public Image                                  val_image;
	public FactionFeudLeaderboardTierInfo         trophyTierInfo;

	public void Populate(FactionFeudLeaderboardTierInfo tierInfo)
	{
		if (tierInfo == null)
		{
			return;
		}

		if (val_factionName)
		{
			val_factionName.text = tierInfo.factionName.ToString();
		}

		if (val_memberCount)
		{
			val_memberCount.text = (tierInfo.memberCount + "/" + tierInfo.memberCountTotal).ToString();
		}

		if (val_rank)
		{
			val_rank.text = tierInfo.factionRank.ToString();
		}

		if (val_level)
		{
			val_level.text = tierInfo.factionLevel.ToString();
		}

		if (val_warScore)
		{
			val_warScore.text = tierInfo.factionWarScore.ToString();
		}
	}
}
