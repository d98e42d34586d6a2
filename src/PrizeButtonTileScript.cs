using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A prize shown as a round button on the post-match screens: an icon and a text (an amount, a
/// score change), drawn highlighted or low, and a click that goes to the screen that made it.
/// </summary>
public class PrizeButtonTileScript : MonoBehaviour
{
	/// <summary>
	/// The prefab's short name (UIPrefabs).
	/// </summary>
	public const string PREFAB_NAME = "frontEnd_prize_button_tile";

	public Image Icon;
	public Text Label;
	public GameObject HighlightFrame;
	public GameObject LowShade;

	private Action<GameObject> mOnClick;

	/// <summary>
	/// The reward shown, when the tile was filled from one.
	/// </summary>
	private RewardEntry mReward;

	/// <summary>
	/// Shows a reward: its item's icon and its count ("x3"; none for a single item).
	/// </summary>
	public void Populate(RewardEntry reward, bool isHighlight = false, bool isLow = false)
	{
		mReward = reward;
		mOnClick = null;
		string text = string.Empty;
		if (reward != null)
		{
			reward.LoadItemTextureToImage(Icon);
			int count = reward.GetItemCount();
			text = count > 1 ? "x" + count : string.Empty;
		}
		Show(text, isHighlight, isLow);
	}

	/// <summary>
	/// Shows an icon with a text; onClick gets the tile's object when it is clicked.
	/// </summary>
	public void Populate(Sprite icon, string text, bool isHighlight = false, bool isLow = false, Action<GameObject> onClick = null)
	{
		mReward = null;
		mOnClick = onClick;
		if (Icon != null)
		{
			Icon.sprite = icon;
		}
		Show(text, isHighlight, isLow);
	}

	/// <summary>
	/// The tile's button: the click handler given, or for a reward tile the item's detail popup.
	/// </summary>
	public void OnClick()
	{
		if (mOnClick != null)
		{
			mOnClick(gameObject);
			return;
		}
		if (mReward == null || mReward.ItemRewarded == null)
		{
			return;
		}
		if (mReward.ItemRewarded.Token != null)
		{
			InventoryModalsScript.ShowToken(mReward.ItemRewarded.Token, mReward.Amount, true);
		}
		else if (mReward.ItemRewarded.Currency != null)
		{
			InventoryModalsScript.ShowLoot(mReward.ItemRewarded.Currency, mReward.Amount, true);
		}
	}

	private void Show(string text, bool isHighlight, bool isLow)
	{
		if (Label != null)
		{
			Label.text = text ?? string.Empty;
		}
		if (HighlightFrame != null)
		{
			HighlightFrame.SetActive(isHighlight);
		}
		if (LowShade != null)
		{
			LowShade.SetActive(isLow);
		}
	}
}
