/*
 * Fills one reward tile from a RewardEntry: icon, name, amount, training-point text, rarity stars
 * and an optional XP fill bar or loot gem counter. Populate resets the tile, picks an icon source
 * by item kind and TileMode, then writes the texts and calls UpdateFillBar once.
 * StartAmountTextAnim (or Populate with _anim_amount) makes Update call UpdateFillBar every frame,
 * so outside code can change RewardAdded, CurrentRewardAmount or mLevelData and see the text
 * follow. Taps go through OnClickButton to OnTap, which Populate points at OnClickDefault when the
 * button is interactable.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardTileScript : MonoBehaviour
{
	/// <summary>
	/// Signature of OnTap; OnClickButton passes the tile's current Reward to it.
	/// </summary>
	public delegate void OnTapDelegate(RewardEntry entry);
	public UITweenController ShowCurrencyTween;
	public UITweenController ShowRankTween;
	public UITweenController ShowFameTween;
	
	public RewardEntry Reward;
	public RewardTileMode TileMode;
	
	public UnityEngine.UI.Image Icon;
	public UnityEngine.UI.Text Amount;
	public UnityEngine.UI.Text TPAmount;
	public LORNETIAText Name;
	public UnityEngine.UI.Text Rank;
	public UnityEngine.UI.Text AmountDelta;
	public GameObject RankObject;
	public GameObject RewardTileForPVPTile;
	public UnityEngine.UI.Image CurrencyFillBar;
	public UnityEngine.UI.Text[] MilestoneTexts;
	public Transform[] MilestoneTicks;
	public Transform[] MilestoneAnchors;
	public GameObject[] MilestoneLootBoxIcons;
	public GameObject[] RarityStars;
	public GameObject RarityParent;
	public Sprite LootGemSprite;
	
	[SerializeField] private Button SelectButton;
	[SerializeField] private UIButtonScale ButtonScale;
	/// <summary>
	/// While true, Update calls UpdateFillBar every frame instead of only once from Populate.
	/// </summary>
	private bool mAnimAmount = false;
	
	public OnTapDelegate OnTap;

	/// <summary>
	/// When set, UpdateFillBar reads rank XP from this object instead of the player's saved
	/// RankXpLevelData.
	/// </summary>
	public XPLevelData mLevelData = null;
	
	/// <summary>
	/// Shown as the "+N" delta in BattleComplete XP mode and as the count in LootGemCounter mode;
	/// Populate resets it to 0.
	/// </summary>
	public int RewardAdded = 0;
	public int CurrentRewardAmountStartVal = 0;
	public int CurrentRewardAmount = 0;
	/// <summary>
	/// Denominator for milestone tick placement and the counter text; at 0 SetMilestoneTicks does
	/// nothing, which also avoids dividing by zero.
	/// </summary>
	public int MaxLootGemCount = 0;
	
	public void StartAmountTextAnim(){
		mAnimAmount = true;
	}

	void Start()
	{
	}

	public void SetAmountText(string _text)
	{
		if (Amount != null)
		{
			Amount.text = _text;
		}
	}

	public void SetRewardNameText(string _text)
	{
		if (Name != null)
		{
			Name.text = _text;
		}
	}

	/// <summary>
	/// Unlike Populate, this does not null-check, so both serialized references must be assigned.
	/// </summary>
	public void SetButtonInteractive(bool _tf)
	{
		SelectButton.interactable = _tf;
		ButtonScale.enabled = _tf;
	}

	public void SetMilestoneTicks(int req1, int req2, int req3)
	{
		// Only MilestoneTexts is length-checked; MilestoneAnchors needs at least 2 entries and
		// MilestoneTicks at least 3.
		if (MaxLootGemCount > 0 && MilestoneTexts.Length >= 3) {
			// set milestone texts
			if (MilestoneTexts[0] != null) MilestoneTexts[0].text = req1.ToString();
			if (MilestoneTexts[1] != null) MilestoneTexts[1].text = req2.ToString();
			if (MilestoneTexts[2] != null) MilestoneTexts[2].text = req3.ToString();
			
			// Set positions
			float xPos0 = MilestoneAnchors[0].localPosition.x;		// left most marker, 0 position
			float xPos1 = MilestoneAnchors[1].localPosition.x;		// right most marker
			// t = 0 puts the tick at the left anchor and t = 1 at the right, linearly.
			// With MaxLootGemCount 10: req 5 gives the midpoint, req 2 gives 20% of
			// the way from left to right. Ratios above 1 clamp to the right anchor.
			float ticksXPos1 = Mathf.Lerp(xPos0, xPos1, (float)req1/(float)MaxLootGemCount);
			float ticksXPos2 = Mathf.Lerp(xPos0, xPos1, (float)req2/(float)MaxLootGemCount);
			float ticksXPos3 = Mathf.Lerp(xPos0, xPos1, (float)req3/(float)MaxLootGemCount);
			MilestoneTicks[0].localPosition = new Vector3(ticksXPos1, MilestoneTicks[0].localPosition.y, MilestoneTicks[0].localPosition.z);
			MilestoneTicks[1].localPosition = new Vector3(ticksXPos2, MilestoneTicks[1].localPosition.y, MilestoneTicks[1].localPosition.z);
			MilestoneTicks[2].localPosition = new Vector3(ticksXPos3, MilestoneTicks[2].localPosition.y, MilestoneTicks[2].localPosition.z);
		}
	}
	
	/// <summary>
	/// Resets interactivity and amount state first, so a tile reused for a new entry never keeps
	/// the previous entry's button state or counts.
	/// </summary>
	public void Populate(RewardEntry entry, bool _anim_amount = false, bool showWrestlerTPConversion = false)
	{
		RewardAdded = 0;
		if (SelectButton != null) SelectButton.interactable = false;
		if (ButtonScale != null) ButtonScale.enabled = false;
		mAnimAmount = _anim_amount;
		
		Reward = entry;
		
		Sprite fallbackSprite = null;
		bool hasImage = false;

		if (RarityParent != null) RarityParent.SetActive(false); // By default hide rarity stars.

		// Loot Gem - Show loot gem icon
		if (entry.ItemRewarded == null)
		{
			// An empty entry hides the icon's parent container and returns before names, amounts
			// and OnTap are touched, leaving the button disabled.
			Icon.gameObject.transform.parent.gameObject.SetActive(false);
			return;
		}
		
		if(entry.ItemRewarded.ItemType == InventoryItemType.LootGem)
			fallbackSprite = LootGemSprite;
		
		// Only PrepDisplay uses the type-specific icon sources; every other mode goes straight to
		// the generic item texture load below.
		if (TileMode == RewardTileMode.PrepDisplay)
		{
			if(entry.ItemRewarded.Token != null)	// Token - Show appropriate icon
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(entry.ItemRewarded.Token.TokenTexture, Icon);
			else if(entry.ItemRewarded.Poster != null)	// Poster - Show appropriate icon
			{
				hasImage = true;
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(entry.ItemRewarded.Poster.PosterTexture, Icon);
				SetRarityStars(entry.ItemRewarded.Poster);
			} else if(entry.ItemRewarded.Badge != null) {	// Badge - Show appropriate icon
				fallbackSprite = (LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(entry.ItemRewarded.Badge.Form.BadgeTexture, typeof(Sprite)) as Sprite);
			}
			else if (entry.ItemRewarded.Currency != null)
			{
				hasImage = true;
				fallbackSprite = null;
				if(Icon)
					entry.ItemRewarded.Currency.LoadTextureToImage(Icon);
			}
		}
		
		// Any item whose branch above did not set hasImage, including tokens, badges and loot
		// gems, gets the item's generic texture load here.
		if(hasImage == false && entry.ItemRewarded != null)
		{
			hasImage = true;
			entry.ItemRewarded.LoadItemTextureToImage(Icon);
		}
		
		if(hasImage == false && Icon && fallbackSprite)
		{
			Icon.sprite = fallbackSprite;
		}
		
		if(Name != null)
		{
			Name.text = entry.ItemRewarded.GetItemName();
		}

		// The button is re-enabled only now, after the null-item early return has been passed.
		if (entry.ItemRewarded != null) {
			if (SelectButton != null) SelectButton.interactable = true;
			if (ButtonScale != null) ButtonScale.enabled = true;

			// Poster hack to make tinier.
			if (entry.ItemRewarded.Poster != null) {
				// Posters are forced to a fixed 76 by 100 icon rectangle regardless of the tile's
				// layout.
				Icon.rectTransform.SetWidth(76f);
				Icon.rectTransform.SetHeight(100f);
				SetRarityStars(entry.ItemRewarded.Poster);
			}
		}
		
		if(Amount != null)
		{
			// Amounts of 0 or less leave the count at 0; an amount of 1 shows an empty string, so
			// 1 shows "" and 5 shows "5".
			CurrentRewardAmountStartVal = CurrentRewardAmount = 0;
			if(entry.Amount > 0)
			{
				CurrentRewardAmount = entry.Amount;
				
				if (Amount != null) Amount.text = (CurrentRewardAmount != 1) ? CurrentRewardAmount.ToString() : string.Empty;
			}

			// In PrepDisplay a single or missing amount hides the whole amount object rather than
			// just blanking its text.
			if (TileMode == RewardTileMode.PrepDisplay && CurrentRewardAmount <= 1) {
				Amount.gameObject.SetActive(false);
			}
		}

		// TP text shows only for posters that are TP posters or when conversion is requested, and
		// only for a positive TrainingPoint; any other item gets an empty string.
		if (TPAmount != null) {
			// If it is a poster AND the poster has a wrestler bonus, show poster, otherwise - empty.
			if (entry.ItemRewarded.Poster != null && (entry.ItemRewarded.Poster.IsTPPoster() || showWrestlerTPConversion))
				TPAmount.text = (entry.ItemRewarded.Poster.TrainingPoint > 0) ? entry.ItemRewarded.Poster.TrainingPoint.ToString() : string.Empty;
			else
				TPAmount.text = string.Empty;
		}

		// Runs once even without animation so the amount text matches the tile mode, possibly
		// overwriting the text set above.
		UpdateFillBar();
		
		// Installs the default handler, replacing any OnTap set before Populate, but only when a
		// button exists and was enabled above.
		if(SelectButton != null && SelectButton.interactable)
		{
			OnTap = OnClickDefault;
		}
	}

	/// <summary>
	/// Only wrestler posters show stars: the first Rarity stars are turned on with the tier's
	/// sprite and the rest are hidden, so Rarity 3 with 5 stars shows 3. Other posters leave
	/// RarityParent hidden as Populate set it.
	/// </summary>
	void SetRarityStars(PosterData poster) { // Display the rarity of the poster.
		WrestlerTier tier = WrestlerTier.Gold;
		int starCount = 0;
		if(poster.WrestlerToRecruit != null) { // Wrestler?
			tier = poster.WrestlerToRecruit.Tier;
			if (RarityParent != null) RarityParent.SetActive(true);
			starCount = poster.Rarity;

			// Update stars.
			for (int i = 0; i < RarityStars.Length; ++i) {
				RarityStars[i].SetActive(starCount > i);

				if (starCount > i) {
					Image starImage = RarityStars[i].GetComponent<Image>();
					if (starImage != null) 
						starImage.sprite = SharedSpritesHolder.Instance.GetRarityStarSprite(tier);
				}
			}
		}
	}
	
	/// <summary>
	/// Chooses the amount text by TileMode; Update calls it every frame while mAnimAmount is set,
	/// so each branch must stay cheap.
	/// </summary>
	private void UpdateFillBar()
	{
		if (TileMode == RewardTileMode.BattleComplete)
		{
			if(Reward.ItemRewarded != null && Reward.ItemRewarded.Currency != null && Reward.ItemRewarded.Currency.ID == "PlayerRankXP")
			{
				// Explicit mLevelData wins; otherwise the saved player's rank XP data is used.
				XPLevelData xpLevelData = mLevelData ?? Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData;
				
				if(Rank != null)
				{
					Rank.text = xpLevelData.mCurrentLevel.ToString();
				}
				
				// The level's total XP is earned plus remaining, so 40 earned and 60 remaining
				// gives "40 / 100".
				int reqdXpAmount = (xpLevelData.mXPEarnedWithinCurrentLevel + xpLevelData.mRemainingXPToLevelUp);
				string fillAmount = string.Format("{0} / {1}", 
						xpLevelData.mXPEarnedWithinCurrentLevel.ToString(), 
						reqdXpAmount.ToString());
				
				// Without a separate delta label the delta is appended in brackets, e.g. "40 / 100
				// (+ 25)"; with one, the two texts are split.
				if (Amount != null && AmountDelta == null)
					Amount.text = fillAmount + " (+ " + RewardAdded.ToString() + ")";
				else if (Amount != null && AmountDelta != null) {
					Amount.text = fillAmount;
					AmountDelta.text = "+" + RewardAdded.ToString();
				}
				
				if(CurrencyFillBar != null)
				{
					CurrencyFillBar.fillAmount = xpLevelData.mPercentThroughCurrentLevel;
				}
			} else {
				// Non-XP rewards use the same rule as Populate: blank for exactly 1, otherwise the
				// number.
				if (Amount != null) Amount.text = (CurrentRewardAmount != 1) ? CurrentRewardAmount.ToString() : string.Empty;
			}
		} else if (TileMode == RewardTileMode.LootGemCounter) {
			// Counter form, e.g. 3 gems out of a maximum of 10 gives "3 / 10".
			if (Amount != null) Amount.text = RewardAdded.ToString() + " / " + MaxLootGemCount.ToString();
		} else {
			// Other modes show the raw entry amount, including 1.
			if (Amount != null) Amount.text = Reward.Amount.ToString();
		}
	}
	
	public void OnClickButton()
	{
		if (OnTap != null)
			OnTap(Reward);
	}
	
	/// <summary>
	/// Routes by item kind: currencies and tokens open their loot modals with the amount, wrestler
	/// posters queue the detail screen with "showCurrent" set, and other posters open the poster
	/// modal with their training points. Items of any other kind do nothing.
	/// </summary>
	public void OnClickDefault(RewardEntry _entry)
	{
		if(_entry != null && _entry.ItemRewarded != null)
		{
			if(_entry.ItemRewarded.Currency != null)
			{
				InventoryModalsScript.ShowLoot(_entry.ItemRewarded.Currency, _entry.Amount);
			} else if(_entry.ItemRewarded.Poster != null) {
				if (_entry.ItemRewarded.Poster.WrestlerToRecruit != null) {	// If wrestler poster, show high-res poster + current info.
					UIScreen.ScreenInfo pushInfo = new UIScreen.ScreenInfo();
					pushInfo.Add("poster", _entry.ItemRewarded.Poster);
					pushInfo.Add("showCurrent", true);
					Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_poster_detail"), pushInfo);
				} else {	// All other posters - regular way.
					InventoryPosterData posterInfo = new InventoryPosterData();
					posterInfo.poster = _entry.ItemRewarded.Poster;
					posterInfo.tp = _entry.ItemRewarded.Poster.TrainingPoint;
					InventoryModalsScript.ShowPoster(posterInfo);
				}
			} else if(_entry.ItemRewarded.Token != null)
			{
				InventoryModalsScript.ShowToken(_entry.ItemRewarded.Token, _entry.Amount);
			}
		}
	}
	
	private void Update()
	{
		if(mAnimAmount)
			UpdateFillBar();
	}
}
