using System.Collections.Generic;

/// <summary>
/// One reward tier of a fight card: the prizes for winning each of the card's matches, in quest
/// order. A team's talent picks the tier: the tier holds teams below its MaxTalent.
/// </summary>
public class FightCardRewardsData
{
	/// <summary>
	/// The prize for one match: its reward string ("id" or "id:amount", or "wrestlerID:skinID" for a
	/// skin) and the reward made from it.
	/// </summary>
	public class RewardItem
	{
		private RewardEntry mReward;

		public string stringID { get; private set; }

		public RewardItem(string id)
		{
			stringID = id ?? string.Empty;
		}

		/// <summary>
		/// The reward, made from stringID on first use (the item tables are loaded by then); null
		/// for an empty string.
		/// </summary>
		public RewardEntry reward
		{
			get
			{
				if (mReward == null && stringID.Length > 0)
				{
					mReward = new RewardEntry(stringID, null, null, -1, true);
				}
				return mReward;
			}
		}
	}

	/// <summary>
	/// The tier's number; tiers count up from 0 as the talent rises.
	/// </summary>
	public int Tier { get; private set; }

	/// <summary>
	/// The team talent this tier goes up to (exclusive); a team at or above it is in a higher tier
	/// when there is one.
	/// </summary>
	public int MaxTalent { get; private set; }

	/// <summary>
	/// One prize per quest of the card's league, in quest order.
	/// </summary>
	public RewardItem[] Items { get; private set; }

	/// <summary>
	/// Reads a tier object sent by the server: "tier", "max_talent" and "items" (a list of reward
	/// strings).
	/// </summary>
	public FightCardRewardsData(Dictionary<string, object> dict)
	{
		Items = new RewardItem[0];
		if (dict == null)
		{
			return;
		}

		Tier = TFUtils.LoadInt(dict, "tier", 0);
		MaxTalent = TFUtils.LoadInt(dict, "max_talent", 0);

		List<object> items = TFUtils.LoadList<object>(dict, "items");
		if (items != null)
		{
			List<RewardItem> loaded = new List<RewardItem>();
			foreach (object item in items)
			{
				loaded.Add(new RewardItem(item != null ? item.ToString() : string.Empty));
			}
			Items = loaded.ToArray();
		}
	}
}
