using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The list of places that can give an item, each a button that leads there: the gachas running
/// now whose loot can hold it. Used by upsell popups ("ways to earn more").
/// </summary>
public class RewardRedirectList : MonoBehaviour
{
	/// <summary>
	/// The list's root; its width is set by Populate.
	/// </summary>
	public RectTransform Content;

	/// <summary>
	/// One entry: a Button with a Text in it.
	/// </summary>
	public GameObject EntryPrefab;

	/// <summary>
	/// Rebuilds the list for the item with this ID, width wide, and returns how many entries it
	/// has (0 when nothing running gives the item).
	/// </summary>
	public int Populate(string itemID, float width)
	{
		if (Content == null || EntryPrefab == null)
		{
			return 0;
		}
		Content.DestroyAllChildren();
		Content.sizeDelta = new Vector2(width, Content.sizeDelta.y);

		int count = 0;
		foreach (GachaEventStatus status in GachaEventDataManager.Instance.GetCurrentEvents())
		{
			if (status == null || status.Event == null || !status.Active || !CanGive(status.Event, itemID))
			{
				continue;
			}
			GameObject entry = Content.InstantiateAsChild(EntryPrefab);
			Text label = entry.GetComponentInChildren<Text>(true);
			if (label != null)
			{
				label.text = LORNETIALocalization.Get(status.Event.Name);
			}
			Button button = entry.GetComponent<Button>();
			if (button != null)
			{
				GachaEventStatus target = status;
				button.onClick.AddListener(delegate { OpenGacha(target); });
			}
			count++;
		}
		return count;
	}

	/// <summary>
	/// Whether the gacha's loot holds the item.
	/// </summary>
	private static bool CanGive(GachaEventData gacha, string itemID)
	{
		if (gacha.WeightTable == null)
		{
			return false;
		}
		foreach (RewardEntry reward in gacha.WeightTable.AllPossibleRewards)
		{
			if (reward != null && reward.ItemRewarded != null && reward.ItemRewarded.GetItemID() == itemID)
			{
				return true;
			}
		}
		return false;
	}

	private static void OpenGacha(GachaEventStatus status)
	{
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("eventStatus", status);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_gacha_details", info);
	}
}
