using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Portrait tile of one wrestler: portrait, tier frame, rarity stars and level, or an empty slot,
/// the roster's "add slots" button or a mystery portrait. Set TileMode before Populate; the mode
/// decides what a click on the tile does (see OnClick).
/// </summary>
public class WrestlerTileScript : MonoBehaviour
{
	public WrestlerTileMode TileMode = WrestlerTileMode.Default;

	public Image WrestlerPortrait;
	public Image FrameImage;
	public Image BladeImage;
	public GameObject RarityGroup;
	public GameObject[] RarityStars;
	public GameObject LevelGroup;
	public Text LevelText;
	public Text TalentText;
	public GameObject EmptyGroup;
	public GameObject AddInventoryGroup;
	public GameObject HiddenGroup;
	public GameObject LockedGroup;
	public GameObject SelectedOverlay;

	/// <summary>
	/// What the tile shows; Populate sets it.
	/// </summary>
	public WrestlerDisplayStatus mWrestlerStatus = WrestlerDisplayStatus.Empty;

	private WrestlerSelectBanner mBanner;
	private bool mLocked;

	/// <summary>
	/// The wrestler shown; null for an empty slot and for the "add slots" tile.
	/// </summary>
	public WrestlerItem Wrestler { get; private set; }

	void Awake()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(OnClick);
		}
	}

	/// <summary>
	/// Shows the wrestler (null for an empty slot; in AddInventory mode the tile shows the "add
	/// slots" button whatever is passed). The banner is the wrestler picker holding the tile, if
	/// any. The lock state is kept: SetLockStatus sets it.
	/// </summary>
	public void Populate(WrestlerItem wrestler, WrestlerSelectBanner banner = null)
	{
		mBanner = banner;
		if (TileMode == WrestlerTileMode.AddInventory)
		{
			Wrestler = null;
			mWrestlerStatus = WrestlerDisplayStatus.AddInventory;
		}
		else if (wrestler == null || wrestler.Form == null)
		{
			Wrestler = null;
			mWrestlerStatus = TileMode == WrestlerTileMode.RosterInventorySecret ? WrestlerDisplayStatus.Hidden : WrestlerDisplayStatus.Empty;
		}
		else
		{
			Wrestler = wrestler;
			mWrestlerStatus = WrestlerDisplayStatus.Wrestler;
		}

		bool showWrestler = mWrestlerStatus == WrestlerDisplayStatus.Wrestler;
		UnityUtils.SetActive(EmptyGroup, mWrestlerStatus == WrestlerDisplayStatus.Empty);
		UnityUtils.SetActive(AddInventoryGroup, mWrestlerStatus == WrestlerDisplayStatus.AddInventory);
		UnityUtils.SetActive(HiddenGroup, mWrestlerStatus == WrestlerDisplayStatus.Hidden);
		UnityUtils.SetActive(RarityGroup, showWrestler);
		UnityUtils.SetActive(LevelGroup, showWrestler);
		if (WrestlerPortrait != null)
		{
			WrestlerPortrait.gameObject.SetActive(showWrestler);
		}

		if (showWrestler)
		{
			WrestlerTier tier = Wrestler.Form.Tier;
			if (WrestlerPortrait != null)
			{
				WrestlerPortrait.color = Color.white;
				Sprite portrait = Singleton<SharedSpritesHolder>.Instance.GetWrestlerPortrait(Wrestler);
				if (portrait != null)
				{
					WrestlerPortrait.sprite = portrait;
				}
				else
				{
					LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(Wrestler.PortraitTexture, WrestlerPortrait, null, null, false, true);
				}
			}
			if (FrameImage != null)
			{
				FrameImage.sprite = Singleton<SharedSpritesHolder>.Instance.GetWrestlerTileFrameSprite(tier);
			}
			if (BladeImage != null)
			{
				BladeImage.sprite = Singleton<SharedSpritesHolder>.Instance.GetWrestlerTileBradeSprite(tier);
			}
			SetRarityStars(Wrestler, RarityStars);
			if (LevelText != null)
			{
				LevelText.text = LORNETIALocalization.Get("!!LV") + Wrestler.Level.ToString();
			}
			if (TalentText != null)
			{
				TalentText.text = Wrestler.Talent.ToString();
			}
		}
		RefreshOverlay();
	}

	/// <summary>
	/// Shows one star per rarity of the wrestler, in its tier's star sprite, and hides the rest;
	/// all hidden for no wrestler.
	/// </summary>
	public static void SetRarityStars(WrestlerItem wrestler, GameObject[] stars)
	{
		if (stars == null)
		{
			return;
		}
		int rarity = (wrestler != null && wrestler.Form != null) ? wrestler.Form.Rarity : 0;
		for (int i = 0; i < stars.Length; i++)
		{
			if (stars[i] == null)
			{
				continue;
			}
			stars[i].SetActive(i < rarity);
			if (i < rarity)
			{
				Image star = stars[i].GetComponent<Image>();
				if (star != null)
				{
					star.sprite = Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(wrestler.Form.Tier);
				}
			}
		}
	}

	/// <summary>
	/// A locked tile shows its lock and ignores clicks.
	/// </summary>
	public void SetLockStatus(bool locked)
	{
		mLocked = locked;
		UnityUtils.SetActive(LockedGroup, locked);
	}

	/// <summary>
	/// Shows or hides the level; it stays hidden on a tile with no wrestler.
	/// </summary>
	public void SetLevelGroup(bool show)
	{
		UnityUtils.SetActive(LevelGroup, show && mWrestlerStatus == WrestlerDisplayStatus.Wrestler);
	}

	/// <summary>
	/// Marks the tile when its wrestler is the player's current wrestler, in the roster modes.
	/// </summary>
	public void RefreshOverlay()
	{
		bool selected = false;
		if (Wrestler != null && (TileMode == WrestlerTileMode.RosterMain || TileMode == WrestlerTileMode.RosterFullView) && Singleton<PlayerInfoScript>.HasInstance)
		{
			WrestlerItem current = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
			selected = current != null && current.Form != null && current.Form.ID == Wrestler.Form.ID;
		}
		UnityUtils.SetActive(SelectedOverlay, selected);
	}

	/// <summary>
	/// By mode: RosterMain makes the wrestler the current one; RosterFullView opens its details
	/// (frontEnd_roster_ss); AddInventory offers more roster slots; the battle preparation picker
	/// makes it the current wrestler and closes the picker; the PVP pickers put it in the line-up's
	/// selected slot and close the picker. Other modes, locked tiles and tiles with no wrestler do
	/// nothing.
	/// </summary>
	public void OnClick()
	{
		if (mLocked)
		{
			return;
		}
		if (TileMode == WrestlerTileMode.AddInventory)
		{
			if (RosterFullViewController.FullViewController != null)
			{
				RosterFullViewController.FullViewController.OnClickAddWrestlerInventoryButton();
			}
			return;
		}
		if (Wrestler == null)
		{
			return;
		}
		switch (TileMode)
		{
			case WrestlerTileMode.RosterMain:
			{
				Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(Wrestler);
				if (Singleton<RosterMainController>.HasInstance)
				{
					Singleton<RosterMainController>.Instance.CurrentWrestlerRefresh();
				}
				if (mBanner != null)
				{
					mBanner.CurrentWrestlerRefresh();
				}
				else
				{
					RefreshOverlay();
				}
				break;
			}
			case WrestlerTileMode.RosterFullView:
			{
				if (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0)
				{
					return;
				}
				Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(Wrestler);
				UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
				screenInfo.Add("wrestler", Wrestler);
				Singleton<UIManager>.Instance.QueuePush("frontEnd_roster_ss", screenInfo);
				break;
			}
			case WrestlerTileMode.PrepScreenWrestlerSelect:
			{
				Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(Wrestler);
				CloseBanner();
				break;
			}
			case WrestlerTileMode.OffensiveSSWrestlerSelect:
			{
				PVPOffensiveSSController screen = Singleton<UIManager>.Instance.TryGetScreen<PVPOffensiveSSController>();
				if (screen != null)
				{
					screen.SetSelectedDefensiveSS(Wrestler);
				}
				CloseBanner();
				break;
			}
			case WrestlerTileMode.DefensiveSSWrestlerSelect:
			{
				PVPDefensiveSSController screen = Singleton<UIManager>.Instance.TryGetScreen<PVPDefensiveSSController>();
				if (screen != null)
				{
					screen.SetSelectedDefensiveSS(Wrestler);
				}
				CloseBanner();
				break;
			}
		}
	}

	private void CloseBanner()
	{
		if (mBanner != null)
		{
			mBanner.Close();
		}
	}
}
