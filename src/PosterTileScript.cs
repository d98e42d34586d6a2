using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A poster card tile: the poster's art, name, stars and training points, with a selection frame
/// and overlays that depend on the screen it is on (TileMode). It also shows a wrestler or a
/// badge on its own (the gacha prize preview) and the poster of a reward. A click goes to
/// OnClickCallback.
/// </summary>
public class PosterTileScript : MonoBehaviour
{
	public delegate void CallbackDelegate(PosterTileScript tile);

	public Image PosterImage;
	public Text NameLabel;
	public Text LevelLabel;
	public GameObject[] RarityStars;

	[Header("Training points")]
	public GameObject TechPointRoot;
	public Text TechPointLabel;
	public GameObject TechPointBonusMarker;

	[Header("Frames and overlays")]
	public GameObject SelectedFrame;
	public GameObject BackgroundFrame;

	/// <summary>
	/// Shown on recruit screens when the player already has the poster's wrestler.
	/// </summary>
	public GameObject OwnedOverlay;

	[Header("Reveal")]
	public UITweenController SashRevealTween;
	public UITweenController GlintFXTween;

	public PosterTileMode TileMode = PosterTileMode.DisplayOnly;

	public CallbackDelegate OnClickCallback;

	/// <summary>
	/// The reward the tile shows, when it was filled from one; else null.
	/// </summary>
	public RewardEntry mReward;

	/// <summary>
	/// The scroller cell the tile currently shows, for screens that keep the selection there.
	/// </summary>
	public PosterTileCell PosterTileCellData;

	private bool mSelected;

	/// <summary>
	/// The poster shown; null when the tile shows a wrestler or a badge on its own.
	/// </summary>
	public PosterData Poster { get; private set; }

	/// <summary>
	/// Shows a poster; level is the level the recruited wrestler starts at.
	/// </summary>
	public void Populate(PosterData poster, int level = 1)
	{
		mReward = null;
		ShowPoster(poster, level);
	}

	/// <summary>
	/// Shows a wrestler's portrait, name and stars (no poster behind it).
	/// </summary>
	public void Populate(WrestlerData wrestler, int level)
	{
		mReward = null;
		Poster = null;
		if (wrestler == null)
		{
			return;
		}
		ShowCard(wrestler.PortraitTexture, wrestler.Name, level, wrestler.Rarity);
		SetTechPoint(0);
		RefreshOverlay();
	}

	/// <summary>
	/// Shows a badge's art, name, level and stars.
	/// </summary>
	public void Populate(BadgeData badge, int level)
	{
		mReward = null;
		Poster = null;
		if (badge == null)
		{
			return;
		}
		ShowCard(badge.BadgeTexture, LORNETIALocalization.Get(badge.Name), level, badge.Rarity);
		SetTechPoint(0);
		RefreshOverlay();
	}

	/// <summary>
	/// Shows the poster (or badge) a reward gives and keeps the reward in mReward.
	/// </summary>
	public void Populate(RewardEntry reward)
	{
		if (reward != null && reward.ItemRewarded != null)
		{
			if (reward.ItemRewarded.Poster != null)
			{
				ShowPoster(reward.ItemRewarded.Poster, reward.ItemRewarded.Poster.Level);
			}
			else if (reward.ItemRewarded.Badge != null && reward.ItemRewarded.Badge.Form != null)
			{
				Populate(reward.ItemRewarded.Badge.Form, reward.ItemRewarded.Badge.BadgeLevel);
			}
		}
		mReward = reward;
	}

	/// <summary>
	/// Shows the training points the poster is worth (hidden at 0); isBonus marks points raised
	/// by a bonus.
	/// </summary>
	public void SetTechPoint(int techPoint, bool isBonus = false)
	{
		if (TechPointRoot != null)
		{
			TechPointRoot.SetActive(techPoint > 0);
		}
		if (TechPointLabel != null)
		{
			TechPointLabel.text = techPoint.ToString();
		}
		if (TechPointBonusMarker != null)
		{
			TechPointBonusMarker.SetActive(isBonus && techPoint > 0);
		}
	}

	public bool IsSelected()
	{
		return mSelected;
	}

	public void Select()
	{
		SetSelectStatus(true);
	}

	public void Unselect()
	{
		SetSelectStatus(false);
	}

	public void SetSelectStatus(bool selected)
	{
		mSelected = selected;
		if (SelectedFrame != null)
		{
			SelectedFrame.SetActive(selected);
		}
	}

	/// <summary>
	/// Shows the frame behind the card (when a skin tile is grouped with it).
	/// </summary>
	public void ShowBackgroundFrame()
	{
		if (BackgroundFrame != null)
		{
			BackgroundFrame.SetActive(true);
		}
	}

	/// <summary>
	/// Redraws the overlays: on recruit screens whether the wrestler is already on the roster, on
	/// the swap panel whether this is the poster picked to trade.
	/// </summary>
	public void RefreshOverlay()
	{
		bool owned = false;
		switch (TileMode)
		{
			case PosterTileMode.Recruit:
			case PosterTileMode.RecruitFromGachaList:
			case PosterTileMode.PosterReveal:
				owned = IsWrestlerOwned();
				break;
			case PosterTileMode.Swap:
				SetSelectStatus(Singleton<MoveSwapController>.HasInstance && Singleton<MoveSwapController>.Instance.SelectedFusePoster == this);
				break;
		}
		if (OwnedOverlay != null)
		{
			OwnedOverlay.SetActive(owned);
		}
	}

	/// <summary>
	/// The tile's button. On the move upgrade screen a click toggles the selection; on the swap
	/// panel it picks this poster to trade. The callback runs after.
	/// </summary>
	public void OnClick()
	{
		if (TileMode == PosterTileMode.MoveUpgrade)
		{
			SetSelectStatus(!mSelected);
		}
		else if (TileMode == PosterTileMode.Swap && Singleton<MoveSwapController>.HasInstance)
		{
			MoveSwapController swap = Singleton<MoveSwapController>.Instance;
			swap.SelectedFusePoster = this;
			swap.RefreshOverlayAll();
			swap.UpdateSwapButtonStatus();
		}
		if (OnClickCallback != null)
		{
			OnClickCallback(this);
		}
	}

	private void ShowPoster(PosterData poster, int level)
	{
		Poster = poster;
		if (poster == null)
		{
			return;
		}
		ShowCard(poster.PosterTexture, LORNETIALocalization.Get(poster.Name), poster.IsTPPoster() ? 0 : level, poster.GetPosterRarity());
		SetTechPoint(poster.IsTPPoster() ? poster.TrainingPoint : 0);
		RefreshOverlay();
	}

	/// <summary>
	/// Art, name, level (hidden at 0) and stars.
	/// </summary>
	private void ShowCard(string texture, string cardName, int level, int stars)
	{
		if (PosterImage != null && !string.IsNullOrEmpty(texture))
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(texture, PosterImage);
		}
		if (NameLabel != null)
		{
			NameLabel.text = cardName ?? string.Empty;
		}
		if (LevelLabel != null)
		{
			LevelLabel.gameObject.SetActive(level > 0);
			LevelLabel.text = LORNETIALocalization.Get("!!LV") + " " + level;
		}
		if (RarityStars != null)
		{
			for (int i = 0; i < RarityStars.Length; i++)
			{
				if (RarityStars[i] != null)
				{
					RarityStars[i].SetActive(i < stars);
				}
			}
		}
	}

	private bool IsWrestlerOwned()
	{
		WrestlerData wrestler = Poster != null ? Poster.WrestlerToRecruit : null;
		if (wrestler == null || wrestler.SSGroup == null || !Singleton<PlayerInfoScript>.HasInstance)
		{
			return false;
		}
		PlayerInfoScript player = Singleton<PlayerInfoScript>.Instance;
		if (player.SaveData == null || player.SaveData.ResourcesData == null)
		{
			return false;
		}
		string groupID = wrestler.SSGroup.ID;
		return player.SaveData.ResourcesData.Wrestlers.Exists(m => m != null && m.Form != null && m.Form.SSGroup != null && m.Form.SSGroup.ID == groupID);
	}
}
