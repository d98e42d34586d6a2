using System.Collections.Generic;

/// <summary>
/// A grab bag as the grab bag screen shows it: the bag's row, how it is got (bought while in
/// stock and on sale, or opened with its token, or held unopened), and its contents grouped for
/// the tiles (GeneratePool).
/// </summary>
/// <remarks>
/// Each pool of the bag (its row's pool weights) is the gacha pool of the same ID; its weight
/// entries are the items the pool can give.
/// </remarks>
public class GrabBagInfo
{
	/// <summary>
	/// What a pool gives, as its tile shows it: wrestler posters (of one class, or of any),
	/// training-point posters, tokens, skins or a currency.
	/// </summary>
	public enum PoolItemType
	{
		PosterWrestler,
		PosterWrestlerAcrobat,
		PosterWrestlerPowerhouse,
		PosterWrestlerShowboat,
		PosterWrestlerStriker,
		PosterWrestlerTechnician,
		PosterWrestlerTrickster,
		PosterTP,
		Token,
		Skin,
		Currency,
	}

	/// <summary>
	/// One item a pool can give. val is the amount, or for a wrestler poster the stars.
	/// </summary>
	public class PoolItemData
	{
		public InventoryItem inventory;

		public int val;

		public WrestlerTier tier;

		public string tierString
		{
			get { return tier.ToLocalizedString(); }
		}
	}

	/// <summary>
	/// What a pool that does not show its items shows instead: its own art, title and text.
	/// </summary>
	public class MysteryInfo
	{
		public string TextureName;

		public string Title;

		public string Description;
	}

	/// <summary>
	/// The items of one pool (or of one colour or token group of it), shown as one tile.
	/// </summary>
	public class PoolGroup
	{
		public PoolItemType type;

		public List<PoolItemData> items = new List<PoolItemData>();

		/// <summary>
		/// Set for a pool shown as a mystery; null otherwise.
		/// </summary>
		public MysteryInfo MysteryData;

		/// <summary>
		/// Whether the tile opens a detail popup: it has items to tell about or a mystery text.
		/// </summary>
		public bool IsItemClickable()
		{
			return items.Count > 0 || MysteryData != null;
		}
	}

	/// <summary>
	/// The bag's row.
	/// </summary>
	public GrabBagData data;

	/// <summary>
	/// Whether the bag is opened with a token (a token bag, or one held unopened) rather than
	/// bought.
	/// </summary>
	public bool useToken;

	/// <summary>
	/// Bags left to buy.
	/// </summary>
	public int availableCount;

	/// <summary>
	/// Bags the player holds unopened.
	/// </summary>
	public int unclaimedCount;

	private GrabBag mBag;
	private bool mUnclaimed;

	/// <summary>
	/// Seconds until the bag leaves the store, 0 once it has; int.MaxValue for a bag with no end.
	/// </summary>
	public int timeLeft
	{
		get
		{
			if (mBag == null || mBag.EndTime <= 0)
			{
				return int.MaxValue;
			}
			long left = mBag.EndTime - TFUtils.ServerTimeUtc.UnixTimestamp();
			return left <= 0 ? 0 : (int)System.Math.Min(left, int.MaxValue);
		}
	}

	/// <summary>
	/// A bag from the store (or a reward bag): bought while in stock, or opened with its token.
	/// </summary>
	public void SetAvailableGrabBag(GrabBag bag)
	{
		mBag = bag;
		mUnclaimed = false;
		data = bag != null ? bag.Data : null;
		useToken = bag != null && bag.UseToken;
		Refresh();
	}

	/// <summary>
	/// Bags the player holds unopened; opening one spends its token.
	/// </summary>
	public void SetUnclaimedGrabBag(GrabBag bag)
	{
		mBag = bag;
		mUnclaimed = true;
		data = bag != null ? bag.Data : null;
		useToken = true;
		Refresh();
	}

	/// <summary>
	/// Reads the counts again (after a bag was bought or opened).
	/// </summary>
	public void Refresh()
	{
		int count = mBag != null ? mBag.Count : 0;
		availableCount = mUnclaimed ? 0 : count;
		unclaimedCount = mUnclaimed ? count : 0;
	}

	/// <summary>
	/// The bag's contents, one group per pool (poolIndex -1), or only the pool at poolIndex. A
	/// pool's items are grouped by what they are; a pool named in its row shows as a mystery.
	/// </summary>
	public List<PoolGroup> GeneratePool(int poolIndex = -1)
	{
		List<PoolGroup> groups = new List<PoolGroup>();
		if (data == null || data.grabBagpoolWeights == null)
		{
			return groups;
		}
		for (int i = 0; i < data.grabBagpoolWeights.Count; i++)
		{
			if (poolIndex >= 0 && i != poolIndex)
			{
				continue;
			}
			GrabBagPoolData pool = data.grabBagpoolWeights[i].data;
			if (pool == null)
			{
				continue;
			}
			PoolGroup group = new PoolGroup();
			var gachaPool = GachaPoolDataManager.Instance.GetData(pool.uniqueKey);
			if (gachaPool != null && gachaPool.WeightEntries != null)
			{
				foreach (RewardEntry entry in gachaPool.WeightEntries)
				{
					PoolItemData item = ToPoolItem(entry);
					if (item != null)
					{
						group.items.Add(item);
					}
				}
			}
			group.type = GetPoolItemType(group.items);
			if (!string.IsNullOrEmpty(pool.Name))
			{
				group.MysteryData = new MysteryInfo { TextureName = pool.AssetName, Title = pool.Name, Description = pool.description };
			}
			groups.Add(group);
		}
		return groups;
	}

	private static PoolItemData ToPoolItem(RewardEntry entry)
	{
		if (entry == null || entry.ItemRewarded == null)
		{
			return null;
		}
		PoolItemData item = new PoolItemData();
		item.inventory = entry.ItemRewarded;
		item.val = entry.Amount;
		item.tier = WrestlerTier.Bronze;
		PosterData poster = entry.ItemRewarded.Poster;
		if (poster != null)
		{
			WrestlerData wrestler = poster.WrestlerToRecruit;
			if (wrestler != null)
			{
				item.val = poster.GetPosterRarity();
				item.tier = wrestler.Tier;
			}
			else
			{
				item.val = poster.TrainingPoint * System.Math.Max(1, entry.Amount);
			}
		}
		return item;
	}

	/// <summary>
	/// The kind of the items (the first item's kind decides); wrestler posters that all share
	/// one superstar style get that style's kind.
	/// </summary>
	private static PoolItemType GetPoolItemType(List<PoolItemData> items)
	{
		if (items.Count == 0)
		{
			return PoolItemType.Currency;
		}
		InventoryItem first = items[0].inventory;
		if (first.Poster != null)
		{
			if (first.Poster.WrestlerToRecruit == null)
			{
				return PoolItemType.PosterTP;
			}
			string style = null;
			foreach (PoolItemData item in items)
			{
				WrestlerData wrestler = item.inventory.Poster != null ? item.inventory.Poster.WrestlerToRecruit : null;
				string itemStyle = wrestler != null && wrestler.SSGroup != null ? wrestler.SSGroup.SuperstarStyle : null;
				if (style == null)
				{
					style = itemStyle ?? string.Empty;
				}
				else if (style != (itemStyle ?? string.Empty))
				{
					return PoolItemType.PosterWrestler;
				}
			}
			switch (style)
			{
				case "Acrobat": return PoolItemType.PosterWrestlerAcrobat;
				case "Powerhouse": return PoolItemType.PosterWrestlerPowerhouse;
				case "Showboat": return PoolItemType.PosterWrestlerShowboat;
				case "Striker": return PoolItemType.PosterWrestlerStriker;
				case "Technician": return PoolItemType.PosterWrestlerTechnician;
				case "Trickster": return PoolItemType.PosterWrestlerTrickster;
				default: return PoolItemType.PosterWrestler;
			}
		}
		if (first.Token != null)
		{
			return PoolItemType.Token;
		}
		if (first.Skin != null)
		{
			return PoolItemType.Skin;
		}
		return PoolItemType.Currency;
	}
}
