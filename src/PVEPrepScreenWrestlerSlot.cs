/*
 * Drives one wrestler slot on a match preparation screen. When the slot holds a wrestler it shows
 * that wrestler's portrait, level, name, rarity stars and focus gems; when empty it shows a
 * mystery portrait and any quest requirement. Awake finds the enclosing PVE prep or PVP offensive
 * controller and, for player slots, subscribes to wrestler updates so the slot repopulates when
 * its wrestler changes; OnDestroy removes that subscription. UpdateRPSFX picks the opposing
 * wrestlers from whichever controller was found and spawns a type-advantage indicator through a
 * short coroutine. Click handlers open the info popup, the roster screen or the manage widget,
 * falling back to the controller's booking action.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class PVEPrepScreenWrestlerSlot : MonoBehaviour
{
	/// <summary>
	/// Chooses how Populate fills an empty player slot: PVE looks up a quest requirement, while
	/// DefensiveSS and OffensiveSS show the plain booking state.
	/// </summary>
	public WrestlerSlotMode SlotMode;
	/// <summary>
	/// One-based. Slot - 1 indexes quest requirements and is compared with the player wrestler
	/// count, so with 2 player wrestlers, Slot 3 gives index 2 &gt;= 2 and counts as the opponent
	/// side.
	/// </summary>
	public int Slot;
	public WrestlerItem Wrestler;
	/// <summary>
	/// Awake and OnDestroy read this when they run, so its value at those moments decides whether
	/// the update handler is added or removed.
	/// </summary>
	public bool IsOpponent;
	public GameObject WrestlerInfoGroup;
	public Text WrestlerLevel;
	public Image LogoSprite;
	public Image PortraitBig;
	public Color RequiredPortraitBigColor;
	public Text ClickToSelect;
	public Text WrestlerName;
	public Text WrestlerTitle;
	public Image ColoredNameBG;
	public GameObject WrestlerRequiredGroup;
	public Text RequiredInfo;
	public Image RequiredLogo;
	public GameObject TalentParent;
	public GameObject BookButton;
	public Text BookButtonText;
	public UITweenController ShowManageWidgetTween;
	/// <summary>
	/// Refresh disables this while the health group animates, and Populate re-enables it.
	/// </summary>
	[SerializeField] private UnityEngine.UI.Button mSlotButton = null;
	[SerializeField] private Image[] mFocusGems = null;
	[SerializeField] private Image[] mFocusGems_Partner = null;
	[SerializeField] private GameObject mRarityStarRoot = null;
	[SerializeField] private GameObject[] RarityStars = null;
	public GameObject FadeBlackGroup;
	public GameObject Moves_Button;
	bool hasRPSBonus = false;
	/// <summary>
	/// Resolved through UIPrefabs each time superstar info is clicked.
	/// </summary>
	[SerializeField] private string PopupPrefabName = null;
	/// <summary>
	/// Its child count doubles as the "popup is open" flag for the superstar info popup.
	/// </summary>
	public Transform PopupParent;
	[SerializeField] private GameObject BoostVFX = null;
	[SerializeField] private GameObject BuffVFX = null;
	[SerializeField] private LORNETIAText BuffCountText = null;
	[SerializeField] private HealthInfoGroup healthInfoGroup = null;
	PVEPrepScreenController pvePrepScreenController;
	PVPOffensiveSSController pvpOffensiveSSController;
	/// <summary>
	/// The spawned advantage indicator, or null when none is shown. UpdateRPSFX destroys it first
	/// on every call.
	/// </summary>
	GameObject RPSAdvantageIndicator;
	/// <summary>
	/// Lets Populate skip reloading an unchanged portrait. The mystery path is stored for empty
	/// slots, so a later wrestler always differs and reloads.
	/// </summary>
	string loadedPortraitTextureName;
	/// <summary>
	/// Set only by the PVP branch of UpdateRPSFX; StopRPSCoroutine uses it.
	/// </summary>
	Coroutine mRPSSequence;

	void Awake()
	{
		// Both lookups run, and either may be null depending on the screen the slot sits under;
		// UpdateRPSFX and OnClickShowManageWidget retry them later.
		pvePrepScreenController = PZGame.FindInParents<PVEPrepScreenController>(this.gameObject);
		pvpOffensiveSSController = PZGame.FindInParents<PVPOffensiveSSController>(this.gameObject);

		// Only player slots listen, since updates concern wrestlers in the player's resources.
		if (Singleton<PlayerInfoScript>.HasInstance && IsOpponent == false)
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.onWrestlerUpdated += OnWrestlerUpdated;
	}

	void OnDestroy()
	{
		if (Singleton<PlayerInfoScript>.HasInstance && IsOpponent == false)
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.onWrestlerUpdated -= OnWrestlerUpdated;
	}

	/// <summary>
	/// Stores the wrestler and side, then lays out the UI. A null wrestler takes the mystery branch
	/// and returns early; otherwise every wrestler field is filled.
	/// </summary>
	public void Populate(WrestlerItem wrestler, bool isOpponent)
	{
		Wrestler = wrestler;
		IsOpponent = isOpponent;
		GetMovesButton();
		if (Wrestler != null) // SHOW THE ACTIVE WRESTLER Dispaly everything
		{
			if (TalentParent != null)
				TalentParent.SetActive(true);
		}
		else
		{
			//Display the mystery slot
			if (TalentParent != null)
				TalentParent.SetActive(false);
			// For a player PVE slot the requirement comes from the active quest at Slot - 1. For
			// example, Slot 2 reads QuestRequirements[1] and needs Length > 1, otherwise no
			// requirement is shown.
			if (!isOpponent && SlotMode == WrestlerSlotMode.PVE)
			{
				if (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest == null)
					ShowRequiredInfo(null);
				else
				{
					if (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.QuestRequirements != null && Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.QuestRequirements.Length > Slot - 1)
					{
						ShowRequiredInfo(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.QuestRequirements[Slot - 1]);
					}
					else
						ShowRequiredInfo(null);
				}
			}
			else if (!isOpponent && SlotMode == WrestlerSlotMode.DefensiveSS
			         || !isOpponent && SlotMode == WrestlerSlotMode.OffensiveSS)
			{
				ShowRequiredInfo(null);
			}

			if (mRarityStarRoot != null) mRarityStarRoot.SetActive(false);
			// Hides all focus gems because an empty slot has no focus list.
			for (int i = 0; i < mFocusGems.Length; i++)
			{
				mFocusGems[i].gameObject.SetActive(false);
			}
			if (ClickToSelect != null)
			{
				ClickToSelect.gameObject.SetActive(true);
			}
			PortraitBig.color = Color.white;
			// Stored so the next Populate with a real wrestler sees a different name and reloads
			// its portrait.
			loadedPortraitTextureName = ODLMiscDataManager.Instance.GetODLPath("Mystery");
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(loadedPortraitTextureName, PortraitBig, null, null, false, true);
			return;
		}

		if (mRarityStarRoot != null) mRarityStarRoot.SetActive(true);
		if (mSlotButton) mSlotButton.interactable = true;
		WrestlerInfoGroup.SetActive(true);
		if (WrestlerRequiredGroup != null) WrestlerRequiredGroup.SetActive(false);
		if (Moves_Button != null) Moves_Button.SetActive(true);
		if (BookButton != null) BookButton.SetActive(true);
		if (BookButtonText != null) BookButtonText.gameObject.SetActive(false);
		if (ClickToSelect != null) ClickToSelect.gameObject.SetActive(false);
		PortraitBig.color = Color.white;
		// Skips the load when the same portrait was already requested, so repeated update events
		// don't reload it.
		if (loadedPortraitTextureName != Wrestler.PortraitTextureBig)
		{
			loadedPortraitTextureName = Wrestler.PortraitTextureBig;
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(Wrestler.PortraitTextureBig, PortraitBig, null, null, false, true);
		}
		WrestlerTileScript.SetRarityStars(wrestler, RarityStars);
		if (WrestlerLevel != null) WrestlerLevel.text = wrestler.Level.ToString();
		if (WrestlerName != null) WrestlerName.text = wrestler.Form.Name;
		if (WrestlerTitle != null)
		{
			WrestlerTitle.text = wrestler.Form.Title;
			// The first innate card's gem color tints both the title and the name background.
			if (wrestler.InnateCards[0] != null)
				WrestlerTitle.color = wrestler.InnateCards[0].Form.GetGemColorForText();
		}
		if (ColoredNameBG != null && wrestler.InnateCards[0] != null) ColoredNameBG.color = wrestler.InnateCards[0].Form.GetGemColorForText();
		if (healthInfoGroup) healthInfoGroup.Populate(Wrestler, this);

		// Each focus entry fills the gem image at the same index. Entries past the number of gem
		// images are ignored, and gems past the end of the list keep their previous state.
		int[] focusList = wrestler.GetGemFocusList();
		string superstarStyle = wrestler.Form.SSGroup.SuperstarStyle;
		for (int i = 0; i < focusList.Length; i++)
		{
			if (mFocusGems != null && mFocusGems.Length > i && mFocusGems[i] != null)
			{
				mFocusGems[i].gameObject.SetActive(true);
				mFocusGems[i].sprite = Singleton<SharedSpritesHolder>.Instance.GetClassGemSprite(focusList[i], superstarStyle);
			}
		}
	}

	void LoadStreamedTextureCallback(string textureName, Texture loadedTexture, object param)
	{
		// The cast throws if param is not an Image, so callers must pass the target Image as
		// param.
		Image targetImage = (Image)param;
		Texture2D texture = loadedTexture as Texture2D;
		if (texture != null && targetImage != null)
		{
			// Wraps the whole texture in a new sprite and then shows the image.
			Sprite newSprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(texture.width * 0.5f, texture.height * 0.5f), 1.0f);

			targetImage.sprite = newSprite;
			targetImage.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Assigns Moves_Button lazily. Only immediate children are searched, and the first child named
	/// "Button_Moves" wins.
	/// </summary>
	public void GetMovesButton()
	{
		if (Moves_Button == null)
		{
			foreach (Transform trans in gameObject.transform)
			{
				if (trans.gameObject.name == "Button_Moves")
				{
					Moves_Button = trans.gameObject;
					break;
				}
			}
		}
	}

	/// <summary>
	/// A null or empty id shows the plain booking state. Otherwise the requirement group is shown,
	/// and the id is tried as an era or stable, then a wrestler, then a trainer count, in that
	/// order.
	/// </summary>
	public void ShowRequiredInfo(string stableOrWrestlerID)
	{
		GetMovesButton();
		if (string.IsNullOrEmpty(stableOrWrestlerID))
		{
			if (WrestlerRequiredGroup != null) WrestlerRequiredGroup.SetActive(false);
			WrestlerInfoGroup.SetActive(false);
			if (BookButton != null) BookButton.SetActive(true);
			if (BookButtonText != null) BookButtonText.gameObject.SetActive(true);
			// The moves button is hidden only for an empty slot. A filled slot keeps its moves
			// button.
			if (Wrestler == null && Moves_Button != null) Moves_Button.SetActive(false);
			return;
		}

		// Unlike the empty path, this path uses BookButton, WrestlerRequiredGroup, RequiredInfo
		// and RequiredLogo without null checks, so all four must be assigned.
		BookButton.SetActive(true);
		if (BookButtonText != null) BookButtonText.gameObject.SetActive(true);

		WrestlerRequiredGroup.SetActive(true);
		if (Moves_Button != null) Moves_Button.SetActive(false);
		WrestlerInfoGroup.SetActive(false);

		// The same id is looked up in all three managers, and the if-chain below lets an era match
		// take priority over a wrestler match.
		EraAndStableData eraData = EraAndStableDataManager.Instance.GetData(stableOrWrestlerID, true);
		WrestlerData wrestlerData = WrestlerDataManager.Instance.GetData(stableOrWrestlerID, true);

		SSGroupData ssData = SSGroupDataManager.Instance.GetData(stableOrWrestlerID, true);

		int requiredTrainerCount = -1;
		requiredTrainerCount = TrainerDataManager.GetRequiredTrainerCountForMatch(stableOrWrestlerID);

		// If none of the three lookups match, RequiredInfo and RequiredLogo keep whatever they
		// last showed.
		if (eraData != null)
		{
			RequiredInfo.text = LORNETIALocalization.Get(eraData.Name) + " " + LORNETIALocalization.Get("!!WRESTLER_REQUIRED");

			Sprite s = null;
			// Logo paths containing "Wrestlers" stand for a superstar. If SS group data exists,
			// its big portrait is shown tinted with RequiredPortraitBigColor and the logo is
			// hidden; otherwise the portrait name is the path with "UI/Wrestlers/" removed, so
			// "UI/Wrestlers/X" becomes "X".
			if (eraData.LogoTexture.Contains("Wrestlers"))
			{
				RequiredLogo.gameObject.SetActive(false);
				if (ssData != null)
				{
					PortraitBig.color = RequiredPortraitBigColor;
					LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(ssData.PortraitTextureBig, PortraitBig, null, null, false, true);
				}
				else
				{
					string wrestlerName = eraData.LogoTexture.Replace("UI/Wrestlers/", string.Empty);
					s = Singleton<SharedSpritesHolder>.Instance.GetWrestlerPortrait(wrestlerName);
					RequiredLogo.sprite = s;
					RequiredLogo.gameObject.SetActive(true);
				}
			}
			else
			{
				s = (Sprite)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(eraData.LogoTexture, typeof(Sprite));
				RequiredLogo.sprite = s;
				RequiredLogo.gameObject.SetActive(true);
			}
		}
		else if (wrestlerData != null)
		{
			RequiredInfo.text = LORNETIALocalization.Get(wrestlerData.Name) + " " + LORNETIALocalization.Get("!!WRESTLER_REQUIRED");
			// Clears the sprite but leaves the logo object's active state unchanged.
			RequiredLogo.sprite = null;
		}
		else if (requiredTrainerCount > 0)
		{
			string requiredInfoText = LORNETIALocalization.Get("!!TRAINER_REQUIRED");
			// Fills the "<count>" placeholder; for example, a count of 2 inserts "2".
			requiredInfoText = requiredInfoText.Replace("<count>", requiredTrainerCount.ToString());
			RequiredInfo.text = requiredInfoText;
			RequiredLogo.sprite = Singleton<SharedSpritesHolder>.Instance.GetSSEnhanceTypeIcon(EnhanceInfo.InfoType.NewTrainerSkill);
		}
	}

	public void OnClickInfoButton(int slot)
	{
		// InTransition acts as a guard so repeated clicks push the roster screen only once. It is
		// set here and is not cleared in this class.
		PVEPrepScreenController pveController = Singleton<UIManager>.Instance.GetScreen<PVEPrepScreenController>();
		if (pveController != null)
		{
			if (pveController.InTransition)
				return;
			pveController.InTransition = true;
		}
		// Records the wrestler and slot as current before the roster screen opens; that screen
		// also receives the wrestler and the PVE origin through screenInfo.
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(Wrestler, slot);
		RosterSuperstarFullViewController.ManagingSlot = slot;

		UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
		screenInfo.Add("wrestler", Wrestler);
		screenInfo.Add("panelFrom", PanelFromEnum.PVE);
		Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_ss"), screenInfo);
		Singleton<GlobalBGScreenFadeController>.Instance.DarkenPanel(null, 0.5f);
	}

	public void Refresh()
	{
		if (healthInfoGroup != null)
		{
			// The button stays disabled while the health animation runs and is re-enabled only by
			// a later Refresh after it finishes.
			healthInfoGroup.Refresh();
			if (mSlotButton != null)
				mSlotButton.interactable = !healthInfoGroup.IsAnimating();
		}
	}

	public IEnumerator UpdateRPSFXSequence(float _wait = 0.0f)
	{
		if (_wait != 0.0f)
		{
			yield return new WaitForSeconds(_wait);
		}
		// Waits frame by frame until the slot is active, because UpdateRPSFX may call
		// StartCoroutine, which Unity refuses on an inactive object.
		while (!gameObject.activeInHierarchy)
		{
			yield return null;
		}
		UpdateRPSFX();
	}

	/// <summary>
	/// Each call rebuilds the indicator from scratch. The PVE branch decides the side from the slot
	/// index, and the PVP branch uses IsOpponent.
	/// </summary>
	public void UpdateRPSFX()
	{
		if (RPSAdvantageIndicator != null)
		{
			Destroy(RPSAdvantageIndicator);
			RPSAdvantageIndicator = null;
		}

		if (Wrestler == null)
		{
			return;
		}

		// Are we managing offensive or defensive SS?
		if (pvePrepScreenController == null)
		{
			pvePrepScreenController = PZGame.FindInParents<PVEPrepScreenController>(this.gameObject);
		}
		if (pvePrepScreenController == null && pvpOffensiveSSController == null)
		{
			pvpOffensiveSSController = PZGame.FindInParents<PVPOffensiveSSController>(this.gameObject);
		}
		if (pvePrepScreenController != null)
		{
			// Which RPS FX do we want to use?
			bool is_opponent = false;
			// Slots past the player wrestler count belong to the opponent side.
			is_opponent = ((Slot - 1) >= WPGame.GetPlayerWrestlerCount(pvePrepScreenController.GetMatchType()));
			int[] focus = Wrestler.GetGemFocusList();
			// Only the first focus gem is checked and used as the indicator anchor.
			for (int i = 0; i < 1; i++)
			{
				Image[] gem = mFocusGems;
				// A player-side slot is compared against the opponent wrestlers, and an opponent
				// slot against the player's.
				WrestlerItem[] opponents = ((!is_opponent) ? Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers : Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers);
				if (gem != null && gem.Length > i && gem[i] != null
					&& opponents != null && opponents.Length > 0)
				{
					// Refreshes HasRPSAdvantage, which is read on the next line.
					Wrestler.UpdateRPSAdvantage(opponents);
					bool hasRPSBonus = Wrestler.HasRPSAdvantage;

					if (hasRPSBonus)
					{
						if (RPSAdvantageIndicator == null)
						{
							GameObject prefab = null;
							if (pvePrepScreenController != null)
							{
								// Low-end devices get the low-resolution prefab.
								prefab = !KFFLODManager.IsLowEndDevice() ? (pvePrepScreenController.RPSAdvantagePrefab) : (pvePrepScreenController.RPSAdvantagePrefab_lowres);
							}
							if (prefab != null)
							{
								StartCoroutine(RPSPopulateSequence(prefab, gem[i].transform));
							}
						}
					}
					else
					{
						StopCoroutine("RPSPopulateSequence");
						if (RPSAdvantageIndicator != null)
						{
							Destroy(RPSAdvantageIndicator);
							RPSAdvantageIndicator = null;
						}
					}
				}
			}
		}
		else if (pvpOffensiveSSController != null)
		{
			// Which RPS FX do we want to use?
			bool is_opponent = IsOpponent;
			int[] focus = Wrestler.GetGemFocusList();
			for (int i = 0; i < 1; i++)
			{
				Image[] gem = mFocusGems;
				bool hasAdvantage = false;
				if (IsOpponent)
				{
					WrestlerItem[] opponents = pvpOffensiveSSController.GetPVPOpponentWrestlers();
					// Here is_opponent equals IsOpponent, which is true, so this always selects
					// the player's roster.
					WrestlerItem[] player_wrestlers = ((!is_opponent) ? opponents : Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers);
					if (gem != null && gem.Length > i && gem[i] != null && player_wrestlers != null
						&& player_wrestlers.Length > 0)
					{
						Wrestler.UpdateRPSAdvantage(player_wrestlers);
						hasAdvantage = Wrestler.HasRPSAdvantage;
					}
				}
				else
				{
					// Offensive data is straight from opponent data, not wrestlercollection.
					WPOpponentData opponentData = pvpOffensiveSSController.selectedOpponent;
					if (gem != null && gem.Length > i && gem[i] != null && opponentData != null
						&& opponentData.numWrestlers > 0 && opponentData.wrestlerData != null
						&& opponentData.wrestlerData.Length > 0)
					{
						// Advantage holds if the wrestler is strong against the first opponent
						// wrestler, or against the second when numWrestlers > 1 and a second entry
						// exists.
						hasAdvantage = RPS.IsStrongAgainst(Wrestler, opponentData.wrestlerData[0]) ||
							(opponentData.numWrestlers > 1 && opponentData.wrestlerData != null
								&& opponentData.wrestlerData.Length > 1 && RPS.IsStrongAgainst(Wrestler, opponentData.wrestlerData[1]));
					}
				}

				// The indicator was destroyed at the top of this method, so this test passes only
				// when hasAdvantage is true.
				if ((RPSAdvantageIndicator != null ? 1 : 0) != (hasAdvantage ? 1 : 0))
				{
					if (hasAdvantage)
					{
						if (RPSAdvantageIndicator == null)
						{
							GameObject prefab = null;
							if (pvpOffensiveSSController != null)
							{
								prefab = !KFFLODManager.IsLowEndDevice() ? (pvpOffensiveSSController.RPSAdvantagePrefab) : (pvpOffensiveSSController.RPSAdvantagePrefab_lowres);
							}
							if (prefab != null)
							{
								// The handle is kept so StopRPSCoroutine can cancel the delayed
								// activation.
								mRPSSequence = StartCoroutine(RPSPopulateSequence(prefab, gem[i].transform));
							}
						}
					}
					else
					{
						StopCoroutine("RPSPopulateSequence");
						if (RPSAdvantageIndicator != null)
						{
							Destroy(RPSAdvantageIndicator);
							RPSAdvantageIndicator = null;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Instantiation happens before the coroutine's first yield, so stopping it only prevents the
	/// activation after 0.1 seconds. An indicator already created stays in place, inactive.
	/// </summary>
	public void StopRPSCoroutine()
	{
		if (mRPSSequence != null)
		{
			StopCoroutine(mRPSSequence);
		}
		mRPSSequence = null;
	}


	/// <summary>
	/// Uses the player count for an opponent slot and the opponent count otherwise. It returns true
	/// at the first of that many _opponents entries that Wrestler is strong against, so _opponents
	/// must hold at least that many.
	/// </summary>
	bool hasAdvantage(WrestlerItem _wrestler, WrestlerItem[] _opponents)
	{
		int count = 0;
		bool has = false;
		if (IsOpponent)
		{
			count = WPGame.GetPlayerWrestlerCount();
		}
		else
		{
			count = WPGame.GetOpponentWrestlerCount();
		}
		for (int i = 0; i < count && has == false; ++i)
		{
			has = RPS.IsStrongAgainst(Wrestler, _opponents[i]);
		}
		return has;
	}


	IEnumerator RPSPopulateSequence(GameObject prefab, Transform _tr)
	{
		// Created under the gem, then moved to the gem's parent as the first sibling. Because UI
		// siblings draw in order, this places it behind the gem.
		RPSAdvantageIndicator = _tr.InstantiateAsChild(prefab);
		RPSAdvantageIndicator.transform.parent = _tr.parent;
		RPSAdvantageIndicator.transform.SetAsFirstSibling();
		RPSAdvantageIndicator.SetActive(false);
		yield return new WaitForSeconds(0.1f);

		// Rechecked because UpdateRPSFX may destroy the indicator during the 0.1-second wait.
		if (RPSAdvantageIndicator != null)
		{
			RPSAdvantageIndicator.SetActive(true);
		}
	}

	private void OnWrestlerUpdated(WrestlerItem aWrestler)
	{
		// Unity's overloaded null check catches a destroyed slot whose handler is still
		// subscribed.
		if (this == null)
			return;

		// Just refresh the wrestler item in this slot.
		if (IsOpponent == false && aWrestler != null && Wrestler != null && aWrestler.UniqueId == Wrestler.UniqueId)
			Populate(aWrestler, IsOpponent);
	}

	public void UpdateTrainerBuffCount(int _trainer_count)
	{
		// A count of zero or less hides both the buff VFX and its count, though the text is still
		// updated.
		bool has_trainers = _trainer_count > 0;
		if (BuffVFX != null)
		{
			BuffVFX.SetActive(has_trainers);
		}
		if (BuffCountText != null)
		{
			BuffCountText.text = _trainer_count.ToString();
			BuffCountText.gameObject.SetActive(has_trainers);
		}
	}

	/// <summary>
	/// The boost VFX follows the link flag. The trainer buff is shown here only when
	/// DevTrainer_Active is set, in the same way as UpdateTrainerBuffCount.
	/// </summary>
	public void UpdateBoostsFX(int _trainer_count, bool _boost_link)
	{
		if (BoostVFX != null)
		{
			BoostVFX.SetActive(_boost_link);
		}

		// Set the trainer skill VFX if the dev menu skill skip is on.
		if (Singleton<UIManager>.Instance.DevTrainer_Active)
		{
			bool has_trainers = _trainer_count > 0;
			if (BuffVFX != null)
			{
				BuffVFX.SetActive(has_trainers);
			}
			if (BuffCountText != null)
			{
				BuffCountText.text = _trainer_count.ToString();
				BuffCountText.gameObject.SetActive(has_trainers);
			}
		}
	}

	/// <summary>
	/// Recomputes HasRPSAdvantage without touching any VFX. Unlike UpdateRPSFX, it does not retry
	/// the controller lookups and relies on the ones made in Awake.
	/// </summary>
	public void UpdateRPSMatchup()
	{
		if (Wrestler == null)
		{
			return;
		}

		// Are we managing offensive or defensive SS?
		if (pvePrepScreenController != null)
		{
			bool is_opponent = false;
			is_opponent = ((Slot - 1) >= WPGame.GetPlayerWrestlerCount(pvePrepScreenController.GetMatchType()));
			WrestlerItem[] opponents = ((!is_opponent) ? Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers : Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers);
			Wrestler.UpdateRPSAdvantage(opponents);
		}
		else if (pvpOffensiveSSController != null)
		{
			WPOpponentData opponentData = pvpOffensiveSSController.selectedOpponent;
			if (opponentData != null)
			{
				WPOpponentWrestlerData[] wrestlerData = opponentData.wrestlerData;
				// Builds items from the opponent wrestler IDs; entries whose data is not found
				// stay null.
				WrestlerItem[] player_wrestlers = new WrestlerItem[wrestlerData.Length];
				for (int i = 0; i < wrestlerData.Length; i++)
				{
					WrestlerData data = WrestlerDataManager.Instance.GetData(wrestlerData[i].ID, true);
					WrestlerItem item = new WrestlerItem(data, 0);
					if (data != null && item != null)
					{
						player_wrestlers[i] = item;
					}
				}

				// NOTE: we need to get the player wrestlers who have SS offense selected!!!
				List<WrestlerItem> playerWrestlers = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS;
				// Copies the offensive list into the array that UpdateRPSAdvantage takes.
				WrestlerItem[] player_offensive_wrestlers = new WrestlerItem[playerWrestlers.Count];
				for (int i = 0; i < playerWrestlers.Count; i++)
				{
					player_offensive_wrestlers[i] = playerWrestlers[i];
				}

				// An opponent slot is compared against the player's offensive wrestlers, and a
				// player slot against the opponent's wrestlers.
				if (IsOpponent) // Wrestler being shown is the opponent
				{
					Wrestler.UpdateRPSAdvantage(player_offensive_wrestlers);
				}
				else
				{
					Wrestler.UpdateRPSAdvantage(player_wrestlers);
				}
			}
		}
	}

	public void OnClickSuperstarInfo()
	{
		// Outside the PVE screen the popup always treats the wrestler as the player's.
		bool is_opponent = false;
		if (pvePrepScreenController != null)
		{
			is_opponent = ((Slot - 1) >= WPGame.GetPlayerWrestlerCount(pvePrepScreenController.GetMatchType()));
		}
		OnClickSuperstarInfoByOpponent(is_opponent);
	}

	public void OnClickSuperstarInfoByOpponent(bool is_opponent)
	{
		// Returns only when this slot is empty and PlayerWrestlers[1] is also null. Reading index
		// 1 requires that array to have at least two entries.
		if (Wrestler == null && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[1] == null)
		{
			return;
		}

		// Refreshes the advantage so the popup can read current data.
		UpdateRPSMatchup();

		bool show_required = false;
		if (WrestlerRequiredGroup != null)
		{
			show_required = WrestlerRequiredGroup.activeInHierarchy;
		}
		// No popup is opened while the requirement group is visible or while one is already open
		// under PopupParent.
		if (PopupParent.childCount == 0 && show_required == false)
		{
			GameObject popup_prefab = UIPrefabs.GetPrefab(PopupPrefabName);
			if (popup_prefab == null)
			{
				return;
			}
			GameObject popup_object = PopupParent.InstantiateAsChild(popup_prefab);
			BattleSuperstarInfoPopupController popup_script = popup_object.GetComponent<BattleSuperstarInfoPopupController>();
			// Requires the prefab to carry a BattleSuperstarInfoPopupController.
			popup_script.Show(Wrestler, is_opponent);
		}
	}

	public void OnCloseSuperstarInfo()
	{
		// Closes only the first child, matching the single popup that
		// OnClickSuperstarInfoByOpponent allows.
		if (PopupParent.childCount > 0)
		{
			BattleSuperstarInfoPopupController popup_script = PopupParent.GetChild(0).GetComponent<BattleSuperstarInfoPopupController>();
			popup_script.HideAndDestroy();
		}
	}

	public void OnClickShowManageWidget(int slot)
	{
		// Are we managing offensive or defensive SS?
		if (pvePrepScreenController == null)
		{
			pvePrepScreenController = PZGame.FindInParents<PVEPrepScreenController>(this.gameObject);
		}
		if (pvpOffensiveSSController == null)
		{
			pvpOffensiveSSController = PZGame.FindInParents<PVPOffensiveSSController>(this.gameObject);
		}
		// Replaces the tween for 1v1 slot 1 and 2v2 slots 1 and 2; any other slot keeps its
		// serialized tween.
		if (pvePrepScreenController != null)
		{
			if (pvePrepScreenController.MatchPrepType == PrepType.Match_1v1)
			{
				if (slot == 1)
				{
					ShowManageWidgetTween = pvePrepScreenController.ShowManageWidgetTween1v1;
				}
			}
			else if (pvePrepScreenController.MatchPrepType == PrepType.Match_2v2)
			{
				if (slot == 1)
				{
					ShowManageWidgetTween = pvePrepScreenController.ShowManageWidgetTween2v2Slot1;
				}
				else if (slot == 2)
				{
					ShowManageWidgetTween = pvePrepScreenController.ShowManageWidgetTween2v2Slot2;
				}
			}
		}

		// A filled slot opens the manage widget. An empty slot, or one with no tween, goes to
		// whichever controller's booking action exists, with PVE taking priority.
		if (Wrestler != null && ShowManageWidgetTween != null)
		{
			ShowManageWidgetTween.Play();
		}
		else if (pvePrepScreenController != null)
		{
			pvePrepScreenController.OnBookButtonPressed(slot);
		}
		else if (pvpOffensiveSSController != null)
		{
			pvpOffensiveSSController.OnBookButtonPressed(slot);
		}
	}
}
