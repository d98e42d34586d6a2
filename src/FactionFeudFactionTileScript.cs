/*
 * Fills one faction row of a feud list from one of three sources: an alliance record, loose
 * values, or a leaderboard entry. Each populate method writes the shared text and image fields and
 * then hides the own-faction flag. Only the leaderboard path turns the flag back on, when the
 * entry's rank matches the player's rank. Populate and PopulateLeaderboard store the list position
 * in index, and Populate uses it to drive the one-based rank labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class FactionFeudFactionTileScript : MonoBehaviour 
{
	public Text					val_ListNum;

	public Image 				factionImage;
	public Text					val_FactionName;
    public Text					val_FactionLevel;
    public Text					val_FactionMembers;	
	public Text					val_WarScore; 
	public Text					val_Rank; 
	
	public int					index;
	public int					playerRank;

	public GameObject           MyFactionFlag;
	
	/// <summary>
	/// When factionData is null, only the rank labels and the flag are touched, and the rank labels
	/// use the index left over from the previous call.
	/// </summary>
	public void Populate(AllianceData factionData, int newIndex = 0)
	{
		if(factionData != null)
		{
			factionImage.overrideSprite =  AllianceLogoDataManager.Instance.GetSprite(factionData.Symbol);
			
			index = newIndex;
			val_FactionName.text = factionData.Name;
			val_FactionLevel.text = factionData.Level.ToString();
			// Shows current over maximum members: 12 of 30 gives the localized label in upper case
			// followed by ": 12/30".
			val_FactionMembers.text = LORNETIALocalization.Get("!!ALLIANCE_MEMBERS").ToUpper() + ": " + factionData.MemberCount.ToString() + "/" + factionData.MaxMemberCount.ToString();
			val_WarScore.text = string.Empty;
		}
		if(val_Rank != null)
		{
			// index is zero-based, so newIndex 0 shows rank 1.
			val_Rank.text = (index + 1).ToString();
		}
		if(val_ListNum != null)
		{
			val_ListNum.text = (index + 1).ToString();
		}
		if(MyFactionFlag != null)
		{
			MyFactionFlag.SetActive(false);
		}
	}
	/// <summary>
	/// Every text write goes through SetText, so unassigned labels are skipped. The sprite is
	/// swapped only when a logo key is given; otherwise the previous image stays. The member count
	/// has no maximum here.
	/// </summary>
	public void PopulateValues(string name,string logo,int level,int memberCount,int warscore,int rank = 0)
	{
		SetText(val_FactionName,name);

		if(!string.IsNullOrEmpty(logo) && factionImage != null)
		{
			factionImage.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(logo);
		}
		SetText(val_FactionLevel,level.ToString());    
		SetText(val_FactionMembers,LORNETIALocalization.Get("!!ALLIANCE_MEMBERS").ToUpper() + ": " + memberCount.ToString());	
		SetText(val_WarScore,warscore.ToString()); 
		SetText(val_Rank,rank.ToString()); 
		
		
		if(MyFactionFlag != null)
		{
			MyFactionFlag.SetActive(false);
		}
	}
	/// <summary>
	/// The rank labels come from entry.rank rather than index, so a player row appended after the
	/// top list still shows its real rank.
	/// </summary>
	public void PopulateLeaderboard(FactionFeudLeaderboardEntryData entry, int newIndex = 0)
	{
			index = newIndex;
			
			if(val_Rank)
			{
				val_Rank.text = entry.rank.ToString();
			}
			if(val_FactionName)
			{
				val_FactionName.text =  entry.name;
			}
			
			if(factionImage != null && !string.IsNullOrEmpty(entry.logo))
			{
				factionImage.overrideSprite =  AllianceLogoDataManager.Instance.GetSprite(entry.logo);
			}
			
			if(val_FactionLevel)
			{
				val_FactionLevel.text = entry.level.ToString();
			}
			if(val_FactionMembers)
			{
				val_FactionMembers.text = LORNETIALocalization.Get("!!ALLIANCE_MEMBERS").ToUpper() + ": " + entry.membercount.ToString();
			}
			if(val_WarScore)
			{
				val_WarScore.text = entry.score.ToString();
			}
			if(val_ListNum != null)
			{
				val_ListNum.text = entry.rank.ToString();
			}
			
			if(MyFactionFlag != null)
			{
				MyFactionFlag.SetActive(false);
				// The leaderboard controller stamps playerRank onto each entry before this runs,
				// so a match marks the player's own faction.
				if(entry.playerRank == entry.rank)
				{
					MyFactionFlag.SetActive(true);
				}
			}
	}

#region private

	/// <summary>
	/// A null or empty value clears the label, and a null Text is skipped.
	/// </summary>
	private void SetText(Text text, string value)
	{
		if (text != null)
		{
			if (string.IsNullOrEmpty(value))
				text.text = string.Empty;
			else
				text.text = value;
		}
	}

#endregion
}
