/*
 * Shows a modal detail screen for one inventory item: a poster, token, currency, grab bag,
 * consumable, or a generic sprite with text. Static Show methods pack the item and its flags into
 * a ScreenInfo under fixed string keys and queue the modal. PushRoutine later reads those keys,
 * picks one of three layouts through SetMode, fills images and text, and turns on the buttons that
 * fit the item. The item is kept in fields so the click handlers can act on it later. Textures
 * load asynchronously, and some currencies start a once-a-second coroutine that keeps a refill
 * timer current.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InventoryModalsScript : UIScreen
{
	/// <summary>
	/// Chooses which of the three layout groups SetMode makes visible: the tall poster group, the
	/// square image group or the consumable group.
	/// </summary>
	public enum Mode
	{
		Poster,
		Square,
		Consumable
	}

	/// <summary>
	/// Chooses which resource RegenerationTimerUpdateCoroutine reads its maximum state and refill
	/// time from.
	/// </summary>
	public enum TimerMode
	{
		HealthPack,
		FactionToken,
		FightTicket
	}

	[Header("Inventory Modals")]
	public GameObject PosterGroup;

	public GameObject SquareImageGroup;

	public GameObject ConsumableGroup;

	public GameObject ButtonGoSuperstar;

	public GameObject ButtonGoRoster;

	public GameObject ButtonGoLoot;

	public GameObject ButtonConfirm;

	public GameObject ButtonOpen;

	public GameObject ButtonGetMore;

	public GameObject UnavailableGO;

	public GameObject HealthpackTimerObject;

	public GameObject ButtonConvertHealthPack;

	public Image PosterImage;

	public Image SquareImage;

	public Image ConsumableImage;

	/// <summary>
	/// The Image that LoadTextureCallback and FitImageSize resize. It must be set before a load is
	/// started or a sprite is fitted, because the callback has no other way to know which Image it
	/// belongs to.
	/// </summary>
	private Image RenderImage;

	public GameObject PosterFuseGO;

	public Text PosterTPAmount;

	public Text SquareItemAmount;

	public Text ConsumableAmount;

	public GameObject SquareItemAmountRoot;

	public Text ItemDescription;

	public Text ItemTitle;

	public Text HealthpackTimerText;

	public GameObject tpRoot;

	public GameObject[] rarityStars;

	/// <summary>
	/// Set only when the ScreenInfo carries an inventoryType key. A generic push leaves the value
	/// from the previous push in place, but the generic path never reads it.
	/// </summary>
	private InventoryType mInventoryType;

	/// <summary>
	/// The item passed under the inventoryData key. PushRoutine casts it to the type that matches
	/// mInventoryType, and OnClickLoot reads it again as CurrencyData.
	/// </summary>
	private object mData;

	/// <summary>
	/// Set only for posters that carry a wrestler. OnClickSuperstar uses it, and falls back to the
	/// roster when it is null.
	/// </summary>
	private WrestlerItem mWrestler;

	/// <summary>
	/// Cleared at the start of every push and set only for grab bags. OnClickLoot uses it to decide
	/// between opening the bag and going to the gacha screen.
	/// </summary>
	private GrabBag mGrabBag;

	[Header("Faction Bonus")]
	[SerializeField]
	private GameObject goLabelFactionBonus;

	[SerializeField]
	private LORNETIAText lblFactionBonusDesc;

	/// <summary>
	/// Key names shared by the Show methods and PushRoutine. The Show methods write the same
	/// strings as literals, so a key renamed here must also be renamed there.
	/// </summary>
	public const string keyType = "inventoryType";

	public const string keyAmount = "amount";

	public const string keyButton = "no_buttons";

	public const string keyData = "inventoryData";

	public const string keyBonus = "faction_bonus";

	public const string keyBonusDescription = "faction_bonus_desc";

	/// <summary>
	/// Queues the modal for a poster. The poster's tp value is used as the amount, so PushRoutine
	/// shows the TP count only when tp is above zero.
	/// </summary>
	public static void ShowPoster(InventoryPosterData poster, bool no_buttons = false, bool bonus = false, string bonus_desc = null)
	{
		UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
		screenInfo.Add("inventoryType", InventoryType.Posters);
		screenInfo.Add("inventoryData", poster);
		screenInfo.Add("amount", poster.tp);
		screenInfo.Add("faction_bonus", bonus);
		screenInfo.Add("faction_bonus_desc", bonus_desc);
		if (no_buttons)
		{
			screenInfo.Add("no_buttons", true);
		}
		Singleton<UIManager>.Instance.QueuePush("frontEnd_inventory_modal", screenInfo);
	}

	/// <summary>
	/// Same as ShowPoster, but also passes an inventoryDesc text. The poster branch of PushRoutine
	/// localizes that text and shows it; without it the description object is hidden.
	/// </summary>
	public static void ShowPosterOverrideDescription(InventoryPosterData poster, string desc, bool no_buttons = false, bool bonus = false, string bonus_desc = null)
	{
		UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
		screenInfo.Add("inventoryType", InventoryType.Posters);
		screenInfo.Add("inventoryData", poster);
		screenInfo.Add("amount", poster.tp);
		if (no_buttons)
		{
			screenInfo.Add("no_buttons", true);
		}
		screenInfo.Add("faction_bonus", bonus);
		screenInfo.Add("faction_bonus_desc", bonus_desc);
		screenInfo.Add("inventoryDesc", desc);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_inventory_modal", screenInfo);
	}

	/// <summary>
	/// Queues a token with an amount supplied by the caller. The amount badge appears only when the
	/// amount is above zero.
	/// </summary>
	public static void ShowToken(TokenData token, int amount, bool no_buttons = false, bool bonus = false, string bonus_desc = null)
	{
		UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
		screenInfo.Add("inventoryType", InventoryType.Tokens);
		screenInfo.Add("inventoryData", token);
		screenInfo.Add("amount", amount);
		if (no_buttons)
		{
			screenInfo.Add("no_buttons", true);
		}
		screenInfo.Add("faction_bonus", bonus);
		screenInfo.Add("faction_bonus_desc", bonus_desc);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_inventory_modal", screenInfo);
	}

	/// <summary>
	/// Queues a currency under the Loot type, but the flags can change before the push. Health
	/// packs and the currency with ID FactionToken always get no buttons, whatever the caller
	/// passed. Consumables are switched to the Consumables type, so PushRoutine uses the consumable
	/// layout for them.
	/// </summary>
	public static void ShowLoot(CurrencyData loot, int amount, bool no_buttons = false, bool bonus = false, string bonus_desc = null)
	{
		UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
		screenInfo.Add("inventoryType", InventoryType.Loot);
		screenInfo.Add("inventoryData", loot);
		screenInfo.Add("amount", amount);
		screenInfo.Add("faction_bonus", bonus);
		screenInfo.Add("faction_bonus_desc", bonus_desc);
		switch (loot.CurrencyCategory)
		{
		case CurrencyCategoryEnum.HealthPack:
			no_buttons = true;
			break;
		case CurrencyCategoryEnum.Consumable:
			// Replace is used because the inventoryType key was already added above.
			screenInfo.Replace("inventoryType", InventoryType.Consumables);
			break;
		}
		switch (loot.ID)
		{
		case "FactionToken":
			no_buttons = true;
			break;
		}
		if (no_buttons)
		{
			screenInfo.Add("no_buttons", true);
		}
		Singleton<UIManager>.Instance.QueuePush("frontEnd_inventory_modal", screenInfo);
	}

	/// <summary>
	/// Grab bags share the Loot type with currencies. The extra inventoryIsGrabBag flag is what
	/// makes PushRoutine read the data as a GrabBag and not as CurrencyData.
	/// </summary>
	public static void ShowGrabBag(GrabBag bag, int amount, bool no_buttons = false, bool bonus = false, string bonus_desc = null)
	{
		UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
		screenInfo.Add("inventoryType", InventoryType.Loot);
		screenInfo.Add("inventoryData", bag);
		screenInfo.Add("inventoryIsGrabBag", true);
		screenInfo.Add("amount", amount);
		if (no_buttons)
		{
			screenInfo.Add("no_buttons", true);
		}
		screenInfo.Add("faction_bonus", bonus);
		screenInfo.Add("faction_bonus_desc", bonus_desc);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_inventory_modal", screenInfo);
	}

	/// <summary>
	/// Leaves out the inventoryType key on purpose, because that is what makes PushRoutine take the
	/// generic path. Generic modals always have no buttons. The ODL path, when it is given, wins
	/// over the sprite.
	/// </summary>
	public static void ShowGeneric(Sprite spr, string title, string desc, bool bonus = false, string bonus_desc = null, string ODLpath = "", int amount = 0)
	{
		UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
		screenInfo.Add("inventorySprite", spr);
		screenInfo.Add("inventoryTitle", title);
		screenInfo.Add("inventoryDesc", desc);
		screenInfo.Add("no_buttons", true);
		screenInfo.Add("faction_bonus", bonus);
		screenInfo.Add("faction_bonus_desc", bonus_desc);
		if (!string.IsNullOrEmpty(ODLpath))
		{
			screenInfo.Add("inventorySpriteODLPath", ODLpath);
		}
		screenInfo.Add("inventoryAmount", amount);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_inventory_modal", screenInfo);
	}

	/// <summary>
	/// Shows the first non-null part of the reward, checked in this order: currency, poster, token,
	/// skin. A reward with none of these queues nothing. Unlike the other Show methods, no_buttons
	/// defaults to true here.
	/// </summary>
	public static void ShowReward(RewardEntry _entry, bool no_buttons = true)
	{
		if (_entry.ItemRewarded.Currency != null)
		{
			ShowLoot(_entry.ItemRewarded.Currency, _entry.Amount, no_buttons, false, null);
			return;
		}
		if (_entry.ItemRewarded.Poster != null)
		{
			// Builds the poster wrapper here, because rewards carry only the PosterData. A recruit
			// wrestler is attached only when the poster names one, and the poster's TrainingPoint
			// becomes the tp shown as the amount.
			InventoryPosterData inventoryPosterData = new InventoryPosterData();
			inventoryPosterData.poster = _entry.ItemRewarded.Poster;
			if (_entry.ItemRewarded.Poster.WrestlerToRecruit != null)
			{
				inventoryPosterData.wrestler = new WrestlerItem(_entry.ItemRewarded.Poster.WrestlerToRecruit, 0);
			}
			inventoryPosterData.tp = _entry.ItemRewarded.Poster.TrainingPoint;
			ShowPoster(inventoryPosterData, no_buttons, false, null);
			return;
		}
		if (_entry.ItemRewarded.Token != null)
		{
			ShowToken(_entry.ItemRewarded.Token, _entry.Amount, no_buttons, false, null);
			return;
		}
		if (_entry.ItemRewarded.Skin != null)
		{
			SkinData skin = _entry.ItemRewarded.Skin;
			SkinVisualData skinVisualData = _entry.ItemRewarded.Skin.SkinVisual;
			// Skins go through the generic modal with no sprite. The skin icon is passed as an
			// on-demand load path, so the image arrives through LoadTextureCallback.
			ShowGeneric(null, skinVisualData.SkinName, LORNETIALocalization.Get("!!SKINS_INFO"), false, null, skinVisualData.SkinIcon, 0);
		}
	}

	public override void Setup()
	{
	}

	/// <summary>
	/// Runs when the modal is pushed. It sets up the faction bonus label first, then fills either
	/// the generic layout or the layout for mInventoryType. The no-buttons flag is applied last, so
	/// it overrides any buttons a branch turned on. It does not hide ButtonConvertHealthPack,
	/// because ClearAllButtons never touches that button.
	/// </summary>
	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		// A push with no inventoryType key comes from ShowGeneric.
		bool isGeneric = !info.KeyExists("inventoryType");
		if (!isGeneric)
		{
			mInventoryType = info.TryGet<InventoryType>("inventoryType");
		}
		mData = info.TryGet<object>("inventoryData");
		mGrabBag = null;
		int amount = info.TryGet<int>("amount");
		// A typed push with no data stops here, before any layout, label or button has been
		// changed.
		if (mData == null && !isGeneric)
		{
			yield break;
		}
		bool no_button = false;
		if (info.KeyExists("no_buttons"))
		{
			no_button = info.TryGet<bool>("no_buttons");
		}
		bool faction_bonus_item_label = false;
		if (info.KeyExists("faction_bonus"))
		{
			faction_bonus_item_label = info.TryGet<bool>("faction_bonus");
		}
		if (goLabelFactionBonus != null)
		{
			goLabelFactionBonus.SetActive(faction_bonus_item_label);
		}
		if (faction_bonus_item_label)
		{
			string text = string.Empty;
			if (info.KeyExists("faction_bonus_desc"))
			{
				text = info.TryGet<string>("faction_bonus_desc");
			}
			// An empty or missing description leaves the description label as it was, even when
			// the bonus label is shown.
			if (!string.IsNullOrEmpty(text) && lblFactionBonusDesc != null)
			{
				lblFactionBonusDesc.gameObject.SetActive(true);
				lblFactionBonusDesc.text = text;
			}
		}
		if (isGeneric)
		{
			SetMode(Mode.Square);
			// An on-demand path takes priority. Its texture arrives later, so the image is resized
			// in LoadTextureCallback rather than here.
			if (SquareImage && info.KeyExists("inventorySpriteODLPath"))
			{
				string path = info.Get<string>("inventorySpriteODLPath");
				RenderImage = SquareImage;
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(path, SquareImage, null, new System.Action<string, UnityEngine.Texture, object>(LoadTextureCallback), false, true, null, false);
			}
			else if (SquareImage && info.KeyExists("inventorySprite") && info.Get<Sprite>("inventorySprite") != null)
			{
				// The rect size is read before the sprite is assigned. That size is the box
				// FitImageSize fits the sprite into.
				Vector2 iconOrigSize = new Vector2(SquareImage.rectTransform.rect.width, SquareImage.rectTransform.rect.height);
				if (info.Get<Sprite>("inventorySprite") != null)
				{
					SquareImage.sprite = info.Get<Sprite>("inventorySprite");
					RenderImage = SquareImage;
					FitImageSize(iconOrigSize);
				}
			}
			if (ItemTitle && info.KeyExists("inventoryTitle"))
			{
				ItemTitle.text = LORNETIALocalization.Get(info.Get<string>("inventoryTitle"));
			}
			if (ItemDescription && info.KeyExists("inventoryDesc"))
			{
				string text2 = info.Get<string>("inventoryDesc");
				// Only the health pack key is expanded, through PopulateHealthPackDescription. Any
				// other description is shown exactly as passed, while the title above is
				// localized.
				ItemDescription.text = ((!(text2 == "!!CURRENCY_HEALTHPACK_DESC")) ? text2 : PopulateHealthPackDescription(text2));
			}
			if (ItemDescription && info.KeyExists("inventoryAmount"))
			{
				// The amount badge appears only for two or more. For example, 1 hides it and 3
				// shows "3".
				if (info.Get<int>("inventoryAmount") > 1)
				{
					if (SquareItemAmount)
					{
						SquareItemAmount.text = info.Get<int>("inventoryAmount").ToString();
					}
					if (SquareItemAmountRoot)
					{
						SquareItemAmountRoot.SetActive(true);
					}
				}
				else if (SquareItemAmountRoot)
				{
					SquareItemAmountRoot.SetActive(false);
				}
			}
			if (tpRoot)
			{
				tpRoot.SetActive(false);
			}
			// Generic modals never keep buttons, even if a caller's ScreenInfo asked for them.
			no_button = true;
		}
		else
		{
			switch (mInventoryType)
			{
			case InventoryType.Loot:
			{
				// SetMode has already hidden all buttons, so each branch below only turns on the
				// ones it needs.
				SetMode(Mode.Square);
				bool flag = info.TryGet<bool>("inventoryIsGrabBag");
				if (flag)
				{
					mGrabBag = (mData as GrabBag);
					if (SquareImage)
					{
						mGrabBag.Data.Curency.LoadTextureToImage(SquareImage);
					}
					if (ItemTitle && !string.IsNullOrEmpty(mGrabBag.Data.DisplayName))
					{
						ItemTitle.text = LORNETIALocalization.Get(mGrabBag.Data.DisplayName);
					}
					if (ItemDescription && mGrabBag.Data.Description != null)
					{
						ItemDescription.text = LORNETIALocalization.Get(mGrabBag.Data.Description);
					}
					if (SquareItemAmountRoot)
					{
						SquareItemAmountRoot.SetActive(false);
					}
					if (ButtonOpen)
					{
						ButtonOpen.SetActive(true);
					}
				}
				else
				{
					CurrencyData currencyData = mData as CurrencyData;
					if (SquareImage)
					{
						currencyData.LoadTextureToImage(SquareImage);
					}
					if (ItemTitle)
					{
						ItemTitle.text = LORNETIALocalization.Get(currencyData.CurrencyName);
					}
					if (ItemDescription)
					{
						ItemDescription.text = LORNETIALocalization.Get(currencyData.Description);
					}
					// Checked in order, and the first match wins. Category checks come before the
					// FactionToken ID check, then the active-gacha-event check. Anything left over
					// shows the unavailable marker.
					if (currencyData.CurrencyCategory == CurrencyCategoryEnum.HealthPack)
					{
						if (ButtonConvertHealthPack)
						{
							ButtonConvertHealthPack.SetActive(true);
						}
						if (ItemDescription)
						{
							ItemDescription.text = PopulateHealthPackDescription(currencyData.Description);
						}
						// Health packs keep the convert button even with no buttons, because the
						// final ClearAllButtons does not hide it.
						StartCoroutine(RegenerationTimerUpdateCoroutine(TimerMode.HealthPack));
					}
					else if (currencyData.CurrencyCategory == CurrencyCategoryEnum.FightCardToken)
					{
						no_button = true;
						StartCoroutine(RegenerationTimerUpdateCoroutine(TimerMode.FightTicket));
					}
					else if (currencyData.CurrencyCategory == CurrencyCategoryEnum.CashContractToken)
					{
						no_button = true;
					}
					else if (currencyData.CurrencyCategory == CurrencyCategoryEnum.SkinShardToken)
					{
						if (ButtonGoRoster)
						{
							ButtonGoRoster.SetActive(true);
						}
					}
					else if (currencyData.ID == "FactionToken")
					{
						if (ButtonConvertHealthPack)
						{
							ButtonConvertHealthPack.SetActive(true);
						}
						if (ItemDescription)
						{
							ItemDescription.text = PopulateHealthPackDescription(currencyData.Description);
						}
						StartCoroutine(RegenerationTimerUpdateCoroutine(TimerMode.FactionToken));
					}
					else if (isRedeemableForLoot(currencyData.ID))
					{
						if (ButtonGoLoot)
						{
							ButtonGoLoot.SetActive(true);
						}
					}
					else if (UnavailableGO)
					{
						UnavailableGO.SetActive(true);
					}
				}
				// Unlike the generic path, a Loot amount of 1 still shows the badge. Only zero or
				// less hides it.
				if (amount > 0)
				{
					if (SquareItemAmount)
					{
						SquareItemAmount.text = amount.ToString();
					}
					if (SquareItemAmountRoot)
					{
						SquareItemAmountRoot.SetActive(true);
					}
				}
				else if (SquareItemAmountRoot)
				{
					SquareItemAmountRoot.SetActive(false);
				}
				break;
			}
			case InventoryType.Consumables:
			{
				CurrencyData currencyData2 = mData as CurrencyData;
				// Data of any other category leaves the modal untouched here: no layout group is
				// switched and no text is set.
				if (currencyData2.CurrencyCategory == CurrencyCategoryEnum.Consumable)
				{
					SetMode(Mode.Consumable);
					if (ConsumableImage)
					{
						currencyData2.LoadTextureToImage(ConsumableImage);
					}
					if (ConsumableAmount)
					{
						// For example, an amount of 3 reads "x3". Amounts below 2 are cleared on
						// the next line, so a single consumable shows no count.
						ConsumableAmount.text = "x" + amount;
					}
					if (amount < 2)
					{
						ConsumableAmount.text = string.Empty;
					}
					if (ButtonGetMore)
					{
						ButtonGetMore.SetActive(true);
					}
					if (ItemTitle)
					{
						ItemTitle.text = LORNETIALocalization.Get(currencyData2.CurrencyName);
					}
					if (ItemDescription)
					{
						ConsumableData fromCurrencyId = ConsumableDataManager.Instance.GetFromCurrencyId(currencyData2.ID);
						if (fromCurrencyId != null)
						{
							ItemDescription.text = LORNETIALocalization.Get(fromCurrencyId.ConsumableAbility.triggerScriptData.Description);
						}
						else
						{
							ItemDescription.text = string.Empty;
						}
					}
				}
				break;
			}
			case InventoryType.Posters:
			{
				SetMode(Mode.Poster);
				InventoryPosterData inventoryPosterData = mData as InventoryPosterData;
				if (ItemTitle)
				{
					if (inventoryPosterData.poster != null)
					{
						// This one poster name gets a localized sort label as its title. Every
						// other poster uses the wrapper's name without localizing it.
						if (string.Equals(inventoryPosterData.poster.Name, "!!TP_POSTER_1"))
						{
							ItemTitle.text = LORNETIALocalization.Get("!!SORT_TP");
						}
						else
						{
							ItemTitle.text = inventoryPosterData.name;
						}
					}
					else
					{
						ItemTitle.text = inventoryPosterData.name;
					}
				}
				if (amount > 0)
				{
					if (PosterTPAmount)
					{
						PosterTPAmount.gameObject.SetActive(true);
						PosterTPAmount.text = amount.ToString();
					}
				}
				else if (PosterTPAmount)
				{
					PosterTPAmount.gameObject.SetActive(false);
				}
				PosterData poster = inventoryPosterData.poster;
				if (poster != null && PosterImage)
				{
					RenderImage = PosterImage;
					LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(poster.PosterTexture, PosterImage, null, new System.Action<string, UnityEngine.Texture, object>(LoadTextureCallback), false, true, null, false);
				}
				mWrestler = null;
				WrestlerItem wrestler = inventoryPosterData.wrestler;
				if (wrestler != null)
				{
					mWrestler = wrestler;
					if (ButtonGoSuperstar)
					{
						ButtonGoSuperstar.SetActive(true);
					}
				}
				else if (ButtonGoRoster)
				{
					ButtonGoRoster.SetActive(true);
				}
				if (ItemDescription)
				{
					// Only ShowPosterOverrideDescription supplies inventoryDesc, so posters pushed
					// through ShowPoster hide the description.
					string text3 = info.TryGet<string>("inventoryDesc");
					if (!string.IsNullOrEmpty(text3))
					{
						ItemDescription.gameObject.SetActive(true);
						ItemDescription.text = LORNETIALocalization.Get(text3);
					}
					else
					{
						ItemDescription.gameObject.SetActive(false);
					}
				}
				if (PosterFuseGO)
				{
					PosterFuseGO.SetActive(inventoryPosterData.isFuse);
				}
				if (tpRoot)
				{
					// The TP badge is shown only for a non-fuse poster with a positive amount.
					// Fuse posters show the fuse object instead.
					tpRoot.SetActive(!inventoryPosterData.isFuse && amount > 0);
				}
				if (rarityStars != null)
				{
					// Stars are shown only for fuse posters, and their count is the rarity clamped
					// to the number of star objects. For example, rarity 5 with 4 stars shows 4,
					// and a non-fuse poster shows none. The second loop hides the rest, so stars
					// from an earlier push do not stay visible.
					int num = (!inventoryPosterData.isFuse) ? 0 : Mathf.Min(inventoryPosterData.rarity, rarityStars.Length);
					for (int i = 0; i < num; i++)
					{
						if (rarityStars[i])
						{
							Image componentInChildren = rarityStars[i].GetComponentInChildren<Image>();
							if (componentInChildren != null && inventoryPosterData.poster != null && inventoryPosterData.poster.WrestlerToRecruit != null)
							{
								// The star sprite follows the recruit wrestler's tier. When the
								// poster has no recruit, the star keeps whatever sprite it already
								// had.
								componentInChildren.sprite = Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(inventoryPosterData.poster.WrestlerToRecruit.Tier);
							}
						}
						rarityStars[i].SetActive(true);
					}
					for (int j = num; j < rarityStars.Length; j++)
					{
						if (rarityStars[j])
						{
							rarityStars[j].SetActive(false);
						}
					}
				}
				break;
			}
			case InventoryType.Tokens:
			{
				SetMode(Mode.Square);
				TokenData token = mData as TokenData;
				if (SquareImage)
				{
					RenderImage = SquareImage;
				}
				// Token textures always load on demand, so their sizing also happens in
				// LoadTextureCallback through RenderImage.
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(token.TokenTexture, SquareImage, null, new System.Action<string, UnityEngine.Texture, object>(LoadTextureCallback), false, true, null, false);
				if (ItemTitle)
				{
					ItemTitle.text = LORNETIALocalization.Get(token.Name);
				}
				if (ItemDescription)
				{
					ItemDescription.text = LORNETIALocalization.Get(token.Desc);
				}
				if (amount > 0)
				{
					if (SquareItemAmount)
					{
						SquareItemAmount.text = amount.ToString();
					}
					if (SquareItemAmountRoot)
					{
						SquareItemAmountRoot.SetActive(true);
					}
				}
				else if (SquareItemAmountRoot)
				{
					SquareItemAmountRoot.SetActive(false);
				}
				if (ButtonGoRoster)
				{
					ButtonGoRoster.SetActive(true);
				}
				break;
			}
			}
		}
		if (no_button)
		{
			ClearAllButtons();
		}
		yield return null;
	}

	/// <summary>
	/// Runs when an on-demand texture has been applied. The loaded texture is not read here; the
	/// callback re-fits whichever Image RenderImage points to, using that Image's current rect as
	/// the box.
	/// </summary>
	private void LoadTextureCallback(string _textureName, UnityEngine.Texture _loadedTexture, object _params)
	{
		Vector2 iconOrigSize = new Vector2(RenderImage.rectTransform.rect.width, RenderImage.rectTransform.rect.height);
		FitImageSize(iconOrigSize);
	}

	/// <summary>
	/// Keeps the sprite's aspect ratio inside the given box. A wide sprite keeps the box width and
	/// scales the height; a tall or square one keeps the box height and scales the width. For
	/// example, bounds 2x1 in a 200x300 box give 200x100, and bounds 1x2 give 150x300. A sprite
	/// with zero height and width is left unchanged.
	/// </summary>
	private void FitImageSize(Vector2 iconOrigSize)
	{
		if (RenderImage.sprite.bounds.size.x > RenderImage.sprite.bounds.size.y)
		{
			RenderImage.rectTransform.sizeDelta = new Vector2(iconOrigSize.x, iconOrigSize.x * (float)RenderImage.sprite.bounds.size.y / (float)RenderImage.sprite.bounds.size.x);
		}
		else if (RenderImage.sprite.bounds.size.y > 0f)
		{
			RenderImage.rectTransform.sizeDelta = new Vector2(iconOrigSize.y * (float)RenderImage.sprite.bounds.size.x / (float)RenderImage.sprite.bounds.size.y, iconOrigSize.y);
		}
	}

	/// <summary>
	/// Localizes the description, then replaces its placeholders with live values. The regenerate
	/// duration is the replenish rate divided by 60 plus the minute abbreviation. The current cap
	/// comes from the player's save data, and the maximum cap from MiscParams.
	/// </summary>
	private string PopulateHealthPackDescription(string description)
	{
		string text = LORNETIALocalization.Get(description);
		text = text.Replace("<heal_value>", MiscParams.HealthPackHealAmount.ToString());
		text = text.Replace("<regenerate_duration>", (MiscParams.HealthPackReplenishRate / 60).ToString() + LORNETIALocalization.Get("!!MIN_ABBREV"));
		int health_bank_cap = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetHealthPackCapacity();
		text = text.Replace("<current_max_cap>", health_bank_cap.ToString());
		int num = MiscParams.HealthPackBankMax;
		text = text.Replace("<max_cap>", num.ToString());
		// The cap increase is the reciprocal of the bank ratio, and the base is that reciprocal
		// times the ratio again; both are truncated to integers. For example, a ratio of 0.25
		// gives an increase of 4 and a base of 1.
		float num2 = 1f / MiscParams.HealthPackBankRatio;
		float num3 = num2 * MiscParams.HealthPackBankRatio;
		int num4 = (int)num2;
		int num5 = (int)num3;
		text = text.Replace("<cap_increase>", num4.ToString());
		text = text.Replace("<cap_increase_base>", num5.ToString());
		return text;
	}

	/// <summary>
	/// Keeps the refill timer text current, once a second. It runs only when the screen just under
	/// the top is an InventoryController; otherwise it hides the timer and amount badge and stops.
	/// Nothing in the loop sets done, so the loop goes on for as long as the coroutine is allowed
	/// to run.
	/// </summary>
	private IEnumerator RegenerationTimerUpdateCoroutine(TimerMode _mode)
	{
		if (!(Singleton<UIManager>.Instance.UnderTopScreen() is InventoryController))
		{
			if (HealthpackTimerObject != null)
			{
				HealthpackTimerObject.SetActive(false);
			}
			if (SquareItemAmountRoot)
			{
				SquareItemAmountRoot.SetActive(false);
			}
			yield break;
		}
		LORNETIAText header = null;
		if (HealthpackTimerObject != null)
		{
			HealthpackTimerObject.SetActive(true);
			header = HealthpackTimerObject.GetComponent<LORNETIAText>();
		}
		// The fight ticket mode reads the shown currency's data; the other modes read the faction
		// token's data. If it is missing, the loop never runs and the timer keeps the state set above.
		CurrencyData crr = (_mode == TimerMode.FightTicket) ? (mData as CurrencyData) : CurrencyDataManager.Instance.GetData("FactionToken", true);
		WPResourceData res = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
		int time = 0;
		bool done = false;
		bool max = false;
		while (!done && crr != null)
		{
			switch (_mode)
			{
			case TimerMode.HealthPack:
				max = res.IsHealthPackBankMax();
				time = res.GetTimeToRefillHealthPack();
				break;
			case TimerMode.FactionToken:
			{
				int currencyAmount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount("FactionToken");
				max = (currencyAmount >= crr.RegenerationMax);
				time = res.GetTimeToRefillRegenerationCurrency("FactionToken", crr.RegenerationTimeInMin);
				break;
			}
			case TimerMode.FightTicket:
				// Only the generic fight ticket updates max and time. Any other fight ticket keeps
				// false and 0, so it shows a zero-time string.
				if (crr.ID.Equals("FightCardGenericTicket"))
				{
					max = res.IsFightTicketBankMax();
					time = res.GetTimeToRefillFightTickets();
				}
				break;
			}
			if (header != null)
			{
				// The header text component is disabled while the bank is full, so only the MAX
				// text remains visible.
				header.enabled = !max;
			}
			if (HealthpackTimerText != null)
			{
				if (max)
				{
					if (HealthpackTimerObject != null)
					{
						HealthpackTimerObject.SetActive(true);
					}
					HealthpackTimerText.text = LORNETIALocalization.Get("!!MAX");
				}
				else
				{
					if (HealthpackTimerObject != null)
					{
						// A negative refill time hides the timer object. This covers resources
						// that are not refilling.
						if (time < 0)
						{
							HealthpackTimerObject.SetActive(false);
						}
						else
						{
							HealthpackTimerObject.SetActive(true);
						}
					}
					// The premium ticket always hides the timer object. It is not null-checked
					// like the branch above.
					if (crr.ID.Equals("FightCardPremiumTicket"))
					{
						HealthpackTimerObject.SetActive(false);
					}
					HealthpackTimerText.text = PlayerInfoScript.BuildSeasonDaysString(time);
				}
			}
			yield return new WaitForSeconds(1f);
		}
	}

	public override IEnumerator PopRoutine()
	{
		yield return base.PopRoutine();
	}

	/// <summary>
	/// Resets every button, including the health pack convert button that ClearAllButtons skips,
	/// before showing exactly one of the three groups. That is why PushRoutine calls it before
	/// turning on any button. Null group references are skipped.
	/// </summary>
	private void SetMode(Mode mode)
	{
		ClearAllButtons();
		if (ButtonConvertHealthPack)
		{
			ButtonConvertHealthPack.SetActive(false);
		}
		switch (mode)
		{
		case Mode.Poster:
			if (PosterGroup)
			{
				PosterGroup.SetActive(true);
			}
			if (SquareImageGroup)
			{
				SquareImageGroup.SetActive(false);
			}
			if (ConsumableGroup)
			{
				ConsumableGroup.SetActive(false);
			}
			break;
		case Mode.Square:
			if (PosterGroup)
			{
				PosterGroup.SetActive(false);
			}
			if (SquareImageGroup)
			{
				SquareImageGroup.SetActive(true);
			}
			if (ConsumableGroup)
			{
				ConsumableGroup.SetActive(false);
			}
			break;
		case Mode.Consumable:
			if (PosterGroup)
			{
				PosterGroup.SetActive(false);
			}
			if (SquareImageGroup)
			{
				SquareImageGroup.SetActive(false);
			}
			if (ConsumableGroup)
			{
				ConsumableGroup.SetActive(true);
			}
			break;
		}
	}

	/// <summary>
	/// Hides every action button and the unavailable marker, but not ButtonConvertHealthPack. Only
	/// SetMode hides that one.
	/// </summary>
	public void ClearAllButtons()
	{
		if (ButtonGoSuperstar)
		{
			ButtonGoSuperstar.SetActive(false);
		}
		if (ButtonGoRoster)
		{
			ButtonGoRoster.SetActive(false);
		}
		if (ButtonGoLoot)
		{
			ButtonGoLoot.SetActive(false);
		}
		if (ButtonConfirm)
		{
			ButtonConfirm.SetActive(false);
		}
		if (UnavailableGO)
		{
			UnavailableGO.SetActive(false);
		}
		if (ButtonGetMore)
		{
			ButtonGetMore.SetActive(false);
		}
		if (ButtonOpen)
		{
			ButtonOpen.SetActive(false);
		}
	}

	public void OnClickSuperstar()
	{
		// Ignores the tap while the UI manager is busy or has queued pushes, so a double tap
		// cannot queue two transitions. The other navigation handlers use the same guard.
		if (Singleton<UIManager>.HasInstance && (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0))
		{
			return;
		}
		if (mWrestler != null)
		{
			// The wrestler is made current before the roster detail screen is queued, and the same
			// wrestler is also passed in that screen's ScreenInfo.
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(mWrestler, 0);
			UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
			screenInfo.Add("wrestler", mWrestler);
			Singleton<UIManager>.Instance.QueuePush("frontEnd_roster_ss", screenInfo);
			Singleton<GlobalBGScreenFadeController>.Instance.DarkenPanel(null, 0.5f);
		}
		else
		{
			OnClickRoster();
		}
	}

	public void OnClickRoster()
	{
		if (Singleton<UIManager>.HasInstance && (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0))
		{
			return;
		}
		// Uses the bottom menu when one exists. Otherwise it asks the deep link manager to move to
		// the roster menu.
		if (Singleton<BottomMenuController>.HasInstance)
		{
			Singleton<BottomMenuController>.Instance.OnClickButton(MenuType.Roster);
		}
		else
		{
			Singleton<DeepLinkManager>.Instance.StartMenuTransition(MenuType.Roster, true);
		}
	}

	public void OnClickLoot()
	{
		if (Singleton<UIManager>.HasInstance && (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0))
		{
			return;
		}
		// A grab bag is opened directly through InventoryOpenController. Any other item goes to
		// the gacha menu instead.
		if (mGrabBag != null)
		{
			LORNETIASingleton<InventoryOpenController>.Instance.GrabBag(mGrabBag);
			return;
		}
		if (Singleton<BottomMenuController>.HasInstance)
		{
			CurrencyData currencyData = mData as CurrencyData;
			UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
			if (currencyData != null)
			{
				// The currency ID is passed so the gacha details screen can open on that currency.
				// Non-currency data sends an empty ScreenInfo.
				screenInfo.Add("gotoCurrency", currencyData.ID);
			}
			Singleton<BottomMenuController>.Instance.OnClickButtonScreenInfo(MenuType.Gacha, screenInfo, "frontEnd_gacha_details");
		}
		else
		{
			Singleton<DeepLinkManager>.Instance.StartMenuTransition(MenuType.Gacha, true);
		}
	}

	public void OnClickGetMore()
	{
		string grabBagUpSell_Consumable = MiscParams.GrabBagUpSell_Consumable;
		// Sends a deep-link URI built from the configured consumable up-sell ID. The deep link
		// manager then navigates to that grab bag.
		Singleton<DeepLinkManager>.Instance.HandleOnDeepLinkRequested(new global::System.Uri("whiplash://dat.Action.grabbag/" + grabBagUpSell_Consumable), true);
	}

	public void OnClickConfirm()
	{
		Back();
	}

	public void OnClickClose()
	{
		Back();
	}

	/// <summary>
	/// Looks at the current gacha events in order and returns the Active flag of the first one
	/// whose currency ID matches. Later matches are ignored, and no match returns false.
	/// </summary>
	public bool isRedeemableForLoot(string currencyId)
	{
		List<GachaEventStatus> currentEvents = GachaEventDataManager.Instance.GetCurrentEvents();
		foreach (GachaEventStatus item in currentEvents)
		{
			if (item.Event.Currency != null && item.Event.Currency.ID == currencyId)
			{
				return item.Active;
			}
		}
		return false;
	}
}
