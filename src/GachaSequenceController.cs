using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs one gacha opening from the pull to the result: shows the 3D gacha panels, hands the won
/// entries to the pack reveal (OpenMultipleGachaController, which also covers a single pack),
/// collects the reward items the reveal produced, and ends on the result screen or back on the
/// gacha list.
/// </summary>
public class GachaSequenceController : Singleton<GachaSequenceController>
{
	/// <summary>
	/// The short name of the result screen (GachaResultController).
	/// </summary>
	public const string ResultScreenName = "frontEnd_gacha_result";

	/// <summary>
	/// The 3D panels of the opening (box, packs, camera); shown while an opening runs.
	/// </summary>
	public GameObject[] GachaPanels;

	/// <summary>
	/// What the gacha scene is doing: an opening (Gacha), the post-match loot, or nothing.
	/// </summary>
	public GachaModeEnum GachaMode = GachaModeEnum.None;

	/// <summary>
	/// Set while the box's spinning animation plays (GachaBoxSmb); taps on the box are ignored
	/// meanwhile.
	/// </summary>
	public bool IsGachaSpinning;

	/// <summary>
	/// The reward items of the current opening: the revealed packs, then the saleable bonus items.
	/// </summary>
	public List<RewardItem> mRewardItems = new List<RewardItem>();

	private List<RewardEntry> mRewardEntries = new List<RewardEntry>();
	private GachaEventStatus mCurrentEvent;

	/// <summary>
	/// Starts the opening of count packs of gachaEvent that won rewards. With no rewards (the
	/// tutorial's first pull) it goes straight to the result screen.
	/// </summary>
	public void Show(List<RewardEntry> rewards, int count, GachaEventStatus gachaEvent)
	{
		mCurrentEvent = gachaEvent;
		mRewardEntries = rewards != null ? new List<RewardEntry>(rewards) : new List<RewardEntry>();
		mRewardItems.Clear();
		IsGachaSpinning = false;
		GachaMode = GachaModeEnum.Gacha;

		if (mRewardEntries.Count == 0)
		{
			ShowGachaResultScreen();
			return;
		}
		// Bonus items and currencies are not revealed as packs: with nothing else, they go
		// straight to the result screen.
		if (mRewardEntries.TrueForAll(entry => entry.isBonusItem || entry.ItemRewarded.ItemType == InventoryItemType.Currency))
		{
			ShowGachaBonusItemsScreen(mRewardEntries);
			return;
		}

		ActiveGachaPanels(true);
		OpenGachaMode mode = count <= 1 ? OpenGachaMode.X1 : (count < 10 ? OpenGachaMode.X2_TO_X9 : OpenGachaMode.X10_AND_MORE);
		Singleton<OpenMultipleGachaController>.Instance.Populate(gachaEvent, mRewardEntries, mode);
	}

	/// <summary>
	/// The gacha of the opening running or last run.
	/// </summary>
	public GachaEventStatus GetCurrentGachaEvent()
	{
		return mCurrentEvent;
	}

	/// <summary>
	/// A tap on the box: unless it is spinning, the box on screen opens.
	/// </summary>
	public void OnTapBox()
	{
		if (IsGachaSpinning)
		{
			return;
		}
		CardBoxController box = FindObjectOfType<CardBoxController>();
		if (box != null)
		{
			box.Open();
		}
	}

	/// <summary>
	/// Shows or hides the 3D panels of the opening.
	/// </summary>
	public void ActiveGachaPanels(bool active)
	{
		if (GachaPanels == null)
		{
			return;
		}
		foreach (GameObject panel in GachaPanels)
		{
			if (panel != null)
			{
				panel.SetActive(active);
			}
		}
	}

	/// <summary>
	/// Ends the opening on the result screen, listing every entry won and the reward items the
	/// reveal collected.
	/// </summary>
	public void ShowGachaResultScreen()
	{
		PushResultScreen();
	}

	/// <summary>
	/// Ends an opening whose bonus items (and currencies) the pack reveal did not show one by one:
	/// the result screen lists them with the rest, since the reveal added them to mRewardItems.
	/// </summary>
	public void ShowGachaBonusItemsScreen(List<RewardEntry> bonusItems)
	{
		PushResultScreen();
	}

	/// <summary>
	/// Leaves the opening for the gacha list, which is refreshed for the new balances.
	/// </summary>
	public void BackToLoot()
	{
		ActiveGachaPanels(false);
		GachaMode = GachaModeEnum.None;
		IsGachaSpinning = false;
		mRewardItems.Clear();
		if (Singleton<GachaMainController>.HasInstance)
		{
			Singleton<GachaMainController>.Instance.Populate();
		}
	}

	private void PushResultScreen()
	{
		ActiveGachaPanels(false);
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("rewards", new List<RewardEntry>(mRewardEntries));
		info.Add("rewardItems", new List<RewardItem>(mRewardItems));
		Singleton<UIManager>.Instance.QueuePush(ResultScreenName, info);
	}
}
