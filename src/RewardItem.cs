/*
 * Holds the result of one card pack: a main reward entry and an optional extra entry, each with a
 * duplicate flag, plus whether the recruit animation may play. TotalItemAmount counts the non-null
 * entries, from 0 to 2, and ToString builds a one-line text summary of both entries.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using System;

#region CardPackEntry
[System.Serializable]
public class RewardItem
{
	#region Constructor
	public RewardItem(RewardEntry mainRewardEntry, bool isDuplicatedMainRewardEntry, bool canShowRecruitSuperStarAnimation, RewardEntry extraRewardEntry, bool isDuplicatedExtraRewardEntry)
	{
		this.MainRewardEntry = mainRewardEntry;
		this.IsDuplicatedMainRewardEntry = isDuplicatedMainRewardEntry;

		this.CanShowRecruitSuperStarAnimation = canShowRecruitSuperStarAnimation;

		this.ExtraRewardEntry = extraRewardEntry;
		this.IsDuplicatedExtraRewardEntry = isDuplicatedExtraRewardEntry;
	}
	#endregion

	#region Properties
	public RewardEntry MainRewardEntry { get; set; }
	public bool IsDuplicatedMainRewardEntry {get;set;}

	public bool CanShowRecruitSuperStarAnimation {get;set;}

	public RewardEntry ExtraRewardEntry { get; set; }
	public bool IsDuplicatedExtraRewardEntry {get;set;}

	/// <summary>
	/// For example, a set main entry with a null extra entry gives 1.
	/// </summary>
	public int TotalItemAmount
	{
		get
		{
			int amount = 0;

			amount += (MainRewardEntry == null) ? 0 : 1;
			amount += (ExtraRewardEntry == null) ? 0 : 1;

			return amount;
		}
	}
	#endregion

	/// <summary>
	/// Points come from the poster's TrainingPoint, or for skins from the converted item's Amount
	/// (1 when there is none); other item types leave 0. Points are printed only for duplicated
	/// entries.
	/// </summary>
	public override string ToString()
	{
		string mainRewardEntryDescription = string.Empty;
		int totalPointOfMainEntry = 0;

		string extraRewardEntryDescription = string.Empty;
		int totalPointOfExtraEntry = 0;

		if(MainRewardEntry != null)
		{
			InventoryItemType itemType = MainRewardEntry.ItemRewarded.ItemType;
			switch(itemType)
			{
			case InventoryItemType.Poster:
				totalPointOfMainEntry = MainRewardEntry.ItemRewarded.Poster.TrainingPoint;
				break;
			case InventoryItemType.Skin:
				totalPointOfMainEntry = (MainRewardEntry.ConvertedToItem == null) ? 1 : MainRewardEntry.ConvertedToItem.Amount;
				break;
			}
			
			mainRewardEntryDescription = string.Format("Main: {0}", MainRewardEntry.ItemRewarded.GetItemID());

			if(IsDuplicatedMainRewardEntry)
			{
				mainRewardEntryDescription += " Duplicated, Point: " + totalPointOfMainEntry;
			}
			else
			{
				mainRewardEntryDescription += " New, ";

				// This note is added only to a new main entry, and it reads the GroupID of the
				// poster's WrestlerToRecruit.
				if(CanShowRecruitSuperStarAnimation)
				{
					mainRewardEntryDescription += "Can show Recruit Animation For SSGroupID: " + MainRewardEntry.ItemRewarded.Poster.WrestlerToRecruit.GroupID;
				}
			}


		}
		if(ExtraRewardEntry != null)
		{
			InventoryItemType itemType = ExtraRewardEntry.ItemRewarded.ItemType;
			switch(itemType)
			{
			case InventoryItemType.Poster:
				totalPointOfExtraEntry = ExtraRewardEntry.ItemRewarded.Poster.TrainingPoint;
				break;
			case InventoryItemType.Skin:
				totalPointOfExtraEntry = (ExtraRewardEntry.ConvertedToItem == null) ? 1 : ExtraRewardEntry.ConvertedToItem.Amount;
				break;
			}

			extraRewardEntryDescription = string.Format("Extra: {0}", ExtraRewardEntry.ItemRewarded.GetItemID());

			if(IsDuplicatedExtraRewardEntry)
			{
				extraRewardEntryDescription += " Duplicated, Point: " + totalPointOfExtraEntry;
			}
			else
			{
				extraRewardEntryDescription += " New";
			}
		}

		// A null entry leaves an empty part, so a pack with only a main entry gives "Total: 1,
		// Main: ..., " with an empty trailing part.
		return string.Format("Total: {0}, {1}, {2}",TotalItemAmount, mainRewardEntryDescription, extraRewardEntryDescription);
	}
}
#endregion
