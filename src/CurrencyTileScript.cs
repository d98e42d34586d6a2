using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tile of a currency or token reward: its icon and, by TileMode, its amount and name. Its button
/// is off until ButtonActive(true); a click then calls OnClickCallback.
/// </summary>
public class CurrencyTileScript : MonoBehaviour
{
	/// <summary>
	/// Normal shows the icon and the amount ("x5"), WithAmount the name too, NoAmount the icon
	/// only.
	/// </summary>
	public enum TileMode
	{
		Normal,
		WithAmount,
		NoAmount,
	}

	public delegate void OnClickDelegate(CurrencyTileScript tile);

	public Image IconImage;
	public Text AmountText;
	public Text NameText;

	/// <summary>
	/// The second amount label ("+5"), hidden by ResetAltCountTween and shown by
	/// RevealAltCountTween, for rewards revealed in steps.
	/// </summary>
	public Text AltCountText;
	public UITweenController ResetAltCountTween;
	public UITweenController RevealAltCountTween;

	public OnClickDelegate OnClickCallback;

	/// <summary>
	/// The reward shown; null when the tile shows a bare currency.
	/// </summary>
	public RewardEntry CurrencyReward { get; private set; }

	private bool mButtonActive;

	void Awake()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(OnClick);
		}
	}

	/// <summary>
	/// Shows a currency's icon and name, without an amount.
	/// </summary>
	public void Populate(CurrencyData currency)
	{
		CurrencyReward = null;
		if (currency == null)
		{
			return;
		}
		if (IconImage != null)
		{
			IconImage.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(currency.IconTexture, typeof(Sprite)) as Sprite;
		}
		SetText(NameText, currency.CurrencyName);
		SetText(AmountText, null);
		SetText(AltCountText, null);
	}

	/// <summary>
	/// Shows a reward; with altCount its amount goes to the second label ("+5") for the reveal
	/// tweens instead of the amount label.
	/// </summary>
	public void Populate(RewardEntry entry, bool altCount)
	{
		Show(entry, altCount ? TileMode.NoAmount : TileMode.Normal);
		SetText(AltCountText, (altCount && entry != null) ? "+" + entry.GetItemCount().ToString() : null);
	}

	/// <summary>
	/// Shows a reward in this mode.
	/// </summary>
	public void Populate(RewardEntry entry, TileMode mode)
	{
		Show(entry, mode);
		SetText(AltCountText, null);
	}

	private void Show(RewardEntry entry, TileMode mode)
	{
		CurrencyReward = entry;
		if (entry == null)
		{
			return;
		}
		entry.LoadItemTextureToImage(IconImage);
		SetText(AmountText, mode == TileMode.NoAmount ? null : "x" + entry.GetItemCount().ToString());
		SetText(NameText, mode == TileMode.WithAmount ? entry.GetItemName() : null);
	}

	/// <summary>
	/// Turns the tile's button on or off; clicks are ignored while it is off.
	/// </summary>
	public void ButtonActive(bool active)
	{
		mButtonActive = active;
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.interactable = active;
		}
	}

	public void OnClick()
	{
		if (mButtonActive && OnClickCallback != null)
		{
			OnClickCallback(this);
		}
	}

	/// <summary>
	/// Shows the label with this text, or hides it for null.
	/// </summary>
	private static void SetText(Text label, string text)
	{
		if (label == null)
		{
			return;
		}
		label.gameObject.SetActive(text != null);
		if (text != null)
		{
			label.text = text;
		}
	}
}
