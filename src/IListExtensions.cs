/*
 * Provides list helpers: an array index lookup, a splitter that cuts a list into fixed-size
 * chunks, and a reward sorter that groups RewardItem entries by item type and orders each group.
 * All three return new results and do not change their input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class IListExtensions
{
	#region Methods

	/// <summary>
	/// The index of the first element equal to item, or -1.
	/// </summary>
	public static int IndexOf<T>(this T[] me, T item)
	{
		return Array.IndexOf(me, item);
	}

	/// <summary>
	/// Chunks are consecutive runs of size items, and the last one holds the remainder. For
	/// example, 120 items with size 50 give chunks of 50, 50 and 20, and an empty list gives an
	/// empty result.
	/// </summary>
	public static List<List<T>> SplitList<T>(this List<T> me, int size = 50)
	{
		var list = new List<List<T>>();
		for (var i = 0; i < me.Count; i += size)
			list.Add(me.GetRange(i, Math.Min(size, me.Count - i)));
		return list;
	}

	/// <summary>
	/// Appends six type groups in a fixed order: posters with a wrestler, skins, posters without
	/// one, tokens, currency, then badges. Items of any other type match no group and are left out.
	/// LINQ ordering is stable, so ties keep their input order.
	/// </summary>
	public static List<RewardItem> GetSortedListRewardItems(this List<RewardItem> mRewardItems)
	{
		List<RewardItem>  sortedListRewardItems = new List<RewardItem>(); 
		
		List<RewardItem> tempPoster = mRewardItems.FindAll(delegate( RewardItem m )
		{
			return (m.MainRewardEntry.ItemRewarded.ItemType == InventoryItemType.Poster && m.MainRewardEntry.ItemRewarded.Poster.WrestlerToRecruit != null);
		});

		tempPoster = tempPoster.OrderByDescending(item => item.MainRewardEntry.ItemRewarded.Poster.WrestlerToRecruit.Rarity)
			.ThenByDescending(item => item.MainRewardEntry.ItemRewarded.Poster.WrestlerToRecruit.Tier)
				.ThenBy(item => item.IsDuplicatedMainRewardEntry)
					.ToList();
		
		
		// Skins are not reordered, because FindAll keeps input order.
		List<RewardItem> tempSkins = mRewardItems.FindAll(delegate( RewardItem m )
		{
			return (m.MainRewardEntry.ItemRewarded.ItemType == InventoryItemType.Skin);
        });
		
		
		List<RewardItem> tempPosterTrainingPoint = mRewardItems.FindAll(delegate( RewardItem m )
		{
			return (m.MainRewardEntry.ItemRewarded.ItemType == InventoryItemType.Poster && m.MainRewardEntry.ItemRewarded.Poster.WrestlerToRecruit == null);
		});
		tempPosterTrainingPoint = tempPosterTrainingPoint.OrderByDescending(item => item.MainRewardEntry.ItemRewarded.Poster.TrainingPoint).ToList();
		
		List<RewardItem> tempPosterToken = mRewardItems.FindAll(delegate( RewardItem m )
		{
			return (m.MainRewardEntry.ItemRewarded.ItemType == InventoryItemType.Token);
		});
		tempPosterToken = tempPosterToken.OrderByDescending(item => item.MainRewardEntry.ItemRewarded.Token.Rarity).ToList();
		
		List<RewardItem> tempCurrency = mRewardItems.FindAll(delegate( RewardItem m )
		{
			return (m.MainRewardEntry.ItemRewarded.ItemType == InventoryItemType.Currency);
		});
		// Orders by category descending, then name from A to Z, then larger amounts first.
		tempCurrency = tempCurrency.OrderByDescending(item => item.MainRewardEntry.ItemRewarded.Currency.CurrencyCategory).ThenBy(item => item.MainRewardEntry.GetItemName()).ThenByDescending(item => item.MainRewardEntry.Amount).ToList();
		
		List<RewardItem> tempBadge = mRewardItems.FindAll(delegate( RewardItem m )
		{
			return (m.MainRewardEntry.ItemRewarded.ItemType == InventoryItemType.Badge);
		});
		tempBadge = tempBadge.OrderByDescending(item => item.MainRewardEntry.Amount).ToList();
		
		
		sortedListRewardItems.AddRange(tempPoster);
		sortedListRewardItems.AddRange(tempSkins);
		sortedListRewardItems.AddRange(tempPosterTrainingPoint);
		sortedListRewardItems.AddRange(tempPosterToken);
		sortedListRewardItems.AddRange(tempCurrency);
		sortedListRewardItems.AddRange(tempBadge);
		
		return sortedListRewardItems;
	}

	#endregion
}
