using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Multiplayer;
using ProtoBuf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Analytics;




public class BattleHudController : Singleton<BattleHudController>
{
	/// <summary>
	/// Tint table for burst effects, read by SetVFXColor with the position of a GemType value in
	/// Enum.GetValues(typeof(GemType)). Position 2 gives red, and any position at or past the array
	/// length falls back to white.
	/// </summary>
	public Color[] FX_Color_List = new Color[]
	{
			Color.cyan,
			Color.black,
			Color.red,
			Color.blue,
			Color.green,
			Color.yellow,
			Color.magenta,
			Color.grey,
			Color.cyan
	};

	public GameObject GemMatchPrefabContainer;

	/// <summary>
	/// Burst prefabs for the high-quality path of InstantiateGemMatchFX, indexed by a gem type's
	/// position in the GemType enum. When the high-res container loads, LoadVFXPrefabs replaces
	/// this array with the container's array.
	/// </summary>
	public GameObject[] GemMatchFXPrefabList;

	public GameObject[] BlastMatchFXPrefabList;

	public GameObject[] FlyFxPrefabList;

	public GameObject[] FlyAddPrefabList;

	/// <summary>
	/// Effects for gems that carry a modifier, indexed by the GemModifier value's position in
	/// Enum.GetValues. One entry can hold several prefab groups, and all of them spawn for a single
	/// gem.
	/// </summary>
	public BattleHudController.GemModifierTriggerFXInfo[] GemModifierTriggerFXList;

	public GameObject GemMatchFXPrefab;

	public GameObject BlastMatchFXPrefab;

	public GameObject FlyFxPrefab;

	public GameObject FlyAddPrefab;

	public GameObject GemDamagePrefab;

	public GameObject AttackFlyFXPrefab;

	public GameObject AttackFinishFXPrefab;

	public DamageIndicator WrestlerDamageIndicatorPrefab;

	public Transform[] WrestlerDamageIndicatorParents;

	public GameObject RPSAdvantagePrefab;

	public GameObject RPSAdvantagePrefab_lowres;

	public HealthBarNotch healthBarNotchPrefab;

	public HealthBarNotchIcon healthBarNotchIconPrefab;

	public HealthBarNotchIcon healthCountdownLootIconPrefab;

	public Transform healthCountdownLootIconParent;

	public GameObject healthCountdownFxPrefab;

	public BattleSuperstarInfoPopupController[] wrestlerInfoPopups;

	public Transform[] wrestlerInfoPopupParents;

	public UITweenController GameStartBannerTween;

	public UITweenController PlayerTurnBannerShow;

	public UITweenController OpponentTurnBannerShow;

	public UITweenController PlayerAbilityTrayShow;

	public UITweenController OpponentAbilityTrayShow;

	public UITweenController ComboBannerTween;

	public UITweenController PinCounterScaleTween;

	public UITweenController PinCounterScaleTween_Ladder;

	public UITweenController YouWinBannerTween;

	public UITweenController YouLoseBannerTween;

	/// <summary>
	/// One entry per player, indexed by the player type cast to int. ShowComboCounter picks the
	/// tween by combo count minus one, clamped to the last tween.
	/// </summary>
	public BattleHudController.ComboCounterInfo[] ComboCounters;

	public UITweenController showPinnedIconTween;

	public UITweenController hidePinnedIconTween;

	public UITweenController hidePinnedIconTween_MatchOver;

	public UITweenController showLadderStateTween;

	public UITweenController hideLadderStateTween;

	/// <summary>
	/// One entry per player. Unlike ComboCounters, ShowGemCounter picks the tween by the gem count
	/// itself, clamped to the last tween.
	/// </summary>
	public BattleHudController.ComboCounterInfo[] GemCounters;

	public UITweenController[] showHealthCriticalTweens;

	public UITweenController[] hideHealthCriticalTweens;

	public UITweenController healthCountdownTween;

	public UITweenController healthCountdownDoneTween;

	public UITweenController showFlashLootTween;

	public UITweenController hideFlashLootTween;

	public UITweenController pulseLootTween;

	public UITweenController showWrestlerFightFade;

	public UITweenController hideWrestlerFightFade;

	public AbilityTrayScript[] AbilityTrays;

	public HeroPortraitScript[] HeroPortraits;

	public Image[] LadderPortraits;

	public Transform[] ComboCounter;

	public int MatchCount;

	public bool RandomMatchCount;

	public bool TriggerFlow;

	public float FillBarTickSpeed;

	public ProtoGemEnum ForceGemType;

	/// <summary>
	/// Length in seconds of each particle flight leg. It is also the wait before a landed particle
	/// is destroyed and applied, and the wait before the combo counter appears after a match.
	/// </summary>
	public float FlyTime = 0.5f;

	public float DebugFillAmount = 3f;

	/// <summary>
	/// Added to the pinned icon's stored start position only when player 0 is the pinned one and
	/// has a defensive ability, so the icon sits clear of that player's extra UI.
	/// </summary>
	public Vector3 pinnedIconDefensiveOffset = new Vector3(0f, 91f, 0f);

	/// <summary>
	/// Holds the badges made by SpawnPinnedDamageModifier. They all stay until
	/// DestroyPinnedDamageModifiers runs, which happens when the pinned icon hides.
	/// </summary>
	private List<GameObject> stackedPinnedDamageObjects = new List<GameObject>();	

	public GameObject pinnedIcon;

	public GameObject pinnedIconInfo;

	public GameObject pinnedDamageModifierParent;

	public GameObject pinnedDamagePrefab;

	public Text pinnedMessage;

	public Image pinnedImage;

	public Text pinnedCounter;

	public Text turnCounter;

	public Text pinnedMessage_New;

	public Text pinnedDamageLeft;

	public Vector3 pinnedIconLadderDefensiveOffset = new Vector3(0f, 91f, 0f);

	public GameObject pinnedIcon_Ladder;

	public Image pinnedImage_Ladder;

	public Text pinnedCounter_Ladder;

	public Text turnCounter_Ladder;

	public Text[] TurnCounterBig;

	/// <summary>
	/// Four parallel sets of damage labels. Init empties and hides all of them, and DamageLabels
	/// returns the set that matches the current mode.
	/// </summary>
	public Text[] damageLabels;

	public Text[] damageLabels_PinMeter;
    
	public Text[] damageLabels_HealthBar;

	public Text[] damageLabels_Ladder;

	public UITweenController[] damageTweens;

	public UITweenController[] damageTweens_PinMeter;

	public UITweenController[] damageTweens_HealthBar;

	public UITweenController[] damageTweens_Ladder;

	public Text[] extraTurnLabels;

	public GameObject submissionIcon;

	public Image submissionImage;

	public Text submissionCounter;

	public UITweenController showSubmissionMessageTween;

	public UITweenController hideSubmissionMessageTween;

	private AbilityHelp _abilityHelp;

	public UITweenController opponentSwitchHideTween;

	public UITweenController opponentSwitchShowTween;

	public Text[] opponentSwitchCounters;

	public Button[] opponentTagButtons;

	public UITweenController[] opponentPartnerReadyShowTweens;

	public UITweenController[] opponentPartnerReadyHideTweens;

	public UITweenController playerSwitchHideTween;

	public UITweenController playerSwitchShowTween;

	public Text[] playerSwitchCounters;

	public Button[] playerTagButtons;

	public UITweenController[] playerPartnerReadyShowTweens;

	public UITweenController[] playerPartnerReadyHideTweens;

	public UITweenController[] playerPartnerReadyShowTweensPt2;

	public GameObject ironManHUD;

	public Text[] ironManScores;

	public Text ironManTurnCounter;

	[Space(10f)]
	public Image iconPauseImage;

	public Image iconPauseGlowImage;

	public Image iconInfoImage;

	[Space(10f)]
	public GameObject survivalHUD;

	public Text survivalTurnCounter;

	public Image gemBoardBackgroundImage;

	public Color survivalGemBoardBackgroundColor;

	public GameObject survivalTooltip;

	public Image survivalHUDTransparentBG;

	public Image pinMeterBannedIcon;

	private bool doneFirstInitSurvivalUI;

	[Space(10f)]
	public GameObject gauntletHUD;

	public GameObject[] gauntletOpponentTiles;

	public Image[] gauntletPortraits;

	public UITweenController[] gauntletDefeatedTweens;

	public UITweenController[] gauntletActiveTweens;

	public Sprite gauntletUnknownPortraitSprite;

	public GameObject cageMatchHUD;

	public Text[] cageMatchStateLabels;

	public GameObject iQuitMatchHUD;

	public GameObject hardcoreMatchHUD;

	public Image hardcoreWeaponIcon;

	public Image[] criticalZones;

	public UITweenController[] tugOfWarPinnedTweens;

	public UITweenController tugOfWarPinnedCleanupTween;

	public Image refereeKickoutImage;

	public Sprite refereeKickoutSprite1;

	public Sprite refereeKickoutSprite2;

	public AudioClip[] pinCountSounds;

	public PinMeter pinMeter;

	public AudioClip GemInfoShowSound;

	public AudioClip GemInfoHideSound;

	public AudioClip TagReadySound;

	public AudioClip LootFlySound;

	public float musicFilter;

	public float sfxFilter;

	public float musicLevel;

	public AudioMixer masterMixer;

	public Text SubmissionMessageText;

	public Button pauseButton;

	public Button consumButton;

	public GameObject consumEmptyPrompt;

	public GameObject[] consumTileParents;

	public GameObject consumTilePrefab;

	public GameObject FFBrawlTimerObject;

	public GameObject FFBrawlOverObject;

	public Text FFBrawlTimerText;

	public Text FFBrawlHelpText;

	public GameObject[] TextToFitScale;

	public PlayerType AbilityPopupShowingPlayer;

	/// <summary>
	/// Loot icons earned so far in the health countdown. It is reset to zero by
	/// StartHealthCountdown and counts up through IncrementHealthCountdownLootIconCount.
	/// </summary>
	public int healthCountdownLootIconCount { get; private set; }

	/// <summary>
	/// Seconds left before UpdateSpawnLootGems may launch the next loot icon. It is set to 0.1
	/// after each launch and counted down by the frame time.
	/// </summary>
	private float healthCountdownDelay;

	/// <summary>
	/// Next earned loot icon to send to the board. It trails healthCountdownLootIconCount and
	/// catches up one icon per launch.
	/// </summary>
	private int healthCountdownLootIconIndex;

	/// <summary>
	/// Fly effects still in flight. It goes up only when GenericFlyFX actually starts one and goes
	/// down in the matching done callback, so zero or less means every flight has landed.
	/// </summary>
	private int launchedCount;

	/// <summary>
	/// Set once in Awake from the device's low-end check. It picks the low-res effect container and
	/// the single-prefab burst path.
	/// </summary>
	private bool mUseLowVFX;

	public AbilityHelp abilityHelp
	{
		get { return _abilityHelp; }
	}

	public int PreBattleStarCount
	{
		get { return mPreBattleStarCount; }
	}

	/// <summary>
	/// Quest star count read just before the end-match request. It stays at -1 for PVP,
	/// skipped-server matches, or a quest with no data at the current difficulty.
	/// </summary>
	private int mPreBattleStarCount = -1;

	/// <summary>
	/// Three consumable slots on the HUD. Each tile is created on first use by
	/// PopulateConsumableSlotsOnHud and reused after that.
	/// </summary>
	private ConsumableTileScript[] mConsumableTiles = new ConsumableTileScript[3];

	/// <summary>
	/// First-in, first-out queue of banners. Only the head item is shown, and it is removed after
	/// its tween stops, so banners never overlap.
	/// </summary>
	private List<BannerQueueItem> bannerQueue = new List<BannerQueueItem>();

	private bool inAbilitySequence;

	private bool inSubmissionSequence;

	private bool playingAnimation;

	/// <summary>
	/// Ability whose script ran before its animation. OnStartSubmission plays the held animation
	/// and then clears this field.
	/// </summary>
	private AbilityState animationAbility;

	public bool IsPlayingAnimation
	{
		get {
			return this.playingAnimation;
		}
		set {
			this.playingAnimation = value;
		}
	}

	/// <summary>
	/// Per player, tracks whether a combo counter is showing, so the hide tween plays only once per
	/// show.
	/// </summary>
	private bool[] comboCounterShown = new bool[2];

	/// <summary>
	/// Gem type to display colour. It is filled by InitGemColors and used to tint fly particles,
	/// damage numbers and ability charge images.
	/// </summary>
	private Dictionary<GemType, Color> gemColors = new Dictionary<GemType, Color>();

	/// <summary>
	/// Per player. The gem counter's show tween plays only on the first show after a hide, while
	/// its label refreshes on every call.
	/// </summary>
	private bool[] gemCounterShown = new bool[2];

	/// <summary>
	/// Partner-ready state per opponent label: 0 hidden, 1 shown. The starting value -1 matches
	/// neither, so the first UpdateOpponentSwitchCounter always plays a tween.
	/// </summary>
	private int[] opponentPartnerReadyShown = new int[]
	{
		-1,
			-1
	};

	private int[] playerPartnerReadyShown = new int[]
	{
		-1,
			-1
	};

	/// <summary>
	/// False from the moment a pin count scale tween starts until its done callback, so callers can
	/// wait on IsPinCounterTweenDone.
	/// </summary>
	private bool pinCounterTweenDone = true;

	/// <summary>
	/// Pin or submission gem count shown while particles are still flying.
	/// DestroyAfterDelayAndFillAbility lowers it as each particle lands, and the icon updates set
	/// it back from the player's real count whenever they run without an override.
	/// </summary>
	private int displayPinnedGemCount;

	/// <summary>
	/// Sum of every fill amount applied while the current player was pinned or in submission.
	/// </summary>
	private int pinnedTotalFillAmount;

	public int DisplayPinnedGemCount {
		get {
			return this.displayPinnedGemCount;
		}
		set {
			this.displayPinnedGemCount = value;
		}
	}

	public int PinnedTotalFillAmount {
		get {
			return this.pinnedTotalFillAmount;
		}
		set {
			this.pinnedTotalFillAmount = value;
		}
	}

	private Vector3 origPinnedIconPosition;

	private Vector3 origPinnedIconLadderPosition;

	/// <summary>
	/// HeroPortraits slots used for the user team, set by PopulateHeroHUD. Several methods
	/// dereference it, so it must be set before they run.
	/// </summary>
	private int[] userPortraitIndices;

	private int[] opponentPortraitIndices;

	private int[] accumulatedDamageOrHeal = new int[2];

	/// <summary>
	/// Per player, tracks whether the critical-health tween is showing, so show and hide tweens
	/// play only on a change.
	/// </summary>
	private bool[] healthCriticalShown = new bool[2];

	/// <summary>
	/// Loot icons built by StartHealthCountdown under healthCountdownLootIconParent. The list
	/// positions are the indices used by LaunchFXForLootIcon and UpdateSpawnLootGems.
	/// </summary>
	private List<HealthBarNotchIcon> healthCountdownLootIcons = new List<HealthBarNotchIcon>();

	/// <summary>
	/// True while the pinned icon's show tween has played without a matching hide, which keeps
	/// repeated updates from replaying either tween.
	/// </summary>
	private bool pinnedIconActive;

	/// <summary>
	/// Multiplier applied in FillAbilityMeter before truncation to int. Start sets it to 1.
	/// </summary>
	public float abilityFillAmountScale { get; set; }

	public bool initialized { get; private set; }

	private bool gemInfoShown;

	private bool abilityHelpShown;

	/// <summary>
	/// GemDamageIndicator component on GemDamagePrefab, used as the template cloned for every
	/// floating damage number. It stays null when effects are disabled, and then no gem damage
	/// numbers appear.
	/// </summary>
	private GemDamageIndicator gemDamageIndicator;

	/// <summary>
	/// Every Camera found on the first call of OnStartGame or CalcTargetPosition. It is kept from
	/// then on and never searched again.
	/// </summary>
	private UnityEngine.Object[] activeCameras;

	public bool GemInfoOpen
	{
		get {
			return this.gemInfoShown;
		}
	}

	public bool AbilityHelpOpen
	{
		get {
			return this.abilityHelpShown;
		}
	}

	/// <summary>
	/// Popups to force closed once the match-over pause lock is on. Update retries each one every
	/// frame until SimplePopupController reports it removed.
	/// </summary>
	private List<SimplePopupController.PopupData> popupsToClose = new List<SimplePopupController.PopupData>();

	/// <summary>
	/// Running ability sequence coroutines, kept so StopAllAbilityCoroutines can cancel them when a
	/// victory animation starts.
	/// </summary>
	private List<Coroutine> abilityCoroutines = new List<Coroutine>();

	/// <summary>
	/// Returns null when no quest is active. Otherwise pin meter mode wins over ladder mode, and
	/// the health bar set is the default.
	/// </summary>
	public Text[] DamageLabels {
		get {
			if (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest == null) {
				return null;
			}

			if (Singleton<WPGame>.Instance.IsUsingPinMeter()) {
				return this.damageLabels_PinMeter;
			} else if (Singleton<WPGame>.Instance.IsUsingLadderUI()) {
				return this.damageLabels_Ladder;
			}
			return this.damageLabels_HealthBar;
		}
	}

	// Enables or disables the battle HUD canvas and its scaler
	public void EnableBattleHudCanvas(bool enable)
	{
		this.GetComponent<Canvas>().enabled = enable;
		this.GetComponent<CanvasScaler>().enabled = enable;
	}

	/// <summary>
	/// Sets the active state of every non-null object in TextToFitScale. Init calls it with false.
	/// </summary>
	public void EnableTextToFitScale(bool enable)
	{
		foreach (GameObject go in TextToFitScale) {
			if (go != null) {
				go.SetActive(enable);
			}
		}
	}

	// Loads the VFX container for the device's quality level and takes its prefabs
	void LoadVFXPrefabs(){

		// instantiate and prepare game objects
		GameObject vfxContainer = null;
		GameObject vfxPrefab = null;

		// The high-res container supplies a per-gem-type burst list, and the low-res container
		// supplies one shared burst prefab. If the resource or its component is missing, the
		// values set in the inspector stay in place.
		if (!mUseLowVFX) {
			vfxPrefab = (KFFSingleton<KFFResourceManager>.Instance.LoadResource ("VFX/BattleVFX_HiRez_Container") as GameObject);
			if (vfxPrefab != null)
			{
				// instantiate the container, then get the component, then load the prefabs we get from the container
				vfxContainer = UnityExtensions.InstantiateAsChild(this.gameObject, vfxPrefab);
				// The component is looked up by its type name as a string and then cast, so a
				// component of another type gives null and leaves the fields unchanged.
				BattleVFXContainerScript batleVFXContainerScriptComponent = vfxContainer.GetComponent("BattleVFXContainerScript") as BattleVFXContainerScript;
				if (batleVFXContainerScriptComponent != null) {
					GemMatchFXPrefabList = batleVFXContainerScriptComponent.GemMatch_HiRezPrefabs;
					BlastMatchFXPrefab = batleVFXContainerScriptComponent.Blast_HiRezPrefab;
					FlyFxPrefab = batleVFXContainerScriptComponent.GemFly_HiRezPrefab;
					FlyAddPrefab = batleVFXContainerScriptComponent.GemAdd_HiRezPrefab;
				}
			}
		} else {
			vfxPrefab = (KFFSingleton<KFFResourceManager>.Instance.LoadResource ("VFX/BattleVFX_LowRez_Container") as GameObject);
			if (vfxPrefab != null)
			{
				vfxContainer = UnityExtensions.InstantiateAsChild(this.gameObject, vfxPrefab);
				BattleVFXContainerScript batleVFXContainerScriptComponent = vfxContainer.GetComponent("BattleVFXContainerScript") as BattleVFXContainerScript;
				if (batleVFXContainerScriptComponent != null) {
					GemMatchFXPrefab = batleVFXContainerScriptComponent.GemMatch_LowRezPrefab;
					BlastMatchFXPrefab = batleVFXContainerScriptComponent.Blast_LowRezPrefab;
					FlyFxPrefab = batleVFXContainerScriptComponent.GemFly_LowRezPrefab;
					FlyAddPrefab = batleVFXContainerScriptComponent.GemAdd_LowRezPrefab;
				}
			}
		}
	}

	private void Awake()
	{
		// Quality is chosen once here and is not checked again for this object's lifetime.
		mUseLowVFX = KFFLODManager.IsLowEndDevice();
		LoadVFXPrefabs();

		// Every prefab reference is replaced with the result of FixPrefab. This runs after
		// LoadVFXPrefabs so the references taken from the container are covered too.
		for (int i = 0; i < this.GemMatchFXPrefabList.Length; i++)
		{
			this.GemMatchFXPrefabList[i] = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.GemMatchFXPrefabList[i]) as GameObject);
		}
		for (int i = 0; i < this.BlastMatchFXPrefabList.Length; i++)
		{
			this.BlastMatchFXPrefabList[i] = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.BlastMatchFXPrefabList[i]) as GameObject);
		}
		for (int i = 0; i < this.FlyFxPrefabList.Length; i++)
		{
			this.FlyFxPrefabList[i] = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.FlyFxPrefabList[i]) as GameObject);
		}
		this.GemMatchFXPrefab = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.GemMatchFXPrefab) as GameObject);
		this.FlyFxPrefab = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.FlyFxPrefab) as GameObject);
		this.FlyAddPrefab = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.FlyAddPrefab) as GameObject);
		this.GemDamagePrefab = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.GemDamagePrefab) as GameObject);
		this.AttackFlyFXPrefab = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.AttackFlyFXPrefab) as GameObject);
		this.AttackFinishFXPrefab = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.AttackFinishFXPrefab) as GameObject);
		this.WrestlerDamageIndicatorPrefab = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.WrestlerDamageIndicatorPrefab) as DamageIndicator);
		// Null entries are skipped at each of the three levels: the modifier entry, its prefab
		// group and the prefab list.
		for (int i = 0; i < this.GemModifierTriggerFXList.Length; i++)
		{
			BattleHudController.GemModifierTriggerFXInfo gemModifierTriggerFXInfo = this.GemModifierTriggerFXList[i];
			if (gemModifierTriggerFXInfo != null && gemModifierTriggerFXInfo.prefabs != null)
			{
				for (int j = 0; j < gemModifierTriggerFXInfo.prefabs.Length; j++)
				{
					BattleHudController.GemModifierTriggerFXPrefabInfo gemModifierTriggerFXPrefabInfo = gemModifierTriggerFXInfo.prefabs[j];
					if (gemModifierTriggerFXPrefabInfo != null && gemModifierTriggerFXPrefabInfo.prefabs != null)
					{
						for (int k = 0; k < gemModifierTriggerFXPrefabInfo.prefabs.Length; k++)
						{
							gemModifierTriggerFXPrefabInfo.prefabs[k] = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(gemModifierTriggerFXPrefabInfo.prefabs[k]) as GameObject);
						}
					}
				}
			}
		}
		this.RPSAdvantagePrefab = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.RPSAdvantagePrefab) as GameObject);
		this.RPSAdvantagePrefab_lowres = (KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(this.RPSAdvantagePrefab_lowres) as GameObject);
	}

	private void Start()
	{
		// Cached for the abilityHelp property, which ShowAbilityHelp and ShowGemInfo use.
		this._abilityHelp = Singleton<AbilityHelp>.Instance;
		this.abilityFillAmountScale = 1f;
		// These start positions are the base that the defensive offsets are added to on every
		// pinned or ladder icon update. That only works if they are read before any offset has
		// been applied.
		if (this.pinnedIcon != null)
		{
			this.origPinnedIconPosition = this.pinnedIcon.transform.localPosition;
		}
		if (this.pinnedIcon_Ladder != null)
		{
			this.origPinnedIconLadderPosition = this.pinnedIcon_Ladder.transform.localPosition;
		}
		// Clones one indicator as a child of the board, fills its label with the ten digits and
		// sets both the text and outline colour to fully transparent, so it sits on the board
		// without being seen.
		if (this.GemDamagePrefab != null && !Singleton<WPGame>.Instance.disableFX)
		{
			this.gemDamageIndicator = (this.GemDamagePrefab.GetComponent(typeof(GemDamageIndicator)) as GemDamageIndicator);
			if (this.gemDamageIndicator != null)
			{
				GemDamageIndicator gemDamageIndicator = UnityExtensions.InstantiateAsChild(PZGameBoard.Instance.transform, this.gemDamageIndicator) as GemDamageIndicator;
				if (gemDamageIndicator != null)
				{
					Text label = gemDamageIndicator.label;
					if (label != null)
					{
						label.text = "0123456789";
						Color color = new Color(0f, 0f, 0f, 0f);
						label.color = color;
						if (gemDamageIndicator.outline != null)
						{
							gemDamageIndicator.outline.effectColor = color;
						}
					}
				}
			}
		}

		// OnDestroy removes this again by passing a new delegate for the same method. Delegate
		// equality compares target and method, so the removal matches this one.
		Singleton<BackButtonManager>.Instance.AddBackCall(new Action(this.OnBackButton));
		SetBackgroundForLOD();
	}

	/// <summary>
	/// On low-end devices, finds the background ring by its absolute scene path and disables every
	/// direct child except the one named Ring_Color. Nothing happens if the path is not found.
	/// </summary>
	private void SetBackgroundForLOD()
	{
		if (KFFLODManager.IsLowEndDevice())
		{
			GameObject battleHudBackgroundRing = GameObject.Find("/UI_Battle_HUD/Background_Ring");
			if(battleHudBackgroundRing != null)
			{
				foreach (Transform child in battleHudBackgroundRing.transform)
				{
					if(child.gameObject.name != "Ring_Color")
					{
						child.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	protected override void OnDestroy()
	{
		if (Singleton<BackButtonManager>.HasInstance)
		{
			// Runs only while a BackButtonManager instance still exists, because during teardown
			// it may already be gone.
			Singleton<BackButtonManager>.Instance.RemoveBackCall(new Action(this.OnBackButton));
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Replaces the plain submission image with the visuals of a real board gem. It instantiates
	/// the board's gem prefab under the image, turns it into a black gem with the Submission
	/// modifier, and then strips the modifier component, its effects, its audio sources and the
	/// block component, so only display children stay.
	/// </summary>
	private void SetupSubmissionBlock()
	{
		if (submissionImage != null && PZGameBoard.Instance != null && PZGameBoard.Instance.gemPrefab != null)
		{
			Transform submissionBlockStamp = this.submissionImage.transform;
			GameObject newSubmissionBlock = UnityExtensions.InstantiateAsChild(submissionBlockStamp, PZGameBoard.Instance.gemPrefab.gameObject);

			if (newSubmissionBlock != null)
			{
				PZGameBlock gemComponent = newSubmissionBlock.GetComponent(typeof(PZGameBlock)) as PZGameBlock;
				if (gemComponent != null)
				{
					gemComponent.ChangeGemType (GemType.Black);
					gemComponent.transform.localScale = Vector3.one;
					gemComponent.SaveScale ();
					// The old Image is taken off its canvas's graphic registry before it is
					// destroyed. After that, submissionImage points at the gem's block image,
					// which is what fly targets and sprite updates use from here on.
					UnityEngine.UI.GraphicRegistry.UnregisterGraphicForCanvas ((this.submissionImage).canvas, this.submissionImage);
					UnityEngine.Object.Destroy (this.submissionImage);
					submissionImage = gemComponent.blockImage;
					gemComponent.SetGemModifier (GemModifier.Submission, 0, null, null, 0, true);
					if (gemComponent.submissionModifier != null) {
						UnityEngine.Object.Destroy (gemComponent.submissionModifier);
						gemComponent.submissionModifier = null;
					}
					// Need to destroy the FX objects, this will destroy the particle emitters as well.
					gemComponent.DestroyGemModifierFX ();
					Component[] audioSources = gemComponent.GetComponentsInChildren(typeof(AudioSource), true);
					for (int i = 0; i < audioSources.Length; i++)
					{
						AudioSource obj = audioSources[i] as AudioSource;
						if (obj != null)
						{
							UnityEngine.Object.Destroy(obj);
						}
					}
					UnityEngine.Object.Destroy (gemComponent);
				}
			}
		}
	}

	public void DestroyPauseMenu()
	{
		if (pauseButton != null)
		{
			UnityEngine.Object.Destroy (pauseButton.gameObject);
			pauseButton = null;
		}

		if (Singleton<BattlePauseController>.HasInstance)
		{
			Singleton<BattlePauseController>.Instance.DestroyPauseMenu();
		}
	}

	public void HidePauseMenu()
	{
		if (Singleton<BattlePauseController>.HasInstance)
		{
			Singleton<BattlePauseController>.Instance.HidePauseMenu();
		}
	}

	public void Init()
	{
		SetupSubmissionBlock();
		// Tutorial quests get no pause button or pause menu at all.
		if (WPGame.IsInTutorialQuest()) {
			DestroyPauseMenu ();
		}
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud) {
			this.FFBrawlTimerObject.SetActive(true);
		}

		EnableTextToFitScale(false);
		// All four damage label sets are emptied and hidden here, whichever one DamageLabels will
		// later return.
		for(int i = 0; i < this.damageLabels.Length; i++)
		{
			Text label = this.damageLabels[i];
			if (label != null)
			{
				label.text = string.Empty;
				label.gameObject.SetActive(false);
			}
		}
		for(int i = 0; i < this.damageLabels_PinMeter.Length; i++)
		{
			Text label = this.damageLabels_PinMeter[i];
			if (label != null)
			{
				label.text = string.Empty;
				label.gameObject.SetActive(false);
			}
		}
		for(int i = 0; i < this.damageLabels_HealthBar.Length; i++)
		{
			Text label = this.damageLabels_HealthBar[i];
			if (label != null)
			{
				label.text = string.Empty;
				label.gameObject.SetActive(false);
			}
		}
		for(int i = 0; i < this.damageLabels_Ladder.Length; i++)
		{
			Text label = this.damageLabels_Ladder[i];
			if (label != null)
			{
				label.text = string.Empty;
				label.gameObject.SetActive(false);
			}
		}

		if (this.pinnedMessage != null)
		{
			this.pinnedMessage.gameObject.SetActive(false);
		}
		if (this.pinnedImage != null)
		{
			this.pinnedImage.gameObject.SetActive(false);
		}
		if (this.pinnedCounter != null)
		{
			this.pinnedCounter.gameObject.SetActive(false);
		}

		if (pinMeter != null) {
			pinMeter.Init ();
		}
		// Colour setup runs as a coroutine, so initialized stays false until at least the next
		// frame.
		StartCoroutine(InitGemColors());
	}

	/// <summary>
	/// Maps each gem's block colour to a slot of SharedSpritesHolder.GemColors. Black through
	/// Purple use slots 0 to 5, and Loot and Rainbow share slot 6. Gems with no blank texture path
	/// are skipped, and any other colour stores white.
	/// </summary>
	private IEnumerator InitGemColors()
	{
		int dataCount = GemDataManager.Instance.GetDataCount();
		for (int i = 0; i < dataCount; i++)
		{
			GemData gemData = GemDataManager.Instance.GetData(i);
			if (gemData != null && !string.IsNullOrEmpty(gemData.TexturePath_Blank))
			{
				Color color = Color.white;
				switch (gemData.BlockColor)
				{
				case GemType.Black:
					color = SharedSpritesHolder.Instance.GemColors[0];
					break;
				case GemType.Red:
					color = SharedSpritesHolder.Instance.GemColors[1];
					break;
				case GemType.Blue:
					color = SharedSpritesHolder.Instance.GemColors[2];
					break;
				case GemType.Green:
					color = SharedSpritesHolder.Instance.GemColors[3];
					break;
				case GemType.Yellow:
					color = SharedSpritesHolder.Instance.GemColors[4];
					break;
				case GemType.Purple:
					color = SharedSpritesHolder.Instance.GemColors[5];
					break;
				case GemType.Loot:
					color = SharedSpritesHolder.Instance.GemColors[6];
					break;
				case GemType.Rainbow:
					color = SharedSpritesHolder.Instance.GemColors[6];
					break;
				}
				this.gemColors[gemData.BlockColor] = color;
			}
		}
		// Rainbow always ends up white, overriding the shared slot 6 colour set inside the loop.
		this.gemColors[GemType.Rainbow] = Color.white;
		// Waits one frame before setting initialized, so code that checks it never sees true
		// during the frame Init ran.
		yield return null;
		this.initialized = true;
		yield break;
	}

	public void ShowGameStartTween(EventDelegate.Callback callback)
	{
		this.GameStartBannerTween.PlayWithCallback (callback, true);
	}

	/// <summary>
	/// Player and opponent turn tweens also slide in that side's ability tray.
	/// </summary>
	public void ShowPlayerTurnTween(EventDelegate.Callback callback, bool playSounds = true)
	{
		this.PlayerTurnBannerShow.PlayWithCallback (callback, playSounds);
		this.PlayerAbilityTrayShow.Play();
	}

	public void ShowOpponentTurnTween(EventDelegate.Callback callback)
	{
		this.OpponentTurnBannerShow.PlayWithCallback (callback, true);
		this.OpponentAbilityTrayShow.Play();
	}

	/// <summary>
	/// The callback fires when the pin animation sequence finishes in WrestlerFightController, not
	/// when any banner tween ends.
	/// </summary>
	public void ShowPinnedBannerTween(PlayerState attacker, EventDelegate.Callback callback)
	{
		Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
		TriggerPinnedSequence(attacker);
	}

	public void ShowLadderStateBannerTween(PlayerState attacker, EventDelegate.Callback callback)
	{
		Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
		TriggerLadderSequence(attacker);
	}

	/// <summary>
	/// Unlike the pin and ladder versions, the callback runs right away, before the submission
	/// sequence starts.
	/// </summary>
	public void ShowSubmissionBannerTween(PlayerState attacker, EventDelegate.Callback callback)
	{
		if (callback != null)
		{
			callback();
		}
		TriggerSubmissionSequence(attacker);
	}

	/// <summary>
	/// Closes the HUD overlays for a win: it closes the pause menu, disables superstar popups,
	/// closes the ability popup, hides the pinned icon with the match-over tween, and releases
	/// every submission gem.
	/// </summary>
	private void HideUIWhenWinning()
	{
		if (Singleton<BattlePauseController>.HasInstance)
		{
			Singleton<BattlePauseController>.Instance.HidePauseMenu();
		}

		for (int i = 0; i < this.HeroPortraits.Length; i++)
		{
			if (this.HeroPortraits[i] != null)
			{
				this.HeroPortraits[i].isSSInfoPopupDisabled = true;
				this.HeroPortraits[i].OnCloseSuperstarInfo();
			}
		}

		DestroyPauseMenu();
		AbilityPopupController abilityPopup = Singleton<UIManager>.Instance.TryGetScreen<AbilityPopupController>();
		if (abilityPopup != null)
		{
			abilityPopup.CloseScreen();
		}

		// The match-over hide tween is used here instead of the normal one, and pinnedIconActive
		// is cleared so later icon updates do not play another hide.
		if (this.pinnedIconActive)
		{
			this.pinnedIconActive = false;
			if (this.hidePinnedIconTween_MatchOver != null)
			{
				this.hidePinnedIconTween_MatchOver.Play();
			}
			if (this.pinnedIconInfo != null) {
				this.pinnedIconInfo.SetActive(false);
			}
		}

		if (Singleton<WPGame>.Instance.Players [1].inSubmission)
		{
			Singleton<BattleMessagesController>.Instance.HideOpponentTakingTurn ();
		}

		// Release the submission, UI will let the player know
		List<PZGameBlock> submissionGems = PZGameBoard.Instance.GetModifiedGems(GemModifier.Submission);
		foreach(PZGameBlock submissionblock in submissionGems)
		{
			if(submissionblock != null)
			{
				// A gem is released only when Submission is in modifier slot 0 or slot 1.
				if(submissionblock.GetGemModifier(0) == GemModifier.Submission || submissionblock.GetGemModifier(1) == GemModifier.Submission)
					submissionblock.RemoveSubmissionMod(Singleton<WPGame>.Instance.CurrentPlayer);
			}
		}
	}

	public void ShowYouWinBanner(EventDelegate.Callback callback)
	{
        this.YouWinBannerTween.PlayWithCallback (new EventDelegate.Callback (DestroyPuzzleAfterBanner), true);
        
		// With the health countdown feature on and the tutorial done, hiding the UI is left to
		// StartHealthCountdown.
		if(WPGame.Feature_HealthCountdown_Version < 1 || !Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			HideUIWhenWinning();

			if (Singleton<TutorialController>.Instance.IsFTUEComplete()) {
				Singleton<WrestlerFightCamera>.Instance.StartLootBonus ();
			}
		}
		// The puzzle is destroyed by the banner tween's completion callback, while the victory
		// animation coroutine fires the caller's callback after the animation length minus 0.3
		// seconds. The two are timed separately.
		Singleton<WrestlerFightCamera>.Instance.ExpandBattleCamera();
		StartCoroutine(PlayVictoryAnimation(PlayerType.User, callback));
		Singleton<WrestlerFightCamera>.Instance.StopLootBonus ();
		DestroyPanelsOnPostMatch();
	}

	/// <summary>
	/// Destroys the whole puzzle object and then asks the memory manager to unload assets that are
	/// no longer used.
	/// </summary>
	void DestroyPuzzleAfterBanner(){
        Destroy (PZGame.Instance.gameObject);
        KFFSingleton<KFFMemoryManager>.Instance.UnloadUnusedAssetsCoroutine(string.Empty);
	}

	/// <summary>
	/// Destroys the objects of three singleton panels, then unloads unused assets. This runs right
	/// after a win or loss banner starts.
	/// </summary>
	public void DestroyPanelsOnPostMatch(){
		Destroy(Singleton<AbilityHelp>.Instance.gameObject);
		Destroy(Singleton<BattleInputNotification>.Instance.gameObject);
		Destroy(Singleton<StatusDisplayController>.Instance.gameObject);
		KFFSingleton<KFFMemoryManager>.Instance.UnloadUnusedAssetsCoroutine(string.Empty);
	}

	/// <summary>
	/// Sets up the HUD for the health countdown. It clones the lead user portrait into each
	/// teammate slot, rebuilds the loot icon row, and resets the earned and launched loot indices.
	/// </summary>
	public void StartHealthCountdown()
	{
		if(WPGame.Feature_HealthCountdown_Version >= 1 && Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			HideUIWhenWinning();
		}

		if(HeroPortraits[0] != null)
		{
			HeroPortraits[0].SetupNotches();
		}
		
		// Show portrait for each player on team in winner's team
		int num = userPortraitIndices.Length;
		// User portraits sit at even slots. For a team of 3, slots 2 and 4 are rebuilt as clones
		// of slot 0, each keeping the name of the object it replaces.
		if(num > 1)
		{
			WPGame wpgame = Singleton<WPGame>.Instance;
			int k = 0;
			for (int j = 2; j < num*2; j+=2)
			{
				if (j >= 0 && j < this.HeroPortraits.Length)
				{			
					string name = string.Empty;
					if (this.HeroPortraits[j] != null)
					{
						name = this.HeroPortraits[j].gameObject.name;
						Destroy(this.HeroPortraits[j].gameObject);
						this.HeroPortraits[j] = null;
					}
				
					if (this.HeroPortraits[0] != null)
					{
						// The lead portrait's HP label is pointed at the pin meter's first HP
						// label before cloning, so each clone copies that reference.
						this.HeroPortraits[0].HeroHP = PinMeter.Instance.hpLabels[0];			
						this.HeroPortraits[j] = (UnityExtensions.InstantiateAsChild(this.HeroPortraits[0].transform.parent, this.HeroPortraits[0]) as HeroPortraitScript);
					}

					if (this.HeroPortraits[j] != null)
					{						
						// Skip the current player when initializing other portraits
						if(k == wpgame.currentPlayerIndex)
							k++;
						
						// k walks UserPlayers and skips the current player. With
						// currentPlayerIndex 1, slot 2 gets player 0 and slot 4 gets player 2. A
						// clone is passed k != 0 as Init's second argument.
						this.HeroPortraits[j].gameObject.name = name;
						
						// Offset the portrait by the HUD width
						Vector3 localPosition = this.HeroPortraits[j].transform.localPosition;
						// Moves the clone right by the HUD rect width minus 300. A width of 1100
						// moves it by 800.
						RectTransform rect = base.GetComponent<Transform>() as RectTransform;
						float width = rect.GetWidth();
						float xdiff = width-300f;
						localPosition.x += xdiff;
						
						this.HeroPortraits[j].transform.localPosition = localPosition;
						this.HeroPortraits[j].Init((int)wpgame.UserPlayers[k].allPlayersIndex, k != 0);
						this.HeroPortraits[j].gameObject.SetActive(true);
						this.HeroPortraits[j].highlightFrame.gameObject.SetActive(false);
						
						if(this.HeroPortraits[j].HeroHP != null)
						{
							this.HeroPortraits[j].HeroHP.text = wpgame.UserPlayers[k].HP.ToString();
						}
						
						this.HeroPortraits[j].SetupNotches();
						k++;
					}
				}
			}
		}


		// Icons left from an earlier countdown are destroyed before the row is rebuilt.
		for(int i = 0, size = healthCountdownLootIcons.Count; i < size; ++i)
		{
			if (healthCountdownLootIcons[i] != null)
			{
				Destroy(healthCountdownLootIcons[i].gameObject);
			}
		}
		healthCountdownLootIcons.Clear();

		if(healthCountdownLootIconPrefab != null && healthCountdownLootIconParent != null)
		{
			// The row holds the maximum loot gem count, and only the first icon gets true as
			// Init's last argument.
			int count = WPGame.GetHealthCountdownMaxLootGemCount();
			for (int k = 0;k < count; k++)
			{
				HealthBarNotchIcon iconScript = UnityExtensions.InstantiateAsChild(healthCountdownLootIconParent, healthCountdownLootIconPrefab) as HealthBarNotchIcon;
				if(iconScript != null)
				{
					bool start = (k == 0);
					iconScript.Init(false, false, false, false, null, start);

					healthCountdownLootIcons.Add(iconScript);
				}
			}
		}

		healthCountdownLootIconCount = 0;
		healthCountdownLootIconIndex = 0;


		if(healthCountdownTween != null)
		{
			healthCountdownTween.Play();
		}

		Singleton<WrestlerFightCamera>.Instance.StartLootBonus();
	}

	/// <summary>
	/// Hides each user portrait at the even slots 0, 2, 4 and so on, one per user player, and then
	/// plays the countdown done tween.
	/// </summary>
	public void EndHealthCountdown()
	{
		for (int j = 0, size = Singleton<WPGame>.Instance.UserPlayers.Length;j < size; j++)
		{
			HideHealthBar(j*2);
		}

		if(healthCountdownDoneTween != null)
		{
			healthCountdownDoneTween.Play();
		}
	}
		
    /// <summary>
    /// The int form of Random.Range excludes its upper bound, so with 4 variations this picks 1, 2
    /// or 3.
    /// </summary>
    private void PlayVictoryAnimation()
    {
        int num = UnityEngine.Random.Range(1, Singleton<WrestlerFightController>.Instance.VictoryVariationCount);
        Singleton<WrestlerFightController>.Instance.StartVictoryAnimation(PlayerType.User, num);
        StopAllAbilityCoroutines();
    }

    /// <summary>
    /// Starts the victory animation for the given side and cancels any running ability sequences so
    /// their callbacks cannot start more moves.
    /// </summary>
    private IEnumerator PlayVictoryAnimation(PlayerType playerType, EventDelegate.Callback callback)
	{
		int num = UnityEngine.Random.Range(1, Singleton<WrestlerFightController>.Instance.VictoryVariationCount);
		Singleton<WrestlerFightController>.Instance.StartVictoryAnimation(playerType, num);
		StopAllAbilityCoroutines();
		float lengthOffset = 0.300f; // Small hold before the post-match flow continues
		float length;
        Singleton<WrestlerFightController>.Instance.GetVictoryAnimLength(out length);

		// The callback fires 0.3 seconds before the victory animation ends, by the length
		// WrestlerFightController reports.
		yield return new WaitForSeconds (length - lengthOffset);
		if (callback != null) 
		{	
			callback();
		}
		yield break;
	}

	/// <summary>
	/// On a loss, the camera flips and the opponent plays the victory animation. Unlike a win, the
	/// submission gems are not released.
	/// </summary>
	public void ShowYouLoseBanner(EventDelegate.Callback callback)
	{
		// Hide battle HUD
		if (Singleton<BattlePauseController>.HasInstance)
		{
			Singleton<BattlePauseController>.Instance.HidePauseMenu();
		}
		Singleton<BattleMessagesController>.Instance.ShowOpponentTurnBanner (false);

		for (int i = 0; i < this.HeroPortraits.Length; i++)
		{
			if (this.HeroPortraits[i] != null)
			{
				this.HeroPortraits[i].isSSInfoPopupDisabled = true;
				this.HeroPortraits[i].OnCloseSuperstarInfo();
			}
		}

		DestroyPauseMenu();
		Singleton<AbilityHelp>.Instance.Hide();
		AbilityPopupController abilityPopup = Singleton<UIManager>.Instance.TryGetScreen<AbilityPopupController>();
		if (abilityPopup != null)
		{
			abilityPopup.CloseScreen();
		}

		if (this.pinnedIconActive)
		{
			this.pinnedIconActive = false;
			if (this.hidePinnedIconTween_MatchOver != null)
			{
				this.hidePinnedIconTween_MatchOver.Play();
			}
		}

		this.YouLoseBannerTween.PlayWithCallback(new EventDelegate.Callback(DestroyPuzzleAfterBanner), true);
       
		Singleton<WrestlerFightController>.Instance.FlipCamera(true);
		Singleton<WrestlerFightCamera>.Instance.ExpandBattleCamera();
		StartCoroutine(PlayVictoryAnimation(PlayerType.Opponent, callback));
		DestroyPanelsOnPostMatch();
	}
		
	/// <summary>
	/// Stores both portrait index arrays, destroys every portrait slot that neither array names,
	/// and starts the rest in team order before refreshing every mode-specific HUD.
	/// </summary>
	public void PopulateHeroHUD(int[] userportraitindices, int[] opponentportraitindices)
	{
		this.userPortraitIndices = userportraitindices;
		this.opponentPortraitIndices = opponentportraitindices;

		List<int> validPortraitIndices = new List<int>();
		validPortraitIndices.AddRange(this.userPortraitIndices);
		validPortraitIndices.AddRange(opponentportraitindices);

		// A slot destroyed here keeps a reference to a destroyed object in HeroPortraits. Later
		// loops skip it through Unity's null comparison.
		for (int i = 0; i < this.HeroPortraits.Length; i++)
		{
			if (this.HeroPortraits[i] != null && !validPortraitIndices.Contains(i))
			{
				Destroy(this.HeroPortraits[i].gameObject);
			}
		}

		WPGame wpgame = Singleton<WPGame>.Instance;
		
		// k counts only slots that are valid, so the n-th valid slot shows the n-th team member. A
		// slot out of range does not use up a player. Every player after the first is passed true
		// as the secondary flag.
		int k = 0;
		foreach (int i in this.userPortraitIndices)
		{
			if (i >= 0 && i < this.HeroPortraits.Length && this.HeroPortraits[i] != null)
			{
				this.HeroPortraits[i].Init((int)wpgame.UserPlayers[k].allPlayersIndex, k != 0);
				this.HeroPortraits[i].gameObject.SetActive(true);
				k++;
			}
		}

		k = 0;
		foreach (int i in this.opponentPortraitIndices)
		{
			if (i >= 0 && i < this.HeroPortraits.Length && this.HeroPortraits[i] != null)
			{
				this.HeroPortraits[i].Init((int)wpgame.OpponentPlayers[k].allPlayersIndex, k != 0);
				this.HeroPortraits[i].gameObject.SetActive(true);
				k++;
			}
		}

		// These refreshes run after the portraits exist, because the ladder portraits copy sprites
		// from them.
		UpdatePinnedIcon();
		UpdateOpponentSwitchCounter();
		UpdatePlayerSwitchCounter();
		UpdateLadderPortraits();

		UpdateIronManHUD();
		UpdateSurvivalHUD();
		UpdateCageMatchHUD();
		UpdateIQuitMatchHUD();
		UpdateHardcoreMatchHUD();
		UpdateStipulationHUD();
	}

	private void Update()
	{
		// Pressing T only sets TriggerFlow to true.
		if (Input.GetKeyDown(KeyCode.T))
		{
			TriggerFlow = true;
		}
		this.UpdateBannerQueue();

		UpdateBrawlTimer();

        // While the match-over pause lock is on, the pause menu is forced closed every frame and
        // any waiting popups are removed.
        if (Singleton<WPGame>.Instance.matchOverPauseLock == true) {
			if (Singleton<BattlePauseController>.HasInstance) {
				Singleton<BattlePauseController>.Instance.ClosePauseMenu ();
			}
			int popupSize = popupsToClose.Count;
			// Walks backward so RemoveAt does not shift entries that have not been visited yet.
			for (int i = popupSize - 1; i >= 0; i--)
			{
				if (Singleton<SimplePopupController>.Instance.RemovePopup (popupsToClose[i]))
				{
					popupsToClose.RemoveAt (i);
				}
			}
		}
	}

	/// <summary>
	/// Updates the faction feud timer label every frame while its object is active. Once no time is
	/// left, it switches to the localized ended text in red.
	/// </summary>
	void UpdateBrawlTimer()
	{
		if (!FFBrawlTimerObject.activeSelf)
		{
			return;
		}

		if (Singleton<FactionFeudManager>.Instance == null || Singleton<FactionFeudManager>.Instance.curFactionFeud == null)
		{
			return;
		}

		double TimeLeft = Singleton<FactionFeudManager>.Instance.warTimeLeftInFeud;
		if (TimeLeft > 0)
		{
			FFBrawlTimerText.text = Singleton<FactionFeudManager>.Instance.warTimeLeftInFeudInString;
		}
		else
		{
			FFBrawlTimerText.text = KFFLocalization.Get("!!ENDED");
			FFBrawlTimerText.color = Color.red;

			FFBrawlHelpText.text = KFFLocalization.Get("!!FF_BRAWL_TIMER_HELP_ENDED");
		}
	}

	/// <summary>
	/// Registers a popup for Update to close once the match-over pause lock is set.
	/// </summary>
	public void ClosePopupWhenMatchOver (SimplePopupController.PopupData popupData)
	{
		popupsToClose.Add (popupData);
	}

	public void TriggerMatchEffect(GemMatch gemMatch, bool effectsOnly, PZGameBlock.DestroyType destroyType, GemMatch gemMatchOverride = null)
	{
		StartCoroutine (TriggerMatchEffectFlow (gemMatch, effectsOnly, destroyType, gemMatchOverride));
	}

	/// <summary>
	/// Runs one gem match's effects: cell bursts start in their own staggered coroutine, and one
	/// frame later a SpawnMatchFX coroutine starts for each gem type and each of that type's fly
	/// targets.
	/// </summary>
	private IEnumerator TriggerMatchEffectFlow(GemMatch gemMatch, bool effectsOnly, PZGameBlock.DestroyType destroyType, GemMatch gemMatchOverride)
	{
		PZGameGridCell[] gridCells = gemMatch.matches.ToArray();
		StartCoroutine (GemMatchFXCoroutine (gridCells, destroyType));

		yield return null;

		List<GameObject> flyObjects = new List<GameObject>();

		List<GemType> uniqueGemTypes = gemMatch.GetUniqueGemTypes();

		PlayerState player = Singleton<WPGame>.Instance.CurrentPlayer;

		for (int i = 0; i < uniqueGemTypes.Count; ++i)
		{
			GemType gemType = uniqueGemTypes[i];
			// Rainbow gems fly only when an override match is supplied.
			if (gemType == GemType.Rainbow && gemMatchOverride == null)
				continue;
			// During a submission, only gem types that match the pinned colour fly. Other colours
			// still burst but feed nothing.
			if (player != null && player.inSubmission && !PZGameBlock.DoBlockColorsMatch(gemType, player.pinnedGemType, PZGameBlock.BlockColorMatchType.MatchAny))
				continue;
			List<Component> flyTargets = FindFlyTargets(gemType);
			int num4 = 0;
			foreach (Component current in flyTargets)
			{
				// Only the first target of each type shows damage numbers. A second target would
				// add the same damage again to the same per-block label.
				StartCoroutine(SpawnMatchFX(gemMatch, gemType, flyObjects, current, effectsOnly, null, (num4 == 0), gemMatchOverride));
				num4++;
			}
		}

		// The combo counter waits one flight time so it appears as the first particles land.
		yield return new WaitForSeconds(FlyTime);

		ShowComboCounter((int)Singleton<WPGame>.Instance.CurrentPlayer.Type, Singleton<WPGame>.Instance.GetComboCount());
	}

	/// <summary>
	/// Spawns the burst on each occupied cell with a 0.05 second gap, so a match of 5 takes about
	/// 0.25 seconds to finish bursting.
	/// </summary>
	private IEnumerator GemMatchFXCoroutine(PZGameGridCell[] gridCells, PZGameBlock.DestroyType destroyType)
	{
		foreach (PZGameGridCell gridCell in gridCells)
		{
			if (gridCell != null && gridCell.block != null)
			{
				InstantiateGemMatchFX (gridCell, destroyType);

				yield return new WaitForSeconds (0.05f);
			}
		}
	}

	/// <summary>
	/// Handles one gem type of a match toward one target. It shows the floating damage numbers,
	/// chooses the loot slot, filters out gems that may not fly, and starts a flight for each gem
	/// that is left, 0.05 seconds apart.
	/// </summary>
	private IEnumerator SpawnMatchFX(GemMatch gemMatch, GemType matchGemType, List<GameObject> flyObjects, Component target, bool effectsOnly, Transform originOverride, bool showGemDamage, GemMatch gemMatchOverride)
	{
		PlayerState playerState = Singleton<WPGame>.Instance.CurrentPlayer;
		// A move tile target becomes the current player's portrait for the first leg. MoveFlyFX
		// then flies the particle on from there to the tile.
		MoveTileScript abilityTile = (target as MoveTileScript);
		if (abilityTile != null)
		{
			target = this.HeroPortraits[(int)playerState.Type];
		}
		LootGemIcon lootGemIcon = target as LootGemIcon;

		List<int> gemIndices = gemMatch.GetGemIndices (matchGemType);
		// Taken once, so the pinned state at the start of the match decides every gem in this
		// batch.
		bool isPinnedOrSubmission = (playerState.pinned || playerState.inSubmission);

		for (int i=0; i<gemIndices.Count; ++i)
		{
			int index = gemIndices[i];
			PZGameGridCell gameGridCell = gemMatch.matches[index];

            int gemInstanceID = gemMatch.GetBlockInstanceID(index);

			if (lootGemIcon != null)
			{
				GemType gemType = gemMatch.GetGemType (index);
				// A loot gem, or a multi-colour gem that is part of the original match alongside
				// loot, flies to the next unfilled loot slot. That is allowed only when the player
				// is neither pinned nor in submission, or during the health countdown loot
				// cascade. With 2 destroyed and a multiplier of 2, the gem goes to slot 2 and the
				// count becomes 4.
				if ((gemType == GemType.Loot || (PZGameBlock.CanMatchMultipleColors (gemType) && gemMatch.ContainsGemType (GemType.Loot) && index < gemMatch.origMatchCount)) && (!isPinnedOrSubmission || Singleton<WPGame>.Instance.GetCurrentGameState () == GameState.HealthCountdown_LootCascade))
				{
					// Get next unfilled loot gem slot by tracking the loot gem target count
					target = Singleton<LootGemCounter>.Instance.GetNextLootGemTarget((int)Singleton<WPGame>.Instance.Teams[0].destroyedLootGemCount);

					WPGame.TeamInfo teamInfo = Singleton<WPGame>.Instance.Teams[0];
					teamInfo.destroyedLootGemCount +=  gemMatch.GetMultiplier(index);
				}
				else
				{
					// Don't fly the loot gem
					target = null;
				}
			}
			
			// A null target means a loot icon gem that may not fly. It gets no number and no
			// particle.
			if(target == null)
			{
				continue;
			}
            
			int gemDamage = 0;
			if (showGemDamage && this.gemDamageIndicator != null && gameGridCell != null)
			{
				// Ladder UI runs two passes, damage and then healing, and skips a pass whose
				// amount is 0. Other modes show damage only.
				int counter = (Singleton<WPGame>.Instance.IsUsingLadderUI()) ? 2 : 1;
				for(int i2 = 0; i2 < counter; ++i2)
				{
					// The indicator name is the template name plus the block's instance ID, so
					// both passes and repeated calls for the same block find the same indicator
					// and add to it.
					string indicatorObjName = this.gemDamageIndicator.gameObject.name + gemInstanceID.ToString();
					int damageOrHealAmount = (i2 == 1) ? PZGameBlock.CalculateHealing(playerState, gemMatch, index, gemMatchOverride) : PZGameBlock.CalculateDamage(playerState, gemMatch, index, gemMatchOverride);
					if (i2 == 0)
					{
						gemDamage = damageOrHealAmount;
					}
					if(!(Singleton<WPGame>.Instance.IsUsingLadderUI() && damageOrHealAmount == 0))
					{
						GemDamageIndicator gemDamageIndicator = gameGridCell.FindGemDamageIndicator (indicatorObjName);
						bool found = gemDamageIndicator != null;	
						if (gemDamageIndicator == null)
						{
							gemDamageIndicator = (UnityExtensions.InstantiateAsChild (gameGridCell.transform.parent, this.gemDamageIndicator) as GemDamageIndicator);
							if (gemDamageIndicator != null)
							{
								gemDamageIndicator.gameObject.name = indicatorObjName;
								gameGridCell.AddGemDamageIndicator (gemDamageIndicator);
							}
						}

						if (gemDamageIndicator != null)
						{
							gemDamageIndicator.transform.position = ((!(originOverride != null)) ? gameGridCell.transform.position : originOverride.transform.position);
							Text label = gemDamageIndicator.label;
							if (label != null)
							{	
								int prevDamageAmount = 0;
								// The reused label's text is parsed and the new amount added: "12"
								// plus 5 gives "17". Text that cannot be parsed counts as 0.
								if (found)
								{
									try
									{
										int amount = int.Parse (label.text);
										prevDamageAmount += amount;
									}
									catch (Exception)
									{

									}
								}
								prevDamageAmount += damageOrHealAmount;
								label.text = prevDamageAmount.ToString();

								GemType gemType = (gemMatch.GetGemType (index));
								// Only gem types that have a colour entry recolour the label.
								// Others keep the template's transparent colour from Start.
								if (gemColors.ContainsKey (gemType))
								{
									label.color = gemColors [gemType];
									Outline outline = gemDamageIndicator.outline;
									if (outline != null)
									{
										// When the outline colour equals the new label colour,
										// each outline channel becomes 255 minus itself.
										if (outline.effectColor == gemColors [gemType])
										{
											Color effectColor = outline.effectColor;
											effectColor.r = 255f - effectColor.r;
											effectColor.g = 255f - effectColor.g;
											effectColor.b = 255f - effectColor.b;
											outline.effectColor = effectColor;
										}
									}
								}
							}
						}
					}
				}
			}
			// The controller itself is the placeholder target when no tray tile matches the
			// colour. Such gems get damage numbers but no particle.
			if (target == this)
			{
				continue;
			}

			// During a submission, a gem flies only if it has the pinned colour and carries the
			// Submission modifier.
			if(playerState != null && playerState.inSubmission && gameGridCell != null && gameGridCell.block != null && (!PZGameBlock.DoBlockColorsMatch(gameGridCell.block.gemType, playerState.pinnedGemType, PZGameBlock.BlockColorMatchType.MatchAny) || gameGridCell.block.gemModifier != GemModifier.Submission))
			{
				continue;
			}

			// A free player flies only gems that can charge an ability, a pinned or submitting
			// player only gems that can break the pin, and gems with a counter of zero or less
			// never fly.
			if (gameGridCell.block != null && ((!isPinnedOrSubmission && !gameGridCell.block.CanChargeAbility()) || (isPinnedOrSubmission && !gameGridCell.block.CanBreakPin())))
			{
				continue;
			}

			if (gameGridCell.block != null && gameGridCell.block.Counter <= 0)
			{
				continue;
			}
			// The start point is the override if one is given, otherwise the block, otherwise the
			// cell.
			Vector3 startPosition = (!(originOverride != null)) ? ((!(gameGridCell.block == null)) ? gameGridCell.block.transform.position : gameGridCell.transform.position) : originOverride.transform.position;
			// Pinned players fill by damage, others by ability fill amount
			int fillAmount = (!playerState.pinned) ?
				CalcAbilityFillAmount(index, gemMatch, matchGemType)
				: gemDamage;
			// With effects disabled no particle exists, but the null is still passed on, so the
			// timed fill in MoveFlyFX and DestroyAfterDelayAndFillAbility still happens.
			GameObject flyObj = ((!Singleton<WPGame>.Instance.disableFX) ? UnityExtensions.InstantiateAsChild(Singleton<ParticleCanvasController>.Instance.transform, this.FlyFxPrefab) : null);
			if (flyObj != null)
			{
				flyObj.transform.position = startPosition;
			}
			flyObjects.Add(flyObj);

			SetGemColor(flyObj, matchGemType);

			// A pinned player's fill amount is the gem's damage from the first number pass. That
			// damage is 0 when numbers were not shown for this target or the indicator template is
			// missing.
			StartCoroutine(MoveFlyFX(flyObj, gemMatch, matchGemType, target, effectsOnly, startPosition, flyObjects, fillAmount, gemMatch.GetMultiplier(index), abilityTile, i, null, null));
			yield return new WaitForSeconds(0.05f);

		}
	}

	/// <summary>
	/// Finds the world point a particle should fly to: the fill bar of an ability tile, the target
	/// graphic of a button, or the target's own transform. For a RectTransform, the centre of its
	/// rect is used.
	/// </summary>
	public Vector3 CalcTargetPosition(Component target, GameObject flyObj)
	{
		Transform gameObjectTransform;
		// An ability tile with no fill bar falls through to the button check and then to the plain
		// transform.
		AbilityFillTileScript abilityFillTile = target as AbilityFillTileScript;
		if (abilityFillTile != null && abilityFillTile.FillBar != null)
		{
			gameObjectTransform = abilityFillTile.FillBar.transform;
		}
		else
		{
			Button button = target as Button;
			if (button != null && button.targetGraphic != null)
			{
				gameObjectTransform = button.targetGraphic.transform;	
			}
			else
			{
				gameObjectTransform = target.transform;
			}
		}

		Vector3 targetPosition;
		RectTransform rectTransform = gameObjectTransform as RectTransform;
		if (rectTransform != null)
		{
			targetPosition = rectTransform.TransformPoint (rectTransform.rect.center);
		}
		else
		{
			targetPosition = gameObjectTransform.position;
		}

		// If the target and the particle are drawn by different cameras, the point is projected to
		// the screen by the target's camera and back into the world by the particle's camera, so
		// the particle ends up over the target on screen.
		if (flyObj != null)
		{
			if (this.activeCameras == null)
			{
				this.activeCameras = UnityEngine.Object.FindObjectsOfType (typeof(Camera));
			}
			Camera camera = KFFUtils.FindCameraForLayer (gameObjectTransform.gameObject.layer, this.activeCameras);
			Camera camera2 = KFFUtils.FindCameraForLayer (flyObj.layer, this.activeCameras);
			if (camera != null && camera2 != null && camera != camera2)
			{
				targetPosition = camera.WorldToScreenPoint (targetPosition);
				targetPosition = camera2.ScreenToWorldPoint (targetPosition);
			}
		}

		return targetPosition;
	}

	/// <summary>
	/// Caches every camera at game start so CalcTargetPosition does not have to search during
	/// matches.
	/// </summary>
	public void OnStartGame() {
		if (this.activeCameras == null)
		{
			this.activeCameras = UnityEngine.Object.FindObjectsOfType (typeof(Camera));
		}
	}

	/// <summary>
	/// Moves one particle along a three-point iTween path with exponential ease-in. For a move tile
	/// target, it waits and then starts a second leg. Otherwise it decides whether landing should
	/// feed a meter and hands off to DestroyAfterDelayAndFillAbility.
	/// </summary>
	private IEnumerator MoveFlyFX(GameObject flyObj, GemMatch gemMatch, GemType matchGemType, Component target, bool effectsOnly, Vector3 startPos, List<GameObject> flyObjects, int fillAmount, int multiplier, MoveTileScript abilityTile, int index, Action<PlayerState, object, Transform> doneCallback = null, object doneCallbackParam = null)
	{
		PlayerState playerState = Singleton<WPGame>.Instance.CurrentPlayer;

		Vector3 targetPosition = CalcTargetPosition(target, flyObj);

		if(flyObj != null)
		{
			// Path is start, midpoint, end.
			Vector3[] path = new Vector3[3]
			{
				startPos,
				Vector3.Lerp (startPos, targetPosition, 0.5f),
				targetPosition
			};
			// The middle point's x is pulled 30 percent back toward the start. From x 0 to x 10
			// the midpoint x goes from 5 to 1.5, which curves the path.
			path[1].x = Mathf.Lerp (path[0].x, path[1].x, 0.3f);
			iTween.MoveTo(flyObj, iTween.Hash(new object[]
				{
					"path",
					path,
					"time",
					FlyTime,
					"easetype",
					iTween.EaseType.easeInExpo
				}));
		}

		// The wait is skipped when the player cannot break the pin, so the second leg starts in
		// the same frame.
		if (abilityTile != null && playerState.cantBreakPin == false) {
			// By waiting in this co-routine, we can play the next move from the queue
			yield return new WaitForSeconds(FlyTime);
		}

		// Second leg: it starts from the portrait's position and goes to the move tile, passing
		// null as the tile, so this branch does not run again.
		if (abilityTile != null) {
			target = HeroPortraits[(int)playerState.Type];
			StartCoroutine(MoveFlyFX(flyObj, gemMatch, matchGemType, abilityTile, effectsOnly, CalcTargetPosition(target, flyObj), flyObjects, fillAmount, multiplier, null, index, doneCallback, doneCallbackParam));
		} else {
			bool fillAbility = false;
			// This is needed to know when to hide or display the small vfx counter
			if (!playerState.pinned && target as AbilityFillTileScript != null) {
				fillAbility = true;
			} else if (playerState.pinned) {
				if (target == pinnedImage || target == pinnedImage_Ladder || target == pinnedDamageLeft) {
					fillAbility = true;
				}
			} else if (playerState.inSubmission) {
				if (target == submissionImage) {
					fillAbility = true;
				}
			} else if ((target as PartnerAbilityIcon) != null) {
				fillAbility = true;
			}
			// DestroyAfterDelayAndFillAbility reads the player state again after the delay, while
			// the filled flag was decided with the state at launch.
			StartCoroutine(DestroyAfterDelayAndFillAbility (FlyTime, flyObj, targetPosition, gemMatch, matchGemType, target, effectsOnly, fillAbility, fillAmount, multiplier, index, doneCallback, doneCallbackParam));
		}
	}

	/// <summary>
	/// Destroys the particle after the delay and applies its effect: pin countdown while pinned or
	/// in submission, an ability meter for tray tiles, direct meter fills for partner icons, and
	/// the displayed loot count for loot icons. It then invokes the optional done callback.
	/// </summary>
	private IEnumerator DestroyAfterDelayAndFillAbility(float delay, GameObject flyObj, Vector3 endPos, GemMatch gemMatch, GemType matchGemType, Component target, bool effectsOnly, bool fillAbility, int fillAmount, int multiplier, int index, Action<PlayerState, object, Transform> doneCallback = null, object doneCallbackParam = null)
	{
		PlayerState playerState = Singleton<WPGame>.Instance.CurrentPlayer;
		yield return new WaitForSeconds(delay);
		
		UnityEngine.Object.Destroy(flyObj);

		// The landing burst plays only for the first gem of the batch (index 0), and only when
		// something is added or the player is pinned or in submission.
		if (fillAmount > 0 || playerState.pinned || playerState.inSubmission)
		{
			if (!Singleton<WPGame>.Instance.disableFX && index == 0 && target != null)
			{
				// The burst colour comes from the gem type's position in the GemType enum, read
				// from FX_Color_List.
				int index2 = Array.IndexOf(Enum.GetValues(typeof(GemType)), matchGemType);

				GameObject flyAddObj = UnityExtensions.InstantiateAsChild(target.transform, this.FlyAddPrefab);
				flyAddObj.transform.position = endPos;

				SetVFXColor(flyAddObj, index2);
			}
		}
		if (fillAbility)
		{

			// This pin branch looks at the current player at landing time, not the state captured
			// before the delay.
			if (Singleton<WPGame>.Instance.CurrentPlayer.pinned ||
					Singleton<WPGame>.Instance.CurrentPlayer.inSubmission)
			{
				this.pinnedTotalFillAmount += fillAmount;
				if (this.displayPinnedGemCount > 0)
				{
					this.displayPinnedGemCount -= fillAmount;
					// The shown count never drops below 0, or below 1 when the player cannot break
					// the pin. With 3 shown and a fill of 5, it drops to 0 or 1.
					int index3 = (!playerState.cantBreakPin) ? 0 : 1;
					if (this.displayPinnedGemCount < index3)
					{
						this.displayPinnedGemCount = index3;
					}
					UpdatePinnedIcon(this.displayPinnedGemCount);
				}
			}
			else
			{
				// Tray tiles fill through FillAbilityMeter, so scaling, clamping and the charge
				// tweens all apply.
				AbilityFillTileScript abilityTile = target as AbilityFillTileScript;
				if (abilityTile != null)
				{
					AbilityState moveData = Singleton<WPGame>.Instance.GetAbilityState(abilityTile.Slot);
					this.FillAbilityMeter(moveData, fillAmount, effectsOnly, matchGemType, false);
				}
				else
				{
					// Partner icons skip FillAbilityMeter and fill every one of the owner's
					// abilities whose colour matches, with no scale and no tile tweens. Nothing is
					// filled when effectsOnly is set.
					PartnerAbilityIcon partnerAbilityIcon = target as PartnerAbilityIcon;
					if (partnerAbilityIcon != null && !effectsOnly)
					{
						HeroPortraitScript ownerPlayerHeroPortraitScript = partnerAbilityIcon.heroPortraitScript;
						if (ownerPlayerHeroPortraitScript != null)
						{
							List<AbilityState> moveDatas = Singleton<WPGame>.Instance.AllPlayers[ownerPlayerHeroPortraitScript.allPlayersIndex].AbilitySet.FindAll(delegate (AbilityState a)
							{
								return a != null && a.Item != null && a.Item.Form != null && a.Item.Form.CType == matchGemType;
							});

							foreach (AbilityState md in moveDatas)
							{
								md.FillAbilityMeter(fillAmount);
							}
						}
					}
				}
			}
		}
		
		// Raises the displayed loot count of the current player's team by the gem's multiplier.
		// The destroyed count was already raised at launch in SpawnMatchFX.
		if (target as LootGemIcon != null)
		{
			WPGame.TeamInfo teamInfo = Singleton<WPGame>.Instance.Teams[Singleton<WPGame>.Instance.CurrentPlayer.Type.IntValue];
			teamInfo.displayedLootGemCount += multiplier;
		}
		// The callback receives the player captured before the delay and the target transform, or
		// null if the target is gone.
		if (doneCallback != null)
		{
			doneCallback(playerState, doneCallbackParam, (!(target == null)) ? target.transform : null);
		}
		yield break;
	}

	/// <summary>
	/// Returns the first cell of the given type in match order that holds a non-rainbow block with
	/// a counter above zero, or null if there is none.
	/// </summary>
	private PZGameGridCell GetMainGemInMatch(GemMatch gemMatch, GemType matchGemType)
	{
		List<int> gemIndices = gemMatch.GetGemIndices (matchGemType);
		foreach (int index in gemIndices)
		{
			PZGameGridCell testGridCell = gemMatch.matches [index];
			if (testGridCell != null && testGridCell.block != null)
			{
				if (testGridCell.block.gemType != GemType.Rainbow && testGridCell.block.Counter > 0)
				{
					return testGridCell;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Both overloads only forward to the match's own fill calculation, for the whole type or for
	/// one gem index.
	/// </summary>
	private int CalcAbilityFillAmount(GemMatch gemMatch, GemType matchGemType)
	{
		return gemMatch.CalcAbilityFillAmount (matchGemType);
	}

	private int CalcAbilityFillAmount(int matchIndex, GemMatch gemMatch, GemType matchGemType)
	{
		return gemMatch.CalcAbilityFillAmount (matchIndex, matchGemType);
	}

	/// <summary>
	/// Lists where particles of one gem colour should go for the current player. The list can be
	/// empty, for example when the player is pinned and neither pin display is active.
	/// </summary>
	private List<Component> FindFlyTargets(GemType gemType)
	{
		PlayerState playerState = Singleton<WPGame>.Instance.CurrentPlayer;

		List<Component> flyTargets = new List<Component>();
		// Pinned players always qualify. Submitting players qualify only for the pinned colour.
		if (playerState.pinned || playerState.inSubmission)
		{
			bool pinnedOrSubmission = false;
			if (playerState.pinned)
				pinnedOrSubmission = true;
			if (!pinnedOrSubmission && playerState.inSubmission && PZGameBlock.DoBlockColorsMatch(gemType, playerState.pinnedGemType, PZGameBlock.BlockColorMatchType.MatchAny))
				pinnedOrSubmission = true;

			// Priority order: the submission image, then the ladder pin image, then the normal pin
			// image, then the damage-left label. The last two are used only while their objects
			// are active.
			if (pinnedOrSubmission)
			{
				if (playerState.inSubmission && (this.submissionImage != null))
				{
					flyTargets.Add(this.submissionImage);
				}
				else if (Singleton<WPGame>.Instance.IsUsingLadderUI() && (this.pinnedImage_Ladder != null))
				{
					flyTargets.Add(this.pinnedImage_Ladder);
				}
				else if (playerState.pinned)
				{
					if ((this.pinnedImage != null) && (this.pinnedImage.gameObject.active))
					{
						flyTargets.Add(this.pinnedImage);
					}
					else if ((this.pinnedDamageLeft != null) && (this.pinnedDamageLeft.gameObject.active))
					{
						flyTargets.Add(this.pinnedDamageLeft);
					}
				}
			}
		}
		else
		{
			// Tray tiles of the current player whose ability has this gem's colour. The filter
			// assumes the ability's item and form are set.
			List<AbilityFillTileScript> tileList = this.AbilityTrays[(int)playerState.Type].TileScripts.FindAll((AbilityFillTileScript m) => m.Ability != null && m.Ability.Item.Form.CType == gemType);
			int count = tileList.Count;
			// With no matching tile, the controller itself is returned as a placeholder, so damage
			// numbers still show without any particle.
			if (count <= 0)
			{
				flyTargets.Add(this);
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					flyTargets.Add(tileList[i]);
				}
			}

			// Teammates of the current player who are not the current player also collect
			// particles, on each partner ability icon whose ability has this colour and whose
			// index fits the portrait's icon array.
			for (int j = 0, allpsize = Singleton<WPGame>.Instance.AllPlayers.Length; j < allpsize; ++j)
			{
				PlayerState ps = Singleton<WPGame>.Instance.AllPlayers[j];
				if (ps != null && ps.Type == playerState.Type && ps != playerState)
				{
					HeroPortraitScript heroPortraitScript = GetHeroPortrait(ps.allPlayersIndex);
					if (heroPortraitScript != null)
					{
						for (int i = 0, abilitypsize  = ps.AbilitySet.Count; i< abilitypsize; i++) {
							AbilityState moveData = ps.AbilitySet[i];
							if (moveData != null && moveData.Item != null && moveData.Item.Form != null && moveData.Item.Form.CType == gemType && i < heroPortraitScript.abilityIcons.Length && heroPortraitScript.abilityIcons [i] != null) {
								flyTargets.Add (heroPortraitScript.abilityIcons [i].GetComponent(typeof(PartnerAbilityIcon)) as PartnerAbilityIcon);
							}
						}
					}
				}
			}

			// Loot gems matched by the user also fly to the first loot icon. SpawnMatchFX later
			// swaps that icon for the next free slot.
			if (gemType == GemType.Loot && playerState.Type == PlayerType.User)
			{
				LootGemIcon lootGemIcon = Singleton<LootGemCounter>.Instance.lootGemIcons[0];
				if(lootGemIcon != null)
				{
					flyTargets.Add(lootGemIcon);
				}
			}
		}
		return flyTargets;
	}

	/// <summary>
	/// Looks up the tile in the owner's tray by comparing the ability reference. It returns null if
	/// no tile holds that ability.
	/// </summary>
	public AbilityFillTileScript GetAbilityTile(AbilityState ability)
	{
		AbilityFillTileScript abilityFillTileScript = this.AbilityTrays[(int)ability.Owner].TileScripts.Find((AbilityFillTileScript m) => m.Ability == ability);
		return abilityFillTileScript;
	}

	/// <summary>
	/// Adds fill to one ability and returns how much its filled cost changed. With calculationOnly
	/// it returns the change without touching the ability or the tile.
	/// </summary>
	public int FillAbilityMeter(AbilityState ability, float fillAmount, bool effectsOnly = false, GemType gemType = GemType.None, bool calculationOnly=false)
	{
		if (ability == null)
		{
			return 0;
		}

		// The scale is applied before truncation. A scale of 1.5 and an amount of 3 give 4.5, and
		// 4 is what gets applied.
		fillAmount *= this.abilityFillAmountScale;
		int oldFillAmount = (int)ability.CostFilled;
		int newFillAmount;
		// Real fills change the ability. Effects-only and calculation passes predict the result by
		// adding and clamping. For example, 10 filled plus 6 with a clamp at 12 gives 12, so the
		// method returns 2.
		if (!effectsOnly && !calculationOnly)
		{
			ability.FillAbilityMeter((int)fillAmount);
			newFillAmount = (int)ability.CostFilled;
		}
		else
		{
			newFillAmount = (int)((int)ability.CostFilled + fillAmount);
			newFillAmount = ability.ClampCostFilled(newFillAmount);
		}

		AbilityFillTileScript abilityFillTileScript = this.GetAbilityTile(ability);

		// For the FX
		if (!calculationOnly && abilityFillTileScript != null)
		{
			abilityFillTileScript.SetTargetValue((int)ability.CostFilled);
		}

		// The result is the change between the new and old filled cost, which can be negative.
		int filled = newFillAmount - oldFillAmount;
		if (!calculationOnly)
		{
			// The charge tween plays only if the meter was below its link-based cost before this
			// fill, and the depleted tween only when the meter dropped. calculationOnly runs
			// neither.
			if (fillAmount > 0 && filled != 0)
			{
				if (oldFillAmount < ability.GetLinkBasedCost() && abilityFillTileScript != null && abilityFillTileScript.AbilityChargeTween != null)
				{
					abilityFillTileScript.AbilityChargeTween.Play ();
				}
				if (gemColors.ContainsKey(gemType) && abilityFillTileScript != null)
				{
					foreach (Image img in abilityFillTileScript.AbilityChargeImages)
					{
						if (img != null)
						{
							img.color = this.gemColors [gemType];
						}
					}
				}
			}
			else if (oldFillAmount > (int)ability.CostFilled && abilityFillTileScript != null && abilityFillTileScript.AbilityDepletedTween != null)
			{
				abilityFillTileScript.AbilityDepletedTween.Play ();
			}
		}
		
		return filled;
	}

	/// <summary>
	/// Tints every child particle system with the FX_Color_List entry at the given position, or
	/// with white when the position is past the end of the list.
	/// </summary>
	private void SetVFXColor(GameObject vfxObj, int index)
	{
		if (vfxObj == null)
		{
			return;
		}

		Color color = Color.white;
		// Only the upper bound is checked, so the index must not be negative.
		if (this.FX_Color_List.Length > index)
		{
			color = this.FX_Color_List[index];
		}
		ParticleSystem[] componentsInChildren = vfxObj.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].startColor = color;
		}
	}

	/// <summary>
	/// Same tinting as SetVFXColor, but the colour comes from gemColors, with white for types that
	/// have no entry.
	/// </summary>
	private void SetGemColor(GameObject vfxObj, GemType gemType)
	{
		if (vfxObj == null)
		{
			return;
		}

		Color color = Color.white;
		if (this.gemColors.ContainsKey(gemType))
			color = this.gemColors [gemType];

		ParticleSystem[] componentsInChildren = vfxObj.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].startColor = color;
		}
	}

	/// <summary>
	/// Uses the Dictionary indexer, so a type with no entry, or any type before InitGemColors has
	/// run, throws KeyNotFoundException.
	/// </summary>
	public Color GetGemColor(GemType gemType)
	{
		return this.gemColors[gemType];
	}

	public void PopulateMoveTiles(PlayerType player)
	{
		AbilityTrayScript tray = this.AbilityTrays[(int)player];

		tray.Populate (player);
	}

	public int SelectedConsumableSlot {get { return mSelectedConsumableSlot; } private set { mSelectedConsumableSlot = value; } }
	private int mSelectedConsumableSlot;
	public int SelectedSlot {get { return mSelectedSlot; } set { mSelectedSlot = value; } }
	private int mSelectedSlot;

	public AbilityState SelectedAbility;

	/// <summary>
	/// Selects the slot and starts the tile's use animation, passing TriggerAbilitySequence as the
	/// callback. Nothing happens if the ability is missing or cannot be used.
	/// </summary>
	public void PlayerAIUseAbility(int slot)
	{
		AbilityState ability = Singleton<WPGame>.Instance.GetAbilityState(slot);
		if (ability != null && ability.CanBeUsed())
		{
			mSelectedSlot = slot;
			AbilityFillTileScript abilityTile = GetAbilityTile(ability);    
			StartCoroutine(abilityTile.PlayUseAnimation(TriggerAbilitySequence, true));
		}
	}

	public void TriggerCancel()
	{
	}

	public void UseConsumablePopup(int slot)
	{
		// A slot past the end of the team's consumable list is ignored.
		if(slot >= Singleton<WPGame>.Instance.Teams[0].Consumables.Count)
			return;

		this.mSelectedConsumableSlot = slot;

		ConsumableData consumableData = ConsumableDataManager.Instance.GetData(Singleton<WPGame>.Instance.Teams[0].Consumables[SelectedConsumableSlot].consumableId, true);

		int currencyAmount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(consumableData.ConsumableCurrency.ID);
        int consumableCount = (int)Singleton<WPGame>.Instance.Teams[0].Consumables[SelectedConsumableSlot].count;
        ConsumableData.UsefulReason usefulReason = ConsumableData.UsefulReason.USEFUL;
		// A consumable with no uses left, or a balance of zero, shows the exhausted popup with
		// <item_name> replaced by the currency name. A consumable that is not useful right now
		// shows the reason popup instead. Only a consumable that passes both checks is used.
		if (consumableCount <= 0 || currencyAmount <= 0)
		{
			string unusedTitleStr = KFFLocalization.Get("!!CONSUMABLE_EXHAUSTED_TITLE");
			string unusedBodyStr = KFFLocalization.Get("!!CONSUMABLE_EXHAUSTED_BODY");

			unusedTitleStr = unusedTitleStr.Replace("<item_name>", consumableData.ConsumableCurrency.CurrencyName);
			unusedBodyStr = unusedBodyStr.Replace("<item_name>", consumableData.ConsumableCurrency.CurrencyName);

			Singleton<SimplePopupController>.Instance.ShowMessage(unusedTitleStr, unusedBodyStr);
		}
        else if (!consumableData.IsUseful(Singleton<PlayerInfoScript>.Instance.StateData, out usefulReason))
		{
			string unusedTitleStr = consumableData.GetUselessTitleLocStr();
			string unusedBodyStr = ConsumableData.GetUsefulReasonLocString(usefulReason);
			Singleton<SimplePopupController>.Instance.ShowMessage(unusedTitleStr, unusedBodyStr);
		}
		else
		{
			UseCurrentComsumable ();
		}
	}

	/// <summary>
	/// Sends a use-consumable request to the server. The result is handled in
	/// UseConsumableCallback, which is registered before the request runs.
	/// </summary>
	public void UseCurrentComsumable()
	{
		List<WPGame.TeamInfo.ConsumableInfo> consumables = Singleton<WPGame>.Instance.Teams[0].Consumables;
		if (SelectedConsumableSlot >= consumables.Count)
		{
			return;
		}

		string id = consumables[SelectedConsumableSlot].consumableId;

		// The blocking wait is registered before Execute so the response cannot arrive before
		// anything is listening for it.
		TFServerOp op = Multiplayer.Multiplayer.UseConsumable (Singleton<SessionManager>.Instance.theSession, id);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage (ICMPMessageType.USE_CONSUMABLE, UseConsumableCallback, op);
		op.Execute ();
	}

	/// <summary>
	/// Returns true in both cases. A negative error code drops the use without any message and
	/// without spending the consumable.
	/// </summary>
	bool UseConsumableCallback(ICMPMessageType messageType)
	{
		ICMessageResponse resp = Singleton<ICMultiplayer>.Instance.GetMessageResponse (messageType);
		if (resp.errorCode < 0)
		{
			return true;
		}

		UseConsumableWithServerApproval ();
		return true;
	}
		
	private void UseConsumableWithServerApproval()
	{
		// The count goes down only after server approval and before the animation starts.
		Singleton<WPGame>.Instance.Teams[0].ReduceConsumableCount(SelectedConsumableSlot, 1);
		StartCoroutine(TriggerUseConsumableCo());
		//analytic
		Singleton<WPAnalyticsManager>.Instance.AddBattleConsumableUsed(SelectedConsumableSlot);
	}

	/// <summary>
	/// Sets isConsumable before the use animation so the consumable path stays selected until
	/// AbilityAnimDoneCallback clears it.
	/// </summary>
	IEnumerator TriggerUseConsumableCo()
	{
		this.isConsumable = true;
		yield return StartCoroutine (TriggerConsumableUseAnim());
		TriggerAbilitySequence(true);
	}

	IEnumerator TriggerConsumableUseAnim()
	{
		ConsumablesUseController ctlr = Singleton<UIManager>.Instance.TryGetScreen<ConsumablesUseController>();
		if (ctlr != null)
		{
			yield return StartCoroutine (ctlr.PlayUseAnimation ());	
		}
	}

	public bool isConsumable = false;
	/// <summary>
	/// Resolves the ability from the selected slot, or from the selected consumable, notifies
	/// WPGame, shows the power move banner for non-consumables, and starts the sequence coroutine.
	/// </summary>
	public void TriggerAbilitySequence(bool isconsumable = false)
	{
		AbilityState ability;

		if(!isconsumable)
		{
			ability = Singleton<WPGame>.Instance.GetAbilityState(mSelectedSlot);
		}
		else
		{
			ability = Singleton<WPGame>.Instance.Teams[0].GetConsumableInfo(mSelectedConsumableSlot).abilityState;
		}

		Singleton<WPGame>.Instance.OnStartAbilitySequence(ability);

		// The flag is set before the banner and the sequence, because both of them and
		// AbilityAnimDoneCallback read it.
		isConsumable = isconsumable;
		if(!isconsumable)
		{
			PlayAbilityBanner(ability.Item);	
		}

		// Kept so a victory can cancel the sequence before its script runs.
		Coroutine coroutine = StartCoroutine(AbilitySequence(ability));
		abilityCoroutines.Add(coroutine);
	}

	/// <summary>
	/// Stops every tracked ability coroutine and empties the list. Entries that have already
	/// finished are also passed to StopCoroutine.
	/// </summary>
	void StopAllAbilityCoroutines()
	{
		foreach (Coroutine coroutine in abilityCoroutines)
		{
			if (coroutine != null)
			{
				StopCoroutine(coroutine);
			}
		}
		abilityCoroutines.Clear();
	}

	/// <summary>
	/// Runs one ability use. The ability script runs either right away or when its wrestler
	/// animation finishes, and inAbilitySequence stays true until then.
	/// </summary>
	public IEnumerator AbilitySequence(AbilityState ability)
	{
		this.inAbilitySequence = true;
		this.animationAbility = null;

		SelectedAbility = ability;

		// Only non-consumables spend their meter and play the tile's use effect. The tile is told
		// whether the opponent owns the ability.
		if (!(bool)ability.Item.isConsumable)
		{
			ability.Use();
			AbilityFillTileScript abilityFillTileScript = GetAbilityTile(ability);
			if (abilityFillTileScript != null)
			{
				abilityFillTileScript.Use(ability.Owner == PlayerType.Opponent);
			}
		}

		// Waits one frame before deciding how to play the move.
		yield return null;

		AbilityFillTileScript tile = GetAbilityTile(ability);
		
		// Any owner other than User maps to Players[1].
		PlayerState playerState = (ability.Owner != PlayerType.User) ? Singleton<WPGame>.Instance.Players[1] : Singleton<WPGame>.Instance.Players[0];
		// A pinned or submitting owner gets no animation. The script runs at once.
		if (playerState != null && !playerState.pinned && !playerState.inSubmission)
		{
			// Animation first: the script runs in AbilityAnimDoneCallback when
			// WrestlerFightController reports the sequence finished.
			if (!string.IsNullOrEmpty(ability.Item.Form.AnimTrigger) && !ability.Item.Form.PlayAnimAfterScript)
			{
				// Play the animation first
				this.playingAnimation = true;
	            Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(AbilityAnimDoneCallback);

				TriggerWrestlerAnim (ability.Item.Form.AnimTrigger, ability.Owner, ability.Item.Form);
			}
			else
			{
				// Consumables wait 0.2 seconds before their script.
				if (isConsumable)
				{
					yield return new WaitForSeconds(0.2f);
				}
				// Keeps the ability so OnStartSubmission can play its animation after the script,
				// for abilities flagged PlayAnimAfterScript.
				this.animationAbility = ability;
				// Run the script first
            	AbilityAnimDoneCallback();
			}
		}
		else
		{
			// Same script call as the animation path, but with no animation played.
			AbilityAnimDoneCallback();
		}
		yield break;
	}

	/// <summary>
	/// Sets the power move banner text to the ability name, the localized level tag and the level,
	/// or to the consumable's currency name while a consumable is selected, and then shows the
	/// banner.
	/// </summary>
	public void PlayAbilityBanner(AbilityItem ability)
	{
		Singleton<BattleMessagesController>.Instance.SetPowerMoveText(ability.Form.Name + " " + KFFLocalization.Get("!!LV") + ability.AbilityLevel);

		if(isConsumable)
		{
			WPGame.TeamInfo.ConsumableInfo info = Singleton<WPGame>.Instance.Teams[0].Consumables[mSelectedConsumableSlot];
			ConsumableData consumableData = ConsumableDataManager.Instance.GetData(info.consumableId, true);
			Singleton<BattleMessagesController>.Instance.SetPowerMoveText(consumableData.ConsumableCurrency.CurrencyName);
		}
		Singleton<BattleMessagesController>.Instance.ShowBannerPowerMove(true);
	}

	private void AbilityAnimDoneCallback()
	{
		// Once the match is over, the script is skipped and the sequence flags stay as they are.
		if (Singleton<WPGame>.Instance.isMatchOver)
		{
			return;
		}
		Singleton<WrestlerFightController>.Instance.CleanupMultiActorAnimations();

		// The ability is looked up again from the slot indices at callback time, so the selected
		// slot must not change while an animation is playing.
		AbilityState selectedAbility = (!isConsumable) ? Singleton<WPGame>.Instance.GetAbilityState(mSelectedSlot) : Singleton<WPGame>.Instance.Teams[0].GetConsumableInfo(mSelectedConsumableSlot).abilityState;
		if (selectedAbility != null)
		{
			ScriptTriggerType triggerType = (!isConsumable) ? ScriptTriggerType.Ability : ScriptTriggerType.Consumable;
			selectedAbility.CallScriptFunction(triggerType);
		}

		this.playingAnimation = false;
		this.inAbilitySequence = false;
		this.isConsumable = false;
	}

	/// <summary>
	/// Ends a submission sequence, whether it was started directly or through a held ability
	/// animation.
	/// </summary>
	private void SubmissionAnimDoneCallback()
	{
		this.playingAnimation = false;
		this.inSubmissionSequence = false;
	}

    public void TriggerWrestlerAnim(string triggerName, PlayerType player, AbilityData data)
	{
		TriggerWrestlerAnim (triggerName, player, 0f, -1, data);
	}

	/// <summary>
	/// Sets the camera's attacker variation before the animation so both use the same player.
	/// </summary>
	public void TriggerWrestlerAnim(string triggerName, PlayerType player, float variation = 0f, int tier = -1, AbilityData data = null)
	{
		Singleton<WrestlerFightController>.Instance.SetAttackerVariationToCamera((int)player);

		Singleton<WrestlerFightController>.Instance.PlayWrestlerAnims(triggerName, player, variation, tier, data);
	}
		
	public void TriggerPinnedSequence(PlayerState attacker)
	{
		StartCoroutine(PinnedSequence(attacker));
	}

	/// <summary>
	/// Plays the pin: pin message, the turn banner of the pinned side, then the pin animation one
	/// frame later.
	/// </summary>
	public IEnumerator PinnedSequence(PlayerState attacker)
	{
		WPGame wpgame = Singleton<WPGame>.Instance;
		// The pinned player is whichever of Players[0] and Players[1] is not the attacker.
		PlayerState pinnedPlayer =  (attacker != wpgame.Players[0]) ? wpgame.Players[0] : wpgame.Players[1];

		// The pinned message plays only when the pin started with a positive counter.
		if(pinnedPlayer.origPinnedCounter > 0)
			Singleton<BattleMessagesController>.Instance.PlayPinned ();
		// When the user pins, the opponent's banner shows. The tray tween is played again after
		// ShowOpponentTurnTween has already started it.
		if (attacker.Type == PlayerType.User)
		{
			ShowOpponentTurnTween(null);
			this.OpponentAbilityTrayShow.Play();
		}
		else
		{
			ShowPlayerTurnTween(null, true);
			this.PlayerAbilityTrayShow.Play();
		}

		yield return null;

		// Picks a pin animation from 1 to the variation count minus 1, because the int form of
		// Random.Range excludes its upper bound.
		int rnd = UnityEngine.Random.Range(1, Singleton<WrestlerFightController>.Instance.PinVariationCount);
		TriggerWrestlerAnim("Pin", attacker.Type, rnd);
	}

	/// <summary>
	/// Plays the pin break with !breakingWrestler as the acting player, resets the camera pin
	/// effect, and adds one to the breaking team's kickout count. In AI-versus-AI logging, it also
	/// counts the kickout in the breaking player's stats.
	/// </summary>
	public void BreakPinned(PlayerType breakingWrestler, EventDelegate.Callback callback)
	{
		Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
		Singleton<WrestlerFightCamera>.Instance.ResetCameraPinEffect(true);
		TriggerWrestlerAnim("Pin_Break", !breakingWrestler, 0f, -1, null);

        Singleton<BattleMessagesController>.Instance.PlayPartnerSave ();
		WPGame.TeamInfo teamInfo = Singleton<WPGame>.Instance.Teams[(int)breakingWrestler];
		teamInfo.pinnedKickoutCount += 1;

		// Track the pin kickout count
		if(Singleton<WPGame>.Instance.enableAIvsAILogging) 
		{
			WPGame.AIvsAIWrestlerStats stat = Singleton<WPGame>.Instance.GetAIvsAIWrestlerStats(Singleton<WPGame>.Instance.Players[(int)breakingWrestler]);
			if(stat != null)
			{
				stat.pinnedKickoutCount++;
			}
		}
	}

	/// <summary>
	/// Same break animation as BreakPinned, but shows the new opponent message and keeps no kickout
	/// count.
	/// </summary>
	public void BreakPinned_NewOpponent(PlayerType breakingWrestler, EventDelegate.Callback callback)
	{
		Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
		TriggerWrestlerAnim("Pin_Break", !breakingWrestler, 0f, -1, null);
		Singleton<BattleMessagesController>.Instance.ShowNewOpponent();
	}

	public void TriggerLadderSequence(PlayerState attacker)
	{
		StartCoroutine(LadderSequence(attacker));
	}

	/// <summary>
	/// Same as PinnedSequence but without the origPinnedCounter check, and always with the default
	/// pin variation.
	/// </summary>
	public IEnumerator LadderSequence(PlayerState attacker)
	{
		Singleton<BattleMessagesController>.Instance.PlayPinned ();
		if (attacker.Type == PlayerType.User)
		{
			ShowOpponentTurnTween(null);
			this.OpponentAbilityTrayShow.Play();
		}
		else
		{
			ShowPlayerTurnTween(null, true);
			this.PlayerAbilityTrayShow.Play();
		}

		yield return null;

		TriggerWrestlerAnim("Pin", attacker.Type);
	}
		
	/// <summary>
	/// Ladder version of BreakPinned, with no camera reset and no kickout count.
	/// </summary>
	public void ExitLadderState(PlayerType breakingWrestler, EventDelegate.Callback callback)
	{
		Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
		TriggerWrestlerAnim("Pin_Break", !breakingWrestler, 0f, -1, null);
        Singleton<BattleMessagesController>.Instance.PlayPartnerSave ();
	}

	public void TriggerSubmissionSequence(PlayerState attacker)
	{
		StartCoroutine(SubmissionSequence(attacker));
	}

	/// <summary>
	/// Starts a submission: message, then the pinned side's turn banner. There is no animation, and
	/// inSubmissionSequence is cleared after one frame.
	/// </summary>
	public IEnumerator SubmissionSequence(PlayerState attacker)
	{
		this.inSubmissionSequence = true;
		Singleton<BattleMessagesController>.Instance.ShowSubmission();
		if (attacker.Type == PlayerType.User)
		{
			ShowOpponentTurnTween(null);
			this.OpponentAbilityTrayShow.Play();
		}
		else
		{
			ShowPlayerTurnTween(null, true);
			this.PlayerAbilityTrayShow.Play();
		}

		yield return null;

		this.SubmissionAnimDoneCallback();
	}

	/// <summary>
	/// Plays the submission break on every wrestler and on the camera, then swaps every submission
	/// gem's modifier for the breaking player's stored replacement modifier and its parameters.
	/// </summary>
	public void BreakSubmission(PlayerType breakingWrestler, EventDelegate.Callback callback)
	{
		PlayerState breakingPlayer = Singleton<WPGame>.Instance.Players [(int)breakingWrestler];

		Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
		Singleton<WrestlerFightController>.Instance.ForceTriggerAllWrestlers("Submission_Break");
		Singleton<WrestlerFightCamera>.Instance.ForceCameraTrigger("Submission_Break");
		
		List<PZGameBlock> submissionGems = PZGameBoard.Instance.GetModifiedGems (GemModifier.Submission);
		foreach (PZGameBlock submissionBlock in submissionGems)
		{
			if (submissionBlock != null)
			{
				// The owner index passed is 1 when the breaking player is the user (IntValue 0)
				// and 0 otherwise.
				submissionBlock.SetGemModifier (breakingPlayer.submissionReplaceGemModifier, breakingPlayer.submissionReplaceGemModifierParam1, breakingPlayer.submissionReplaceGemModifierParam2, null, (breakingWrestler.IntValue != 0) ? 0 : 1, true);
			}
		}

		Singleton<BattleMessagesController>.Instance.ShowSubmissionBreak();

		OnBreakSubmission();

		if(Singleton<WPGame>.Instance.enableAIvsAILogging) 
		{
			WPGame.AIvsAIWrestlerStats stat = Singleton<WPGame>.Instance.GetAIvsAIWrestlerStats(breakingPlayer);
			if(stat != null)
			{
				stat.submissionBreakCount++;
			}
		}
	}

	public void BreakSubmission_NewOpponent(PlayerType breakingWrestler, EventDelegate.Callback callback)
	{
		Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
		Singleton<WrestlerFightController>.Instance.ForceTriggerAllWrestlers("Submission_Break");
		Singleton<WrestlerFightCamera>.Instance.ForceCameraTrigger("Submission_Break");

		Singleton<BattleMessagesController>.Instance.ShowNewOpponent();
	}

	/// <summary>
	/// Plays the partner save and removes Submission only from gems that carry it in the rescued
	/// side's slot: slot 1 when the user is saved, slot 0 otherwise.
	/// </summary>
	public void PartnerSaveSubmission(bool isUser, EventDelegate.Callback callback)
	{
		Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
		Singleton<WPGame>.Instance.TriggerPinSaveAnimationSequence (isUser);
        Singleton<BattleMessagesController>.Instance.PlayPartnerSave ();
		
		List<PZGameBlock> submissionGems = PZGameBoard.Instance.GetModifiedGems (GemModifier.Submission);
		foreach (PZGameBlock submissionBlock in submissionGems)
		{
			if (submissionBlock != null)
			{
				if (submissionBlock.GetGemModifier (isUser ? 1 : 0) == GemModifier.Submission)
				{
					submissionBlock.RemoveSubmissionMod (Singleton<WPGame>.Instance.CurrentPlayer);
				}
			}
		}

		OnBreakSubmission ();

		if(Singleton<WPGame>.Instance.enableAIvsAILogging) 
		{
			WPGame.AIvsAIWrestlerStats stat = Singleton<WPGame>.Instance.GetAIvsAIWrestlerStats(Singleton<WPGame>.Instance.Players[isUser ? 0 : 1]);
			if(stat != null)
			{
				stat.submissionBreakCount++;
			}
		}
	}

	/// <summary>
	/// Only plays the partner save animation and message. The pin state itself is left unchanged.
	/// </summary>
	public void PartnerSavePin(bool isUser, EventDelegate.Callback callback)
	{
		Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
		Singleton<WPGame>.Instance.TriggerPinSaveAnimationSequence (isUser);
        Singleton<BattleMessagesController>.Instance.PlayPartnerSave ();
	}

	/// <summary>
	/// Plays the tap-out animation on every wrestler and on the camera. The callback fires when
	/// that sequence ends.
	/// </summary>
	public void TapSubmission(PlayerType breakingWrestler, EventDelegate.Callback callback)
	{
		Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
		Singleton<WrestlerFightController>.Instance.ForceTriggerAllWrestlers("Submission_Tap");
		Singleton<WrestlerFightCamera>.Instance.ForceCameraTrigger("Submission_Tap");
	}

	/// <summary>
	/// Plays the attack animation for a match. When the pin meter has no notches left for the
	/// defender and the gems deal at least the defender's HP, a finishing move plays instead.
	/// Otherwise a combo tier animation plays.
	/// </summary>
	public void TriggerCombo(int numCombo, PlayerType attacker, EventDelegate.Callback callback, bool isAbility = false)
	{
		WPGame wpgame = Singleton<WPGame>.Instance;
		PlayerState attackerState = wpgame.Players[(int)attacker];
		PlayerState defenderState =  (attackerState != wpgame.Players[0]) ? wpgame.Players[0] : wpgame.Players[1];
		// Finish the defender with a finisher move when this match would take the last health
		if( !isAbility && PinMeter.Instance != null && PinMeter.Instance.GetNotchesLeftToPin(defenderState.Type.IntValue) <= 0 )
		{
			// Ability-driven combos never take the finishing path.
			if (PZGame.Instance.TotalGemDamage >= (int)defenderState.HP)
			{
				// Picks a random finisher that is neither a submission nor defensive. If there is
				// none, it picks a random non-finisher under the same rules. If both lists are
				// empty, it falls through to the top combo tier.
				List<AbilityState> availableFinishers = new List<AbilityState>();
				for (int i = 0; i < attackerState.AbilitySet.Count; ++i)
				{
					AbilityState ms = attackerState.AbilitySet[i];
					if (ms != null && ms.IsFinisher() && !ms.IsSubmission() && !ms.IsDefensive())
					{
						availableFinishers.Add(ms);
					}
				}

				if (availableFinishers.Count > 0)
				{
					AbilityState randFinisher = availableFinishers[KFFRandom.GetRandomIndex(availableFinishers.Count)];
					this.playingAnimation = true;
					Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
					TriggerWrestlerAnim(randFinisher.Item.Form.AnimTrigger, randFinisher.Owner, randFinisher.Item.Form);
					return;
				}
				else
				{
					availableFinishers.Clear();
					for (int i = 0; i < attackerState.AbilitySet.Count; ++i)
					{
						AbilityState ms = attackerState.AbilitySet[i];
						if (ms != null && !ms.IsFinisher() && !ms.IsSubmission() && !ms.IsDefensive())
						{
							availableFinishers.Add(ms);
						}
					}
					if (availableFinishers.Count > 0)
					{
						AbilityState randFinisher = availableFinishers[KFFRandom.GetRandomIndex(availableFinishers.Count)];
						this.playingAnimation = true;
						Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);
						TriggerWrestlerAnim(randFinisher.Item.Form.AnimTrigger, randFinisher.Owner, randFinisher.Item.Form);
						return;
					}
					else
					{
						numCombo = int.MaxValue;	// need something that will go well with a Math.min()
					}
				}
			}
		}

		// A negative combo count plays nothing and fires the callback at once.
		if (numCombo >= 0)
		{
			Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(callback);

			int numComboTrimmed = Mathf.Min(numCombo, 4 /* highest combo tier index */);
			Singleton<WrestlerFightController>.Instance.RegisterTierIndex(numComboTrimmed);

			int numVariation = Singleton<WrestlerFightController>.Instance.ComboVariationCount[numComboTrimmed];
			// Picks a variation from 1 to the tier's variation count inclusive, or 0 when the tier
			// has none. A combo of 7 is clamped to tier 4.
			int trigger = (numVariation != 0) ? UnityEngine.Random.Range(1, numVariation + 1) : 0;

			// A five-gem match always uses the T05 trigger, whatever the tier.
			if(wpgame.Did5Match())
			{
				TriggerWrestlerAnim("Combo_T05", attacker, trigger);
			}
			else
			{
				TriggerWrestlerAnim("Combo_T0" + (numComboTrimmed), attacker, trigger, numComboTrimmed);
			}	
		}
		else if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Refreshes the big pin count text and plays the count sound, the wrestler reaction and the
	/// camera effect for the pinned or submitting player.
	/// </summary>
	public void UpdateTurnCounterBig()
	{
		WPGame wpgame = Singleton<WPGame>.Instance;
		if(wpgame == null || wpgame.Players == null || wpgame.Players.Length < 2)
		{
			return;
		}

		PlayerState playerState0 = wpgame.Players [0];
		PlayerState playerState1 = wpgame.Players [1];
		// Player 0 is checked first, so if both players are pinned, player 0's counter is shown.
		PlayerState entityPrincipal = null;
		if (playerState0.pinned || playerState0.inSubmission)
		{
			entityPrincipal = playerState0;
		}
		else if (playerState1.pinned || playerState1.inSubmission)
		{
			entityPrincipal = playerState1;
		}
		if (entityPrincipal != null)
		{
			// A submission shows only while its counter is above 0. A pin also shows at 0.
			if (((playerState0.inSubmission || playerState1.inSubmission) && entityPrincipal.pinnedCounter > 0) ||
				((playerState0.pinned || playerState1.pinned) && entityPrincipal.pinnedCounter >= 0))
			{
				// A pin that started with no counter shows nothing.
				if (entityPrincipal.origPinnedCounter <= 0)
				{
					return;
				}

				bool playSound = false;
				// Outside ladder mode, a counter of 2 shows "1" and uses pinCountSounds[0], and a
				// counter of 0 shows "3" and uses pinCountSounds[2]. Ladder mode shows the raw
				// counter and plays no sound.
				int num = 3 - entityPrincipal.pinnedCounter - 1;
				foreach (Text turnCounterBig in this.TurnCounterBig)
				{
					if (turnCounterBig == null)
					{
						continue;
					}
					turnCounterBig.gameObject.SetActive(true);
					if (Singleton<WPGame>.Instance.inLadderState)
					{
						turnCounterBig.text = entityPrincipal.pinnedCounter.ToString();
					}
					else
					{
						turnCounterBig.text = (entityPrincipal.pinnedCounter < 3) ? (3 - entityPrincipal.pinnedCounter).ToString() : string.Empty;
						if (entityPrincipal.pinnedCounter < 3 && num >= 0 && num < pinCountSounds.Length && pinCountSounds[num] != null) {
							playSound = true;
						}
					}
				}
				// The sound, the wrestler trigger and the camera effect fire once, after every
				// label has been set.
				if(playSound) {
					Singleton<KFFSoundPlayer>.Instance.PlayOneShot(pinCountSounds[num], false);
					Singleton<WrestlerFightController>.Instance.ForceTriggerAllWrestlers ("Pin_Count_Action_Trigger");
					Singleton<WrestlerFightCamera>.Instance.DoCameraPinEffect (3 - entityPrincipal.pinnedCounter);
				}
				if (Singleton<WPGame>.Instance.inLadderState)
				{
					this.PinCounterScaleTween_Ladder.PlayWithCallback(new EventDelegate.Callback(this.PinCounterScaleTweenDoneCallback), true);
				}
				else
				{
					this.PinCounterScaleTween.PlayWithCallback(new EventDelegate.Callback(this.PinCounterScaleTweenDoneCallback), true);
				}
				// Callers can poll IsPinCounterTweenDone to wait for this scale tween.
				this.pinCounterTweenDone = false;
			}
		}
	}
		
	public void PinCounterScaleTweenDoneCallback()
	{
		this.pinCounterTweenDone = true;
	}

	public bool IsPinCounterTweenDone()
	{
		return this.pinCounterTweenDone;
	}

	/// <summary>
	/// Refreshes the submission, pin and ladder displays in that order. The value -12345 means use
	/// each player's real gem count and sync the shown count to it. Any other value is shown as
	/// given, which is how gems still in flight count down.
	/// </summary>
	public void UpdatePinnedIcon(int gemCountOverride = -12345)
	{
		if (Singleton<WPGame>.Instance.CurrentPlayer == null)
		{
			return;
		}

		_UpdateSubmissionIcon (gemCountOverride);
		_UpdatePinnedIcon (gemCountOverride);
		_UpdateLadderStateIcon (gemCountOverride);
	}

	/// <summary>
	/// Shows or hides the non-ladder pin icon for the pinned player and refreshes its sprite, count
	/// and turns text.
	/// </summary>
	public void _UpdatePinnedIcon(int gemCountOverride = -12345)
	{
		WPGame wpgame = Singleton<WPGame>.Instance;
		if(wpgame == null || wpgame.Players == null || wpgame.Players.Length < 2)
		{
			return;
		}

		PlayerState playerState0 = wpgame.Players [0];
		PlayerState playerState1 = wpgame.Players [1];
		PlayerState entityPinned = null;
		// Player 0 wins when both are pinned. In ladder mode nobody counts as pinned here.
		if (playerState0.pinned && !wpgame.inLadderState)
		{
			entityPinned = playerState0;
		}
		else if (playerState1.pinned && !wpgame.inLadderState)
		{
			entityPinned = playerState1;
		}

		if(this.pinnedIcon != null)
		{
			// The icon shows only while the pinned player is also the current player.
			bool isEntityPinned = entityPinned != null && entityPinned == Singleton<WPGame>.Instance.CurrentPlayer;
			if (isEntityPinned)
			{
				// A pin with no starting counter returns here, so the labels below are not updated
				// either.
				if (entityPinned.origPinnedCounter <= 0)
				{
					return;
				}

				// The show tween, the big counter and the info panel run only on the change from
				// hidden to shown. The info panel is visible only while the pinned player has HP
				// left.
				if(!this.pinnedIconActive)
				{
					this.pinnedIconActive = true;
					UpdateTurnCounterBig();
					if(showPinnedIconTween != null)
					{
						showPinnedIconTween.Play();
					}
					if (pinnedIconInfo != null) {
						pinnedIconInfo.SetActive ((entityPinned.HP > 0));
					}
				}
				// The defensive offset applies only to player 0 with a defensive ability. Player 1
				// always uses the stored start position.
				this.pinnedIcon.transform.localPosition = this.origPinnedIconPosition + ((entityPinned != playerState0 || !entityPinned.HasDefensiveAbility()) ? Vector3.zero : this.pinnedIconDefensiveOffset);
			}
			else
			{
				// Hiding also removes the stacked damage modifier badges.
				if(this.pinnedIconActive)
				{
					this.pinnedIconActive = false;
					if(hidePinnedIconTween != null)
					{
						hidePinnedIconTween.Play();
					}
					DestroyPinnedDamageModifiers();
				}
			}
		}

		// The sprite and count labels change only while their objects are active.
		if (this.pinnedImage != null && this.pinnedImage.gameObject.active && entityPinned != null)
		{
			GemData data = GemDataManager.Instance.GetDataByGemType(entityPinned.pinnedGemType);
			if (data != null)
			{
				Sprite pinnedSprite = SharedSpritesHolder.Instance.GetIconGemSprite(data.BlockColor);
				if (pinnedSprite != null)
				{
					this.pinnedImage.sprite = pinnedSprite;
				}
			}
		}

		if (this.pinnedCounter != null && entityPinned != null && pinnedCounter.gameObject.active)
		{
			if (gemCountOverride == -12345)
			{
				this.displayPinnedGemCount = entityPinned.pinnedGemCount;
			}
			this.pinnedCounter.text = string.Format ("X {0}", gemCountOverride == -12345 ? (int)entityPinned.pinnedGemCount : gemCountOverride);
		}

		if (this.pinnedDamageLeft != null && entityPinned != null && pinnedDamageLeft.gameObject.active)
		{
			if (gemCountOverride == -12345)
			{
				this.displayPinnedGemCount = entityPinned.pinnedGemCount;
			}
			this.pinnedDamageLeft.text = (gemCountOverride == -12345 ? (int)entityPinned.pinnedGemCount : gemCountOverride).ToString();
		}

		if(this.turnCounter != null && entityPinned != null)
		{
			// Uses "turn" for exactly 1 and "turns" otherwise, including 0.
			this.turnCounter.text = string.Format((entityPinned.pinnedCounter != 1) ? "{0} turns left" : "{0} turn left", entityPinned.pinnedCounter);
		}
	}

	/// <summary>
	/// Refreshes the submission icon sprite and count, and writes the board's submission gem count
	/// back into the submitting player's pinnedGemCount.
	/// </summary>
	private void _UpdateSubmissionIcon(int gemCountOverride = -12345)
	{
		WPGame wpgame = Singleton<WPGame>.Instance;
		if(wpgame == null || wpgame.Players == null || wpgame.Players.Length < 2)
		{
			return;
		}
		PlayerState playerState0 = wpgame.Players [0];
		PlayerState playerState1 = wpgame.Players [1];
		PlayerState entitySubmission = null;
		if (playerState0.inSubmission)
		{
			entitySubmission = playerState0;
		}
		else if (playerState1.inSubmission)
		{
			entitySubmission = playerState1;
		}

		if(this.submissionImage != null && entitySubmission != null)
		{
			// One submission gem colour shows that colour's icon. Zero colours or several, such as
			// Red and Blue, show the Rainbow icon.
			List<GemType> submissionGemTypes = PZGameBoard.Instance.GetSubmissionGemTypes();
			GemType imageGemType = (submissionGemTypes.Count != 1 ? GemType.Rainbow : submissionGemTypes[0]);

			GemData data = GemDataManager.Instance.GetDataByGemType(imageGemType);
			if (data != null)
			{
				Sprite submissionSprite = SharedSpritesHolder.Instance.GetIconGemSprite(data.BlockColor);
				if (submissionSprite != null)
				{
					this.submissionImage.sprite = submissionSprite;
				}
			}
		}

		if (this.submissionCounter != null && entitySubmission != null)
		{
			// The board is the source of truth here, so the stored count follows the board before
			// it is shown.
			entitySubmission.pinnedGemCount = PZGameBoard.Instance.GetModifiedGemCount(GemModifier.Submission);
			if (gemCountOverride == -12345)
			{
				this.displayPinnedGemCount = entitySubmission.pinnedGemCount;
			}
			this.submissionCounter.text = string.Format ("X {0}", gemCountOverride == -12345 ? (int)entitySubmission.pinnedGemCount : gemCountOverride);
		}
	}

	/// <summary>
	/// Ladder counterpart of _UpdatePinnedIcon. It covers only pins that happen in ladder state,
	/// and has no check on the current player or the starting counter.
	/// </summary>
	private void _UpdateLadderStateIcon(int gemCountOverride = -12345)
	{
		WPGame wpgame = Singleton<WPGame>.Instance;
		if(wpgame == null || wpgame.Players == null || wpgame.Players.Length < 2)
		{
			return;
		}

		PlayerState playerState0 = wpgame.Players [0];
		PlayerState playerState1 = wpgame.Players [1];
		PlayerState entityPinned = null;

		if (playerState0.pinned && wpgame.inLadderState)
		{
			entityPinned = playerState0;
		}
		else if (playerState1.pinned && wpgame.inLadderState)
		{
			entityPinned = playerState1;
		}

		if(this.pinnedIcon_Ladder != null)
		{
			// Active state is read before SetActive, so the show tween and the big counter run
			// only on the first show.
			bool wasActive = this.pinnedIcon_Ladder.activeInHierarchy;
			if (entityPinned != null)
			{
				this.pinnedIcon_Ladder.SetActive(true);
				if (!wasActive)
				{
					UpdateTurnCounterBig();
					if(showLadderStateTween != null)
					{
						 showLadderStateTween.Play();
					}
				}
				// Same defensive offset rule as the normal pin icon, using the ladder offset.
				this.pinnedIcon_Ladder.transform.localPosition = this.origPinnedIconLadderPosition + ((entityPinned != playerState0 || !entityPinned.HasDefensiveAbility()) ? Vector3.zero : this.pinnedIconLadderDefensiveOffset);
			}
			else if (wasActive && hideLadderStateTween != null)
			{
				 hideLadderStateTween.Play();
			}
		}

		if (this.pinnedImage_Ladder != null && entityPinned != null)
		{
			GemData data = GemDataManager.Instance.GetDataByGemType(entityPinned.pinnedGemType);
			if (data != null)
			{
				Sprite pinnedSprite = SharedSpritesHolder.Instance.GetIconGemSprite(data.BlockColor);
				if (pinnedSprite != null)
				{
					this.pinnedImage_Ladder.sprite = pinnedSprite;
				}
			}
		}

		if (this.pinnedCounter_Ladder != null && entityPinned != null)
		{
			if (gemCountOverride == -12345)
			{
				this.displayPinnedGemCount = entityPinned.pinnedGemCount;
			}
			this.pinnedCounter_Ladder.text = string.Format ("X {0}", gemCountOverride == -12345 ? (int)entityPinned.pinnedGemCount : gemCountOverride);
		}

		if(this.turnCounter_Ladder != null && entityPinned != null)
		{
			this.turnCounter_Ladder.text = string.Format((entityPinned.pinnedCounter != 1) ? "{0} turns left" : "{0} turn left", entityPinned.pinnedCounter);
		}
	}

	public bool IsInAbilitySequence()
	{
		return this.inAbilitySequence;
	}

	public bool IsInSubmissionSequence()
	{
		return this.inSubmissionSequence;
	}

	/// <summary>
	/// Builds the reward record for tutorial quests and grants the reward locally. Unknown quest
	/// IDs get a null guaranteed entry, no XP and an empty loot list.
	/// </summary>
	void TutorialPVERewards (string quest_id)
	{
		RewardManager.QuestRewards rwd = new RewardManager.QuestRewards();
		RewardManager.mQuestRewards = rwd;

		{
			int xp = 0;
			List<RewardEntry> lootItem = new List<RewardEntry>();

			RewardEntry entry = null;
			WPAnalyticsTransaction analyticsTransaction = new WPAnalyticsTransaction("rewards", "tutorial");
			int amount = 0;
			string currencyId = "";

			switch (quest_id) {
			// Q_FTUE_000 adds 200 to the balance.
			case "Q_FTUE_000":
				currencyId = "SoftCurrency";
				amount = 200;
				entry = new RewardEntry (currencyId, amount);
				Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.AddCurrencyToInventoryLocal (currencyId, amount, analyticsTransaction);
				break;
			case "Q_FTUE_001":
				currencyId = "GachaShard_Premium";
				amount = 400;
				entry = new RewardEntry (currencyId, amount);
				// This grant sets the balance to 400 instead of adding to it.
				Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrencyToInventoryLocal ("GachaShard_Premium", 400, analyticsTransaction);
				break;
			case "Q_FTUE_003":
				currencyId = "Poster_TP_1_Red";
				amount = 1;
				entry = new RewardEntry (currencyId, amount);
				Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.AddColorTPToInventory ("Red", amount, analyticsTransaction);
				break;
			}
			// Only the guaranteed entry is filled. XP stays 0 and the loot list stays empty.
			rwd.GuaranteedRewardEntry = entry;


			rwd.XP = xp;
			rwd.ItemLooted = lootItem;
		}

		RewardManager.mQuestRewards = rwd;

	}

	/// <summary>
	/// Collects the match results and sends them to the server, or, for tutorial matches, grants
	/// local rewards and may jump to the post-match screen. Server errors end in
	/// MatchEndErrorHandler.
	/// </summary>
	public void OnMatchOver(bool win)
	{
		string battleType = null;
		string quest_id = "Unknown";
		string league_id = "Default"; 
		string book_id = "Default";
		int xp = 0; 
		int gems_destroyed = 0; 
		// Stars, loot count, team talent and difficulty are read once, before the battle type
		// branches.
		int stars = RewardManager.GetStarCount(win); 
		int lootGemsDestroyed = RewardManager.GetDestroyedLootGemCount();
		int user_total_talent = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTotalTalentOfWrestlersOnTeam(true); 
		int opponent_total_talent = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTotalTalentOfWrestlersOnTeam(false);
		int difficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();

		bool skipServer = false;

		// Opponent health tracking
		float[] opponentHealthLeftInRatio = new float[0];
		string[] opponentWrestlerIDs = new string[0];

		List<string> player_wrestler_ids = new List<string>();
		List<int> player_wrestler_dmgs = new List<int>();
				
		foreach (PlayerState p in Singleton<WPGame>.Instance.UserPlayers)
		{
			WrestlerItem wrestlerItem = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(p.Wrestler.Form.ID);
			if (wrestlerItem != null)
			{
				// Damage is still sent to the server so the local health can be synced with the server's calculation.
				int hp = 0, evalHp = 0, dmgTaken = 0;
				// Dev trainer path: evaluated HP over max HP, scaled to the wrestler's HP and
				// rounded up, taken from the match start HP. With 50 of 200 evaluated, wrestler HP
				// 120 and start HP 100, damage is 100 - 30 = 70.
				if (Singleton<UIManager>.Instance.DevTrainer_Active)
				{
					evalHp = (int)p.HP + Singleton<BoostController>.Instance.GetHealthRegen();
					int startHp = (int) p.MatchStartHP;

					float hpRatio = (float) evalHp / (float) (int) p.MaxHP;
					int expectedHpDMG = Mathf.CeilToInt(p.Wrestler.HP * hpRatio);

					dmgTaken = startHp - expectedHpDMG;
				}
				else
				{
					// Normal path: stored HP minus battle HP plus regen, floored at 0. Stored 100,
					// battle 60 and regen 10 give 30.
					evalHp = (int)p.HP + Singleton<BoostController>.Instance.GetHealthRegen();
					hp = (int) p.Wrestler.CurrentHP;
					dmgTaken = hp - evalHp;

					if (dmgTaken < 0)
					{
						dmgTaken = 0;
					}
				}
				
				// Before the tutorial is done, damage sent is always 0.
				if(!Singleton<TutorialController>.Instance.IsFTUEComplete())
				{
					dmgTaken = 0;
				}

				player_wrestler_ids.Add(wrestlerItem.Form.ID);
				player_wrestler_dmgs.Add(dmgTaken);
			}
		}
			
        // In PVP and faction feud, the gems and XP fields carry the pin count and the pinned
        // count.
        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
        {
            battleType = "pvp";
            gems_destroyed = RewardManager.GetPinCount(); // PVP reward for gems is pin percentage.
            xp = RewardManager.GetPinnedCount();
        }
        else if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
        {
            battleType = "ff";
            gems_destroyed = RewardManager.GetPinCount(); // PVP reward for gems is pin percentage.
            xp = RewardManager.GetPinnedCount();

			// The current opponent wrestler health, not the health at match end
			opponentHealthLeftInRatio = new float[Singleton<WPGame>.Instance.OpponentPlayers.Length];
			opponentWrestlerIDs = new string[Singleton<WPGame>.Instance.OpponentPlayers.Length];
			for (int i = 0, size = opponentHealthLeftInRatio.Length; i < size; i++)
			{
				// Health left as current HP over the wrestler's base HP. For example, 30 of 120
				// gives 0.25.
				opponentHealthLeftInRatio[i] =  ((float) (int) Singleton<WPGame>.Instance.OpponentPlayers[i].HP / (float) (int) Singleton<WPGame>.Instance.OpponentPlayers[i].Wrestler.HP);
				opponentWrestlerIDs[i] = Singleton<WPGame>.Instance.OpponentPlayers[i].Wrestler.Form.ID;
			}
            if (win)
            {
                List<WrestlerItem> wrestlerList = new List<WrestlerItem>();
                for (int i = 0; i < Singleton<WPGame>.Instance.OpponentPlayers.Length; i++)
                {
                    PlayerState defendingPlayerState = null;
                    defendingPlayerState = Singleton<WPGame>.Instance.Players[i];
                    if (defendingPlayerState != null)
                        wrestlerList.Add(defendingPlayerState.Wrestler);
                }
            }
        }
		else if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			// PVE sends the quest, league and book IDs. A league with an empty book ID keeps
			// "Default".
			QuestData questData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			battleType = "pve"; 
			quest_id = questData.ID;
			if (questData.League != null)
			{
				league_id = questData.League.ID;
				if (questData.League.BookID != string.Empty)
				{
					book_id = questData.League.BookID;			
				}
			}
		}
		else
		{
			// Skip EndMatch on the server and go straight to the post-match report.
			skipServer = true;
		}

		// Stored so ShowEndMatchBanner and the victory callback agree on the path.
		this.shouldSkipServer = skipServer;
		if (skipServer)
		{
			// Tutorial and other skipped matches never contact the server.
			TutorialPVERewards (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID);

			// A tutorial loss goes straight to the post-match screen. A win waits for the victory
			// banner callback.
			if (!Singleton<UIManager>.Instance.DevR16_Active && !win) {
				this.isVictoryBannerDone = true;
				Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>().ShowPostMatchScreen(win);
			}
		}
		else
		{
			LeagueData leagueData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague;
			league_id = (leagueData != null) ? leagueData.ID : league_id; 

			// Reset first, so it stays -1 if no quest data is found.
			mPreBattleStarCount = -1;
			if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
			{
				int difficulty2 = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
				WPPVEProgressionData progress = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
				QuestData q = QuestDataManager.Instance.GetDataWithDifficulty(quest_id, difficulty2);
				if (q != null)
				{
					// Read before EndMatch is sent, which keeps the star count from before this
					// battle.
					progress.GetQuestStarCount(difficulty2, q, out mPreBattleStarCount);
				}
			}
			Singleton<ICWaitIndicator>.Instance.ClearColorBG = true;

			// Fight card mode sends the opponents' remaining health ratios and, on a win, records
			// the defeated opponents.
			if(Singleton<WPGame>.Instance.fightCardMode) {
				opponentHealthLeftInRatio = new float[Singleton<WPGame>.Instance.OpponentPlayers.Length];
				for (int i = 0, size = opponentHealthLeftInRatio.Length; i < size; i++)
				{
					opponentHealthLeftInRatio[i] =  ((float) (int) Singleton<WPGame>.Instance.OpponentPlayers[i].HP / (float) (int) Singleton<WPGame>.Instance.OpponentPlayers[i].Wrestler.HP);
				}

				FightCardManager.Instance.UpdateOpponentHealth (opponentHealthLeftInRatio, league_id, quest_id);

				if(win)
				{
					List<WrestlerItem> wrestlerList = new List<WrestlerItem>();
					for (int i = 0; i < Singleton<WPGame>.Instance.OpponentPlayers.Length; i++)
					{
						PlayerState defendingPlayerState = null;
						defendingPlayerState = Singleton<WPGame>.Instance.OpponentPlayers[i];
						if (defendingPlayerState != null)
							wrestlerList.Add(defendingPlayerState.Wrestler);
					}
					FightCardManager.Instance.RecordPlayerVictory (league_id, quest_id, wrestlerList);
				}
			}
			// Gather fourMatch and fiveMatch count
			int fourMatchCount = (int)Singleton<WPGame>.Instance.Teams[0].fourMatchCount;
			int fiveMatchCount = (int)Singleton<WPGame>.Instance.Teams[0].fiveMatchCount;
			string analyticsBattleID = Singleton<WPAnalyticsManager>.Instance.GetStoredBattleID();
			// The blocking wait with its response handler is registered before Execute.
			TFServerOp op = Multiplayer.Multiplayer.EndMatch (Singleton<SessionManager>.Instance.theSession, battleType, book_id, league_id, quest_id, win, lootGemsDestroyed, fourMatchCount, fiveMatchCount, player_wrestler_ids.ToArray(), player_wrestler_dmgs.ToArray(), stars, gems_destroyed, xp, user_total_talent, opponent_total_talent, difficulty, opponentHealthLeftInRatio, opponentWrestlerIDs, analyticsBattleID);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.END_MATCH, delegate(ICMPMessageType messageType)
				{
					ICMessageResponse resp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(messageType);
					// An error shows a server-priority popup whose button runs
					// MatchEndErrorHandler.
					if (resp.errorCode < 0)
					{
						Singleton<SimplePopupController>.Instance.ShowMessage("MATCH END ERROR", PVEPrepScreenController.MatchStartError(resp.errorCode, book_id, difficulty, league_id, quest_id), new SimplePopupController.PopupButtonCallback(this.MatchEndErrorHandler), "RETURN", SimplePopupController.PopupPriority.ServerError, false, false);
					}
					else {
						// On a loss with no error, the loss banner runs here. Wins get their
						// banner through ShowEndMatchBanner.
						if (!win)
						{
							this.isVictoryBannerDone = true;
							if (!Singleton<UIManager>.Instance.DevR16_Active) {
								Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>().TriggerVictoryBanner(win);
							}
						}
						if (Singleton<WPGame>.Instance.fightCardMode)
						{
							FightCard fightCard = FightCardManager.Instance.GetFightCardOfLeagueID (league_id);
							int lastQuestIndex = fightCard.League.Quests.Count - 1;
							// After any fight card result other than a win of the league's last
							// quest, PVE progress is requested again.
							bool wonLastQuest = (quest_id == fightCard.League.Quests [lastQuestIndex].ID && win); 
							if (!wonLastQuest)
							{
								TFServerOp getPVEProgressOp = Multiplayer.Multiplayer.GetPVEProgress(Singleton<SessionManager>.Instance.theSession);
								Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_PVE_PROGRESS, null, getPVEProgressOp);
								getPVEProgressOp.Execute();
							}
						}
					}
					return true;
				}, op);
			op.Execute();
        }
	}

	/// <summary>
	/// Works out the same server-skip decision as OnMatchOver and starts the banner. The r16
	/// controller handles both outcomes, while the normal path here handles wins only.
	/// </summary>
	public void ShowEndMatchBanner(bool win)
	{
		bool skipServer = false;
		// The empty branches mean these battle types use the server. Only the final else skips it.
		if(Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
		}
		else if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
		{
		}
		else if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
		}
		else
		{
			skipServer = true;
		}

		this.shouldSkipServer = skipServer;
		if (Singleton<UIManager>.Instance.DevR16_Active)
		{
			Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>().Run (win, skipServer);
		}
		else if (win)
		{
			Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>().TriggerVictoryBanner (win, new EventDelegate.Callback (WaitCallingPostMatchWhenSkipServerAfterWin));
		}
	}

	/// <summary>
	/// After an end-match error, sets the return location to the main menu and loads the front end
	/// behind a black fade, through whichever post-match controller is active.
	/// </summary>
	private void MatchEndErrorHandler()
	{
		KFFSingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.MainMenu);
		if (Singleton<UIManager>.Instance.DevR16_Active) {
			Singleton<ScreenFadeController>.Instance.ShowBlackFade(Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>().LoadFrontEndSceneAfterFade);
		} else {
			Singleton<ScreenFadeController>.Instance.ShowBlackFade(Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>().LoadFrontEndSceneAfterFade);
		}
	}

	/// <summary>
	/// After the victory banner, a skipped-server win goes straight to the post-match screen.
	/// Server wins only set the banner flag here.
	/// </summary>
	private void WaitCallingPostMatchWhenSkipServerAfterWin()
	{
		isVictoryBannerDone = true;
		if (shouldSkipServer && !Singleton<UIManager>.Instance.DevR16_Active)
		{
			Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>().ShowPostMatchScreen(true);
		}
	}

	/// <summary>
	/// Set when the victory or loss banner step is done, on every end-match path in this class.
	/// </summary>
	public bool isVictoryBannerDone = false;

	private bool shouldSkipServer = false;

	/// <summary>
	/// Sends a match result request with the team talent totals and blocks until the MATCH_RESULT
	/// response arrives, with no response handler.
	/// </summary>
	private void MatchResult(bool win, int stars, int pins, int pinned, int lootGemsDestroyed)
	{
		int user_total_talent = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTotalTalentOfWrestlersOnTeam(true); 
		int opponent_total_talent = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTotalTalentOfWrestlersOnTeam(false);
		TFServerOp op = Multiplayer.Multiplayer.MatchResult(Singleton<SessionManager>.Instance.theSession, win, stars, pins, pinned, lootGemsDestroyed, user_total_talent, opponent_total_talent);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.MATCH_RESULT, null, op);
		op.Execute ();
	}

	/// <summary>
	/// Damage is passed as a positive number and heal as a negative one, both through
	/// ShowDamageOrHealText.
	/// </summary>
	public void ShowDamageText(int damageAmount, int playerIndex)
	{
		int amount = damageAmount;
		ShowDamageOrHealText(amount, playerIndex);
	}

	public void ShowHealText(int healAmount, int playerIndex)
	{
		int amount = -healAmount;
		ShowDamageOrHealText(amount, playerIndex);
	}

	public void ShowDamageOrHealText(int amount, int playerIndex)
	{
		ShowDamageIndicator(playerIndex, amount);
	}

	/// <summary>
	/// Queues the banner and pumps the queue at once, so an empty queue shows it this frame.
	/// </summary>
	public void ShowExtraTurnBanner(int playerIndex, int extraTurnCount = 1)
	{
		bannerQueue.Add (new BattleHudController.BannerQueueItem (playerIndex, BannerQueueItem.BannerType.ExtraTurn, Singleton<BattleMessagesController>.Instance.GetExtraTurnTween(), extraTurnCount));
		UpdateBannerQueue ();
	}

	public void ShowWildCardBanner(int playerIndex)
	{
		bannerQueue.Add (new BattleHudController.BannerQueueItem (playerIndex, BannerQueueItem.BannerType.WildCard, Singleton<BattleMessagesController>.Instance.GetWildCardTween()));
		UpdateBannerQueue ();
	}

	/// <summary>
	/// Plays the banner's message. The extra turn label goes on the current player's side: a count
	/// of 1 reads "Extra Turn" and 3 reads "3 Extra Turns".
	/// </summary>
	private void ShowBanner(BattleHudController.BannerQueueItem.BannerType bannerType, int param)
	{
		int index = (Singleton<WPGame>.Instance.CurrentPlayer != Singleton<WPGame>.Instance.Players[0]) ? 1 : 0;
		switch (bannerType)
		{
		case BattleHudController.BannerQueueItem.BannerType.ExtraTurn:
			Singleton<BattleMessagesController>.Instance.PlayExtraTurn ();
			if ( index < this.extraTurnLabels.Length && this.extraTurnLabels [index] != null)
				this.extraTurnLabels [index].text = (param == 1 ? string.Empty : param.ToString () + " ") + "Extra Turn" + (param == 1 ? string.Empty : "s");

			break;
		case BattleHudController.BannerQueueItem.BannerType.WildCard:
			Singleton<BattleMessagesController>.Instance.PlayWildCard ();
			break;
		}
	}

	/// <summary>
	/// Two-step handling of the head item: on first sight it is marked played and shown, and on a
	/// later frame it is removed once its tween has stopped or it has none.
	/// </summary>
	private void UpdateBannerQueue()
	{
		if (this.bannerQueue.Count > 0)
		{
			if (this.bannerQueue[0].played)
			{
				if (this.bannerQueue[0].tweenController == null || !this.bannerQueue[0].tweenController.AnyTweenPlaying())
				{
					this.bannerQueue.RemoveAt(0);
				}
			}
			else
			{
				this.bannerQueue[0].played = true;
				this.ShowBanner(this.bannerQueue[0].bannerType, this.bannerQueue[0].param);
			}
		}
	}

	/// <summary>
	/// Spawns the destruction effect for one cell. Gems with a modifier use their modifier effects,
	/// and those replace the normal burst when any of them spawns. Other gems get the single-prefab
	/// burst in low quality or for blasts, or the per-type prefab otherwise.
	/// </summary>
	public void InstantiateGemMatchFX(PZGameGridCell gridCell, PZGameBlock.DestroyType destroyType)
	{
		if (gridCell != null && gridCell.block != null)
		{
			// destroy blocks with gemmodifiers will have different fx
			if(gridCell.block.GetGemModifier() != GemModifier.None)
			{
				// The modifier's position in the GemModifier enum selects its effect entry.
				int index = Array.IndexOf(Enum.GetValues(typeof(GemModifier)), gridCell.block.GetGemModifier());

				if(!Singleton<WPGame>.Instance.disableFX && GemModifierTriggerFXList != null && GemModifierTriggerFXList.Length > index && GemModifierTriggerFXList[index] != null)
				{
					PZGameBoard gameBoard = PZGameBoard.Instance;
					
					bool modifierTriggerFXFound = false;
					
					GemModifierTriggerFXInfo modifierTriggerFX = GemModifierTriggerFXList[index];
					
					foreach(GemModifierTriggerFXPrefabInfo prefabInfo in modifierTriggerFX.prefabs)
					{
						if (prefabInfo != null && prefabInfo.prefabs != null && prefabInfo.prefabs.Length > 0)
						{
							GameObject prefab = null;
							
							// A group holding one prefab uses it for every colour. Otherwise the
							// gem type's enum position picks the prefab, and a position out of
							// range spawns nothing for that group.
							if (prefabInfo.prefabs.Length == 1)
							{
								prefab = prefabInfo.prefabs[0];
							}
							else
							{
								int gemIndex = Array.IndexOf(Enum.GetValues(typeof(GemType)), gridCell.block.gemType);
								if(gemIndex >= 0 && gemIndex < prefabInfo.prefabs.Length)
								{
									prefab = prefabInfo.prefabs[gemIndex];
								}
							}

							if (prefab != null)
							{
								Transform fxToGameBoard = Singleton<ParticleCanvasController>.Instance.transform;
								// A prefab on the board's layer is parented to the board so it
								// draws with the board. Any other prefab goes on the particle
								// canvas.
								if(prefab.layer == gameBoard.gameObject.layer)
								{
									fxToGameBoard = gameBoard.transform;
								}
							
								GameObject vfxObj = UnityExtensions.InstantiateAsChild(fxToGameBoard, prefab);
								if (vfxObj != null)
								{
									modifierTriggerFXFound = true;

									vfxObj.transform.position = gridCell.transform.position;

									switch(prefabInfo.placement)
									{
									case GemModifierTriggerFXPrefabInfo.PlacementType.OnGem:
										break;

									// Row effects centre horizontally on the board and column
									// effects vertically, keeping the cell's other coordinate.
									case GemModifierTriggerFXPrefabInfo.PlacementType.OnRow:
										Vector3 pos = vfxObj.transform.position;
										pos.x = gameBoard.transform.position.x;
										vfxObj.transform.position = pos;
										break;
									
									case GemModifierTriggerFXPrefabInfo.PlacementType.OnColumn:
										pos = vfxObj.transform.position;
										pos.y = gameBoard.transform.position.y;
										vfxObj.transform.position = pos;
										break;

									// Walks to the two ends of the diagonal through the cell, with
									// column going down while row goes up, and then the reverse,
									// and places the effect halfway between the end cells.
									case GemModifierTriggerFXPrefabInfo.PlacementType.Diagonal1:
									{
										int topRightX = gridCell.gridColumn;
										int topRightY = gridCell.gridRow;
										while(topRightX > 0 && topRightY < gameBoard.gridHeight-1)
										{
											--topRightX;
											++topRightY;
										}
										PZGameGridCell topRightGridCell = gameBoard.GetGridCell(topRightX, topRightY);

										int bottomLeftX = gridCell.gridColumn;
										int bottomLeftY = gridCell.gridRow;
										while(bottomLeftX < gameBoard.gridWidth-1 && bottomLeftY > 0)
										{
											++bottomLeftX;
											--bottomLeftY;
										}
										PZGameGridCell bottomLeftGridCell = gameBoard.GetGridCell(bottomLeftX, bottomLeftY);

										vfxObj.transform.position = topRightGridCell.transform.position + ((bottomLeftGridCell.transform.position - topRightGridCell.transform.position) * 0.5f);
										break;
									}

									// Example on a 7 by 7 board at column 2, row 4: the walk stops
									// at (0,2) and (4,6), and the effect sits midway between those
									// two cells.
									case GemModifierTriggerFXPrefabInfo.PlacementType.Diagonal2:
									{
										int topLeftX = gridCell.gridColumn;
										int topLeftY = gridCell.gridRow;
										while(topLeftX > 0 && topLeftY > 0)
										{
											--topLeftX;
											--topLeftY;
										}
										PZGameGridCell topLeftGridCell = gameBoard.GetGridCell(topLeftX, topLeftY);

										int bottomRightX = gridCell.gridColumn;
										int bottomRightY = gridCell.gridRow;
										while(bottomRightX < gameBoard.gridWidth-1 && bottomRightY < gameBoard.gridHeight-1)
										{
											++bottomRightX;
											++bottomRightY;
										}
										PZGameGridCell bottomRightGridCell = gameBoard.GetGridCell(bottomRightX, bottomRightY);

										vfxObj.transform.position = topLeftGridCell.transform.position + ((bottomRightGridCell.transform.position - topLeftGridCell.transform.position) * 0.5f);
										break;
									}
									}
								
									// The group's rotation is applied after placement, whatever
									// the placement type.
									vfxObj.transform.localEulerAngles = prefabInfo.eulerAngles;
								}
							}
						}
					}
					
					// Any modifier effect spawned means no normal burst for this gem.
					if(modifierTriggerFXFound)
					{
						// skip the gem match fx in these circumstances
						return;
					}
				}
			}

			// The gem type's enum position selects both the list prefab and the tint.
			int gemMatchIndex = Array.IndexOf(Enum.GetValues(typeof(GemType)), gridCell.block.gemType);
			GameObject[] fxlist = this.GemMatchFXPrefabList;
			GameObject fx = this.GemMatchFXPrefab;
			// Blasts prefer the blast prefab and fall back to the gem match prefab.
			if (destroyType == PZGameBlock.DestroyType.Blast)
			{
				fx = this.BlastMatchFXPrefab;
			}
			
			// This path is tinted with SetVFXColor. The per-type list path below is not tinted.
			if (mUseLowVFX || destroyType == PZGameBlock.DestroyType.Blast)
			{
				// display instance of gem destroy FX prefab
				if (fx == null)
				{
					fx = this.GemMatchFXPrefab;
				}
				if (Singleton<WPGame>.Instance.disableFX)
				{
					fx = null;
				}
				if (fx != null)
				{
					GameObject vfxObj = UnityExtensions.InstantiateAsChild(Singleton<ParticleCanvasController>.Instance.transform, fx);
					vfxObj.transform.position = gridCell.transform.position;

					SetVFXColor(vfxObj, gemMatchIndex);	
				}
			}
			else
			{
				// display instance of gem destroy FX prefab
				if (fxlist == null || gemMatchIndex < 0 || gemMatchIndex >= fxlist.Length || fxlist[gemMatchIndex] == null)
				{
					fxlist = this.GemMatchFXPrefabList;
				}
				if (Singleton<WPGame>.Instance.disableFX)
				{
					fxlist = null;
				}
				if (fxlist != null && gemMatchIndex >= 0 && gemMatchIndex < fxlist.Length && fxlist[gemMatchIndex] != null)
				{
					GameObject vfxObj = UnityExtensions.InstantiateAsChild(Singleton<ParticleCanvasController>.Instance.transform, fxlist[gemMatchIndex]);
					vfxObj.transform.position = gridCell.transform.position;

				}
			}
		}
	}

	/// <summary>
	/// Shows the player's non-defensive abilities only while the player is neither pinned nor in
	/// submission.
	/// </summary>
	public void UpdatePlayerHiddenAbilities()
	{
		this.AbilityTrays[0].ShowNonDefensiveAbilities((!Singleton<WPGame>.Instance.Players[0].pinned && !Singleton<WPGame>.Instance.Players[0].inSubmission));
	}

	public void UpdateOpponentHiddenAbilities()
	{
		this.AbilityTrays[1].ShowNonDefensiveAbilities((!Singleton<WPGame>.Instance.Players[1].pinned && !Singleton<WPGame>.Instance.Players[1].inSubmission));
	}

	/// <summary>
	/// A count of 1 plays tween 0 and hides the label. A count of 5 with three tweens plays tween 2
	/// and shows "x5". Counts of zero or less do nothing.
	/// </summary>
	public void ShowComboCounter(int playerIdx, int comboCount)
	{
		if (comboCount <= 0)
		{
			return;
		}
		int num = comboCount - 1;
		if (num > this.ComboCounters[playerIdx].tweenControllers.Length - 1)
		{
			num = this.ComboCounters[playerIdx].tweenControllers.Length - 1;
		}
		if (this.ComboCounters[playerIdx].tweenControllers[num] != null)
		{
			this.ComboCounters[playerIdx].tweenControllers[num].Play();
		}
		if (this.ComboCounters[playerIdx].label != null)
		{
			this.ComboCounters[playerIdx].label.gameObject.SetActive(comboCount > 1);
			this.ComboCounters[playerIdx].label.text = "x" + comboCount;
		}
		this.comboCounterShown[playerIdx] = true;
	}

	public void HideComboCounter(int playerIdx)
	{
		if (this.comboCounterShown[playerIdx])
		{
			this.comboCounterShown[playerIdx] = false;
			if (this.ComboCounters[playerIdx].hideTweenController != null)
			{
				this.ComboCounters[playerIdx].hideTweenController.Play();
			}
		}
	}

	public void HideComboCounters()
	{
		this.HideComboCounter(0);
		this.HideComboCounter(1);
	}

	/// <summary>
	/// Shows a per-player gem counter. The label always updates, but the show tween plays only if
	/// the counter is not already showing.
	/// </summary>
	public void ShowGemCounter(int playerIdx, int gemCount)
	{
		if (gemCount <= 0)
		{
			return;
		}
		if (!this.gemCounterShown[playerIdx])
		{
			// The tween index is the count itself, clamped to the last index, so a count of 1 uses
			// tween 1.
			int num = gemCount;
			if (num > this.GemCounters[playerIdx].tweenControllers.Length - 1)
			{
				num = this.GemCounters[playerIdx].tweenControllers.Length - 1;
			}
			if (this.GemCounters[playerIdx].tweenControllers[num] != null)
			{
				this.GemCounters[playerIdx].tweenControllers[num].Play();
			}
			this.gemCounterShown[playerIdx] = true;
		}
		if (this.GemCounters[playerIdx].label != null)
		{
			this.GemCounters[playerIdx].label.gameObject.SetActive(gemCount >= 0);
			this.GemCounters[playerIdx].label.text = gemCount.ToString();
		}
	}

	public void HideGemCounter(int playerIdx)
	{
		if (this.gemCounterShown[playerIdx])
		{
			this.gemCounterShown[playerIdx] = false;
			if (this.GemCounters[playerIdx].hideTweenController != null)
			{
				this.GemCounters[playerIdx].hideTweenController.Play();
			}
		}
	}

	public void HideGemCounters()
	{
		this.HideGemCounter(0);
		this.HideGemCounter(1);
	}

    /// <summary>
    /// Flies one particle to any transform as an effects-only flight that fills nothing, and calls
    /// doneCallback after it lands. Returns false, and launches nothing, when there is no prefab,
    /// player or target.
    /// </summary>
    public bool GenericFlyFX(PlayerState player, Vector3 startPos, Transform target, GemType matchGemType, Action<PlayerState, object, Transform> doneCallback = null, object doneCallbackParam = null, GameObject flyFxPrefab = null)
    {
        if (flyFxPrefab == null)
        {
            flyFxPrefab = this.FlyFxPrefab;
        }

        if (flyFxPrefab != null && player != null && target != null)
		{
			List<GameObject> flyObjects = new List<GameObject>();
			GameObject flyObj = UnityExtensions.InstantiateAsChild(Singleton<ParticleCanvasController>.Instance.transform, flyFxPrefab);
			flyObj.transform.position = startPos;
			flyObjects.Add(flyObj);

			SetGemColor(flyObj, matchGemType);

	        // This flight has no match, a fill of 0 and index 0, so landing only plays the
	        // optional add burst and the callback.
	        StartCoroutine(MoveFlyFX(flyObj, null, matchGemType, target, true, startPos, flyObjects, 0, 0, null, 0, doneCallback, doneCallbackParam));

			return true;
		}
		return false;
	}

	/// <summary>
	/// Shows the ability help panel and hides the power move banner. Ignored once the match is
	/// over.
	/// </summary>
	public void ShowAbilityHelp(string title, string message, int selectCount, System.Action confirmedCallback, bool selectColumns = false, bool selectRows = false, bool selectArea = false)
	{
		if (Singleton<WPGame>.Instance.isMatchOver)
		{
			return;
		}
		if (this.abilityHelp != null)
		{
			this.abilityHelpShown = true;
			this.abilityHelp.Show(title, message, selectCount, confirmedCallback, selectColumns, selectRows, selectArea);
			Singleton<BattleMessagesController>.Instance.HideBannerPowerMove();
		}
	}

	public void HideAbilityHelp()
	{
		if (this.abilityHelp != null)
		{
			this.abilityHelpShown = false;
			this.abilityHelp.Hide();
		}
	}

	/// <summary>
	/// Puts the game in Idle, hides the opponent side with the hide tween, and shows the new
	/// opponent message. The callback runs when the hide tween finishes.
	/// </summary>
	public void StartOpponentSwitch(EventDelegate.Callback hideDoneCallback)
	{
		Singleton<WPGame>.Instance.SetGameState(GameState.Idle);
		if(this.opponentSwitchHideTween != null)
		{
			this.opponentSwitchHideTween.PlayWithCallback(hideDoneCallback, true);
		}

		Singleton<BattleMessagesController>.Instance.ShowNewOpponent ();
	}

	public void FinishOpponentSwitch()
	{
		if(this.opponentSwitchShowTween != null)
		{
			this.opponentSwitchShowTween.Play();
		}
	}

	/// <summary>
	/// Starts the opponent portraits from the current opponent and wraps around. With 3 opponents
	/// and current index 2, the slots show opponents 2, 0 and 1.
	/// </summary>
	public void SetupOpponentPortraits()
	{
		UpdateOpponentSwitchCounter();
		
		WPGame wpgame = Singleton<WPGame>.Instance;
		int k = wpgame.currentOpponentIndex;
		foreach (int i in opponentPortraitIndices)
		{
			if (i >= 0 && i < HeroPortraits.Length && HeroPortraits[i] != null)
			{
				HeroPortraits[i].OnCloseSuperstarInfo();
				HeroPortraits[i].Init((int)wpgame.OpponentPlayers[k].allPlayersIndex);
				HeroPortraits[i].gameObject.SetActive(true);
				
				k++;
				if (k >= wpgame.OpponentPlayers.Length)
				{
					k = 0;
				}
			}
		}

		UpdateLadderPortraits();
	}

	/// <summary>
	/// Closes the superstar popup on every valid user and opponent portrait.
	/// </summary>
	public void CloseAllSSInfoPopup()
	{
		foreach (int i in userPortraitIndices)
		{
			if (i >= 0 && i < HeroPortraits.Length && HeroPortraits[i] != null)
			{
				HeroPortraits[i].OnCloseSuperstarInfo();
			}
		}

		foreach (int i in opponentPortraitIndices)
		{
			if (i >= 0 && i < HeroPortraits.Length && HeroPortraits[i] != null)
			{
				HeroPortraits[i].OnCloseSuperstarInfo();
			}
		}
	}

	/// <summary>
	/// Writes the switch counter to each opponent label and plays partner-ready tweens when the
	/// ready state changes. Outside tag mode only the first label is visible.
	/// </summary>
	public void UpdateOpponentSwitchCounter()
	{
		WPGame wpgame = Singleton<WPGame>.Instance;
		int k = this.opponentSwitchCounters.Length;
		if (!WPGame.IsTagMode())
		{
			k = 1;
		}
		for (int i = 0; i < this.opponentSwitchCounters.Length; i++)
		{
			int opponentSwitchCounter = wpgame.opponentSwitchCounter;
			Text label = this.opponentSwitchCounters[i];
			if (label != null)
			{
				label.text = opponentSwitchCounter.ToString();
				label.gameObject.SetActive(i < k);
			}
			// Ready state is 1 only when the counter has reached 0 and there is more than one
			// opponent. A counter of 2 with three opponents gives 0.
			int num = (opponentSwitchCounter > 0 || Singleton<WPGame>.Instance.OpponentPlayers.Length <= 1) ? 0 : 1;
			// Tweens play only on a change of state, so calling this every turn does not replay
			// them.
			if (this.opponentPartnerReadyShown[i] != num)
			{
				this.opponentPartnerReadyShown[i] = num;
				if (num != 0)
				{
					if (i < this.opponentPartnerReadyShowTweens.Length && this.opponentPartnerReadyShowTweens[i] != null)
					{
						this.opponentPartnerReadyShowTweens[i].Play();
					}
				}
				else if (i < this.opponentPartnerReadyHideTweens.Length && this.opponentPartnerReadyHideTweens[i] != null)
				{
					this.opponentPartnerReadyHideTweens[i].Play();
				}
			}
		}
	}

	/// <summary>
	/// Player counterpart of StartOpponentSwitch. The switch message plays before the hide tween.
	/// </summary>
	public void StartPlayerSwitch(EventDelegate.Callback hideDoneCallback)
	{
		Singleton<WPGame>.Instance.SetGameState(GameState.Idle);
        Singleton<BattleMessagesController>.Instance.PlayPlayerSwitch ();
		if(this.playerSwitchHideTween != null)
		{
			this.playerSwitchHideTween.PlayWithCallback(hideDoneCallback, true);
		}
	}

	/// <summary>
	/// Plays the show tween and starts the two tag-related tutorial steps if their previous steps
	/// are complete.
	/// </summary>
	public void FinishPlayerSwitch()
	{
		if(this.playerSwitchShowTween != null)
		{
			this.playerSwitchShowTween.Play();
		}

		Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight3_Tagged1");
		Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight3_Tagged2");
	}

	/// <summary>
	/// Player counterpart of SetupOpponentPortraits: the slots start at the current player and wrap
	/// around the user team.
	/// </summary>
	public void SetupPlayerPortraits()
	{
		UpdatePlayerSwitchCounter();
		
		WPGame wpgame = Singleton<WPGame>.Instance;
		int k = wpgame.currentPlayerIndex;
		foreach (int i in userPortraitIndices)
		{
			if (i >= 0 && i < HeroPortraits.Length && HeroPortraits[i] != null)
			{
				HeroPortraits[i].OnCloseSuperstarInfo();
				HeroPortraits[i].Init((int)wpgame.UserPlayers[k].allPlayersIndex);
				HeroPortraits[i].gameObject.SetActive(true);
				k++;
				if (k >= wpgame.UserPlayers.Length)
				{
					k = 0;
				}
			}
		}

		UpdateLadderPortraits();
	}

	/// <summary>
	/// Player counterpart of UpdateOpponentSwitchCounter. Showing the ready state also chains a
	/// second tween and plays the tag-ready sound.
	/// </summary>
	public void UpdatePlayerSwitchCounter()
	{
		WPGame wpgame = Singleton<WPGame>.Instance;
		int j = this.playerSwitchCounters.Length;
		if (!WPGame.IsTagMode())
		{
			j = 1;
		}
		for (int i = 0; i < this.playerSwitchCounters.Length; i++)
		{
			int playerSwitchCounter = wpgame.playerSwitchCounter;
			Text label = this.playerSwitchCounters[i];
			if (label != null)
			{
				label.text = playerSwitchCounter.ToString();
				label.gameObject.SetActive(i < j);
			}
			int num = (playerSwitchCounter > 0 || Singleton<WPGame>.Instance.UserPlayers.Length <= 1) ? 0 : 1;
			if (this.playerPartnerReadyShown[i] != num)
			{
				this.playerPartnerReadyShown[i] = num;
				if (num != 0)
				{
					if (i < this.playerPartnerReadyShowTweens.Length && this.playerPartnerReadyShowTweens[i] != null)
                    {
                        // The second tween starts from the first tween's completion callback.
                        this.playerPartnerReadyShowTweens[i].PlayWithCallback(new EventDelegate.Callback(this.playerPartnerReadyShowTweensPt2[i].Play), true);
                        this.GetComponent<AudioSource>().PlayOneShot(this.TagReadySound);
					}
				}
				else if (i < this.playerPartnerReadyHideTweens.Length && this.playerPartnerReadyHideTweens[i] != null)
				{
					this.playerPartnerReadyHideTweens[i].Play();
				}
			}
		}
	}

	public GameObject GetHealthBar(int playerIndex)
	{
		return this.HeroPortraits [playerIndex].HealthBar;
	}

	/// <summary>
	/// Pushes HP to the portrait's health bar when health bars are in use. Negative overrides mean
	/// the player's live HP and max HP.
	/// </summary>
	public void UpdateHealthBar(int playerIndex, int hpOverride = -1, int maxhpOverride = -1, bool showCritical = true, bool animate = true)
	{
		int hp = (hpOverride < 0) ? (int)Singleton<WPGame>.Instance.Players[playerIndex].HP : hpOverride;
		if (Singleton<WPGame>.Instance.IsUsingHealthBars())
		{
			this.HeroPortraits[playerIndex].SetHealth(hp, (maxhpOverride < 0) ? (int)Singleton<WPGame>.Instance.Players[playerIndex].MaxHP : maxhpOverride, animate);
		}
		// Critical means exactly 0 HP. The show or hide tween plays only when this differs from
		// what is already shown.
		bool critical = (hp == 0);
		if (showCritical && playerIndex >= 0 && playerIndex < this.healthCriticalShown.Length && critical != this.healthCriticalShown[playerIndex])
		{
			this.healthCriticalShown[playerIndex] = critical;
			if (critical)
			{
				if (playerIndex < this.showHealthCriticalTweens.Length && this.showHealthCriticalTweens[playerIndex] != null)
				{
					this.showHealthCriticalTweens[playerIndex].Play();
				}
			}
			else if(playerIndex < this.hideHealthCriticalTweens.Length && this.hideHealthCriticalTweens[playerIndex] != null)
			{
				this.hideHealthCriticalTweens[playerIndex].Play();
			}
		}
	}

	/// <summary>
	/// Passes the starting health as a fraction of max. For example, 150 of 200 gives 0.75.
	/// </summary>
	public bool UpdateHealthCountdown2(int playerIndex, float progress, int maxhp, int initialhp, int maxLoot, out int lootIconCount, out int healthNotchCount, int failNotchCount)
	{
		return this.HeroPortraits[playerIndex].SetHealthCountdown(progress, (float)initialhp/(float)maxhp, maxLoot, out lootIconCount, out healthNotchCount, failNotchCount);
	}

	public void ShowFailMark(int playerIndex, int failNotchCount)
	{
		this.HeroPortraits[playerIndex].ShowFailMark(failNotchCount);
	}

	public void HideHealthBar(int playerIndex)
	{
		this.HeroPortraits[playerIndex].gameObject.SetActive(false);
	}

	public void PlayerTagClicked1()
	{
		Singleton<WPGame>.Instance.PlayerTagClicked(0);
	}

	public void OpponentTagClicked1()
	{
		Singleton<WPGame>.Instance.OpponentTagClicked(0);
	}

	public void PlayerTagClicked2()
	{
		Singleton<WPGame>.Instance.PlayerTagClicked(1);
	}

	public void OpponentTagClicked2()
	{
		Singleton<WPGame>.Instance.OpponentTagClicked(1);
	}

	/// <summary>
	/// In ladder UI, copies each hero portrait sprite to the ladder portrait at the same index.
	/// </summary>
	private void UpdateLadderPortraits()
	{
		if (Singleton<WPGame>.Instance.IsUsingLadderUI())
		{
			for (int i = 0; i < LadderPortraits.Length; ++i)
			{
				if (i < HeroPortraits.Length && HeroPortraits[i] != null && HeroPortraits[i].HeroPortrait != null && LadderPortraits[i] != null)
				{
					LadderPortraits[i].sprite = HeroPortraits[i].HeroPortrait.sprite;
				}
			}
		}
	}

	/// <summary>
	/// Shows the iron man HUD only in iron man matches, with at most two scores, and the turns left
	/// or the localized sudden death text.
	/// </summary>
	public void UpdateIronManHUD()
	{
		bool ironManMatch = (WPGame.GetSpecialMatchType() == SpecialMatchType.IronMan);
		if (ironManHUD != null)
		{
			ironManHUD.SetActive(ironManMatch);
		}
		if (ironManMatch)
		{
			for (int i = 0; i < ironManScores.Length; ++i)
			{
				if (i < 2 && ironManScores[i] != null)
				{
					ironManScores[i].text = Singleton<WPGame>.Instance.ironManScores[i].ToString();
				}
			}
			if (ironManTurnCounter != null)
			{
				ironManTurnCounter.text = (Singleton<WPGame>.Instance.ironManSuddenDeath == false ? Singleton<WPGame>.Instance.ironManTurnsLeft.ToString() : "Sudden Death");
			}
		}
	}

	/// <summary>
	/// In survival, spawn-mode or gem-weight matches outside faction feud, swaps the pause icons
	/// for the info icon.
	/// </summary>
	public void UpdateStipulationHUD()
	{
		if (Singleton<WPGame>.Instance.isSurvivalMatch || Singleton<WPGame>.Instance.hasGenModSpawnMode || Singleton<WPGame>.Instance.hasAlterGemWeightMode)
		{
			if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud) {
				this.iconPauseImage.gameObject.SetActive(false);
				this.iconPauseGlowImage.gameObject.SetActive(false);
				this.iconInfoImage.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Shows survival UI only in survival matches, and sets the turn label on every call.
	/// </summary>
	public void UpdateSurvivalHUD()
	{
		if (this.survivalHUD != null)
		{
			this.survivalHUD.SetActive(Singleton<WPGame>.Instance.isSurvivalMatch);
		}

		if (this.pinMeterBannedIcon != null) {
			this.pinMeterBannedIcon.gameObject.SetActive (Singleton<WPGame>.Instance.isSurvivalMatch);
		}

		if (Singleton<WPGame>.Instance.isSurvivalMatch)
		{
			// The first time only, the board background takes the survival colour, and so does the
			// target colour of the player turn banner's seventh tween.
			if (!this.doneFirstInitSurvivalUI)
			{
				this.gemBoardBackgroundImage.color = this.survivalGemBoardBackgroundColor;
				TweenColor TweenC = (TweenColor) this.PlayerTurnBannerShow.Tweens[6];
				TweenC.to = this.survivalGemBoardBackgroundColor;
				this.doneFirstInitSurvivalUI = true;
			}
			if (this.survivalTurnCounter != null)
			{
				this.survivalTurnCounter.text = KFFLocalization.Get("!!SURVIVAL_TURN_COUNTER") + " " + Singleton<WPGame>.Instance.survivalTurnsLeft.ToString();
			}
		}
	}

	public void CheckCloseSurvivalTooltip()
	{
		if (Singleton<WPGame>.Instance.isSurvivalMatch)
		{
			if (this.survivalTooltip.activeSelf)
			{
				this.survivalTooltip.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Toggles the tooltip. The transparent background catches raycasts only while the tooltip is
	/// open.
	/// </summary>
	public void OpenSurvivalTooltip()
	{
		this.survivalTooltip.SetActive(!this.survivalTooltip.activeSelf);
		this.survivalHUDTransparentBG.raycastTarget = this.survivalTooltip.activeSelf;
	}

	public void CloseSurvivalTooltip()
	{
		this.survivalTooltip.SetActive(false);
		this.survivalHUDTransparentBG.raycastTarget = false;
	}

	/// <summary>
	/// Shows one gauntlet tile per opponent in the quest and reveals the portraits of opponents
	/// reached so far, with the unknown sprite for the rest.
	/// </summary>
	public void UpdateGauntletHUD()
	{
		bool gauntletMatch = (WPGame.GetSpecialMatchType() == SpecialMatchType.Gauntlet);
		if (gauntletHUD != null)
		{
			gauntletHUD.SetActive(gauntletMatch);
		}

		if (gauntletMatch)
		{
			QuestData q = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			int numOpponents = q.GetOpponentWrestlerCount();

			for (int i = 0; i < gauntletOpponentTiles.Length; ++i)
			{
				GameObject tile = gauntletOpponentTiles[i];
				if (tile != null)
				{
					tile.SetActive(i < numOpponents);
				}
			}

			for (int i = 0; i < gauntletPortraits.Length; ++i)
			{
				Image portrait = gauntletPortraits[i];
				if (portrait != null && i < numOpponents)
				{
					// With current opponent index 1, portraits 0 and 1 are revealed from players 1
					// and 2.
					if (i <= Singleton<WPGame>.Instance.currentOpponentIndex)
					{
						PlayerState playerState = Singleton<WPGame>.Instance.GetPlayer(i + 1);
						WrestlerData wrestlerData = playerState.Wrestler.Form;
						Sprite wrestlerPortrait = SharedSpritesHolder.Instance.GetWrestlerPortrait(wrestlerData);
						portrait.sprite = wrestlerPortrait;
					}
					else
					{
						portrait.sprite = this.gauntletUnknownPortraitSprite;
					}
				}
			}
		}
	}

	/// <summary>
	/// Turns on every cage match label and sets each to the text for the current cage state.
	/// </summary>
	public void UpdateCageMatchHUD()
	{
		bool cageMatch = (WPGame.GetSpecialMatchType() == SpecialMatchType.CageMatch);
		if (cageMatchHUD != null)
		{
			cageMatchHUD.SetActive(cageMatch);
		}
		if (cageMatch)
		{
			string text = WPGame.GetCageMatchStateText(Singleton<WPGame>.Instance.cageMatchState);
            for (int i = 0; i < this.cageMatchStateLabels.Length; i++)
            {
                if (this.cageMatchStateLabels[i] != null)
                {
                    this.cageMatchStateLabels[i].enabled = true;
                    this.cageMatchStateLabels[i].gameObject.SetActive(true);
                    this.cageMatchStateLabels[i].text = text;
                }
            }
		}
	}

	public void UpdateIQuitMatchHUD()
	{
		bool iquitMatch = (WPGame.GetSpecialMatchType() == SpecialMatchType.IQuit);
		if (iQuitMatchHUD != null)
		{
			iQuitMatchHUD.SetActive(iquitMatch);
		}
	}

	/// <summary>
	/// Loads the hardcore weapon gem's texture as a sprite. The icon is cleared when the gem has no
	/// data.
	/// </summary>
	public void UpdateHardcoreMatchHUD()
	{
		bool hardcoreMatch = (WPGame.GetSpecialMatchType() == SpecialMatchType.Hardcore);
		if (hardcoreMatchHUD != null)
		{
			hardcoreMatchHUD.SetActive(hardcoreMatch);
		}

		if (hardcoreMatch && hardcoreWeaponIcon != null)
		{
			Sprite sprite = null;

			GemData gemData = GemDataManager.Instance.GetDataByGemType(Singleton<WPGame>.Instance.hardcoreWeaponGemType);
			if (gemData != null)
			{
				sprite = KFFSingleton<KFFResourceManager>.Instance.LoadResource(gemData.TexturePath_Hardcore, typeof(Sprite)) as Sprite;
			}

			this.hardcoreWeaponIcon.sprite = sprite;
		}
	}

	/// <summary>
	/// Out-of-range indices are ignored.
	/// </summary>
	public void ShowActiveGauntletPortrait(int opponentIndex)
	{
		if (opponentIndex >= 0 && opponentIndex < gauntletActiveTweens.Length)
		{
			if (gauntletActiveTweens[opponentIndex] != null)
			{
				gauntletActiveTweens[opponentIndex].Play();
			}
		}
	}

	public void ShowDefeatedGauntletPortrait(int opponentIndex) 
	{
		if (opponentIndex >= 0 && opponentIndex < gauntletDefeatedTweens.Length)
		{
			if (gauntletDefeatedTweens[opponentIndex] != null)
			{
				gauntletDefeatedTweens[opponentIndex].Play();
			}
		}
	}

	/// <summary>
	/// Shows the first referee sprite while the player's pin counter is above 0, and the second
	/// otherwise.
	/// </summary>
	public void SetupRefereeKickoutImage(PlayerState player)
	{
		if (this.refereeKickoutImage != null && player != null)
		{
			this.refereeKickoutImage.sprite = ((player.pinnedCounter > 0) ? this.refereeKickoutSprite1 : this.refereeKickoutSprite2);
		}
	}

	/// <summary>
	/// Shows the submission message. For an ability that ran its script first, it now plays the
	/// held animation and ends the sequence through SubmissionAnimDoneCallback.
	/// </summary>
	public void OnStartSubmission()
	{
		ShowSubmissionMessage(true);
		if(this.animationAbility != null && this.animationAbility.Item.Form.PlayAnimAfterScript)
		{
			// Play the animation now
			this.playingAnimation = true;
            Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(SubmissionAnimDoneCallback);

			TriggerWrestlerAnim(animationAbility.Item.Form.AnimTrigger, animationAbility.Owner, null);
			this.animationAbility = null;
		}
	}

	public void OnBreakSubmission()
	{
		ShowSubmissionMessage(false);
	}

	/// <summary>
	/// Plays the show or hide submission message tween, whichever one is set.
	/// </summary>
	public void ShowSubmissionMessage(bool show)
	{
		if (show)
		{
			if (this.showSubmissionMessageTween != null)
			{
				this.showSubmissionMessageTween.Play();
			}
		}
		else if (this.hideSubmissionMessageTween != null)
		{
			this.hideSubmissionMessageTween.Play();
		}
	}

	/// <summary>
	/// Fills the gem info panel for the tapped cell and, on first show, lowers the music and sound
	/// effect low-pass filters and plays the show sound.
	/// </summary>
	public void ShowGemInfo(PZGameGridCell gc)
	{
		if (gc != null && gc.block != null)
		{
			GemData gemData = null;
			// Rainbow gems have no gem data, so their title comes only from a visible modifier.
			if (gc.block.gemType != GemType.Rainbow)
			{
				gemData = GemDataManager.Instance.GetDataByGemType(gc.block.gemType);
			}

			GemModifierData gemModifierData = gc.block.GetGemModifierData();
			// A visible modifier's name takes the title before the gem's name.
			if (gemModifierData != null && GemModifierDataManager.IsGemModifierVisible(gemModifierData.gemModifier, gc.block.ownerPlayerIndex))
			{
				Singleton<AbilityHelp>.Instance.SetGemInfoTitle(KFFLocalization.Get(gemModifierData.DisplayName));
			}
			else
			if (gemData != null)
			{
				Singleton<AbilityHelp>.Instance.SetGemInfoTitle(KFFLocalization.Get(gemData.DisplayName));
			}

			PlayerState playerState = Singleton<WPGame>.Instance.CurrentPlayer;
			string msg = string.Empty;
			msg += KFFLocalization.Get("!!DAMAGE_FOR_GEM_DESC") + gc.block.GetDamageString(playerState);
			string gemDescriptionString = (gemData != null) ? gemData.Description : null;
			if (!string.IsNullOrEmpty(gemDescriptionString))
			{
				msg += "\n\n" + gemDescriptionString;
			}
			// The modifier text is for the current player, or for the opponent if only that side
			// is affected. Level growth comes from the modifier's ability item, and 0 when there
			// is none.
			if (gemModifierData != null && GemModifierDataManager.IsGemModifierVisible(gemModifierData.gemModifier, gc.block.ownerPlayerIndex))
			{
				if (gemModifierData.AffectsPlayer((int) playerState.Type, gc.block.ownerPlayerIndex))
				{
					if (!string.IsNullOrEmpty(gemModifierData.Description_AffectsSelf))
					{
						msg += "\n\n" + gemModifierData.GetParsedDescription_AffectsSelf(gc.block, (gc.block.gemModifierAbilityState != null && gc.block.gemModifierAbilityState.Item != null ? gc.block.gemModifierAbilityState.Item.LevelGrowth : 0));
					}
				}
				else if (gemModifierData.AffectsPlayer((playerState.Type.IntValue == 0) ? 1 : 0, gc.block.ownerPlayerIndex))
				{
					if (!string.IsNullOrEmpty(gemModifierData.Description_AffectsOpponent))
					{
						msg += "\n\n" + gemModifierData.GetParsedDescription_AffectsOpponent(gc.block, (gc.block.gemModifierAbilityState != null && gc.block.gemModifierAbilityState.Item != null ? gc.block.gemModifierAbilityState.Item.LevelGrowth : 0));
					}
				}
			}
			Singleton<AbilityHelp>.Instance.SetGemInfoDesc(msg);
			
			// Filters and sound apply only on the change from hidden to shown. The confirm, clear
			// and tally controls are reset on every call.
			if (!this.gemInfoShown)
			{
				this.gemInfoShown = true;
				this.masterMixer.SetFloat("musicLPF", 5500f);
				this.masterMixer.SetFloat("sfxLPF", 4500f);
				this.GetComponent<AudioSource>().PlayOneShot(this.GemInfoShowSound);
				Singleton<AbilityHelp>.Instance.ShowGemInfo(true);
			}
            if (this.abilityHelp != null)
            {
                this.abilityHelp.ShowConfirmButton (true, true);
                this.abilityHelp.ShowClearButton (false);
                this.abilityHelp.ShowTally (false);
            }
		}
	}

	/// <summary>
	/// Restores the filters to 22000 and 16755 and plays the hide sound, only if the info was
	/// showing.
	/// </summary>
	public void HideGemInfo()
	{
		if (this.gemInfoShown)
		{
			this.gemInfoShown = false;
			this.masterMixer.SetFloat("musicLPF", 22000f);
			this.masterMixer.SetFloat("sfxLPF", 16755f);
			this.GetComponent<AudioSource>().PlayOneShot(this.GemInfoHideSound);
			Singleton<AbilityHelp>.Instance.ShowGemInfo(false);
		}
	}

	/// <summary>
	/// Returns the first portrait whose allPlayersIndex matches, or null.
	/// </summary>
	public HeroPortraitScript GetHeroPortrait(int allPlayersIndex)
	{
		for (int i = 0; i < this.HeroPortraits.Length; i++)
		{
			HeroPortraitScript heroPortraitScript = this.HeroPortraits[i];
			if (heroPortraitScript != null && heroPortraitScript.allPlayersIndex == allPlayersIndex)
			{
				return heroPortraitScript;
			}
		}
		return null;
	}
		
	public void ShowReshuffleMessage()
	{
        Singleton<BattleMessagesController>.Instance.PlayReshuffle ();
	}

	/// <summary>
	/// Jumps the normal pinned hide tween to its end if it is still playing.
	/// </summary>
	public void EndHidePinnedIconTween()
	{
		if (this.hidePinnedIconTween != null && this.hidePinnedIconTween.AnyTweenPlaying())
		{
			this.hidePinnedIconTween.End();
		}
	}

	/// <summary>
	/// Creates a wrestler damage popup. It is parented to the player's anchor without keeping its
	/// world position, or left unparented when there is no anchor for that index.
	/// </summary>
	void ShowDamageIndicator(int playerIndex, int damage)
	{
		if (WrestlerDamageIndicatorPrefab != null) {
			DamageIndicator go = (DamageIndicator) Instantiate (WrestlerDamageIndicatorPrefab);
			if (go != null)
			{
				if (playerIndex >= 0 && playerIndex < WrestlerDamageIndicatorParents.Length && WrestlerDamageIndicatorParents[playerIndex] != null)
				{
					go.transform.SetParent(WrestlerDamageIndicatorParents[playerIndex], false);
				}

				go.Setup(playerIndex, damage);
				KFFResourceManager.ApplyFastUIShaderToChildren(go.gameObject);
			}
		}
	}

	/// <summary>
	/// Both setters write the mixer parameters that gem info also drives.
	/// </summary>
	public void SetMusicFilter(float musicFilter)
	{
		this.masterMixer.SetFloat("musicLPF", musicFilter);
	}

	public void SetSFXFilter(float sfxFilter)
	{
		this.masterMixer.SetFloat("sfxLPF", sfxFilter);
	}

	public void CloseSpecialHUDs()
	{
		this.survivalHUD.SetActive(false);
	}

	/// <summary>
	/// Ignores the back button while the match is loading, in its intro or entrance, or over. In
	/// every other state it opens the pause menu.
	/// </summary>
	private void OnBackButton()
	{
		switch (Singleton<WPGame>.Instance.GetCurrentGameState())
		{
		case GameState.LoadingData:
		case GameState.LoadingLevel:
		case GameState.WaitForLevelLoad:
		case GameState.Intro:
		case GameState.WrestlerEntrance:
		case GameState.WrestlerEntranceWaiting:
		case GameState.WaitForIntro:
		case GameState.Waiting:
		case GameState.P1Defeated:
		case GameState.P1Defeated_WaitFor3Count:
		case GameState.P2Defeated:
		case GameState.P2Defeated_WaitFor3Count:
		case GameState.P1Victory:
		case GameState.P2Victory:
		case GameState.WaitForRetry:
			return;
		default:
			if (Singleton<BattlePauseController>.HasInstance)
			{
				Singleton<BattlePauseController>.Instance.ShowPauseMenu();
			}
			return;
		}
	}

	public void SetupPortraits()
	{
		SetupPlayerPortraits();
		SetupOpponentPortraits();
	}

	public void OnClickPortrait()
	{
		if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			return;
		}
	}

	public List<HealthBarNotchIcon> GetHealthCountdownLootIcons(int playerIndex)
	{
		return HeroPortraits[playerIndex].GetHealthCountdownLootIcons();
	}

	/// <summary>
	/// Checks the even user slots 0, 2, 4 and so on, one per user portrait index, and returns true
	/// if any of them is busy.
	/// </summary>
	public bool AreHeroPortraitsBusy()
	{
		for (int i = 0, size = this.userPortraitIndices.Length; i < size; ++i)
		{
			HeroPortraitScript portrait = HeroPortraits[i*2];
			if (portrait != null && portrait.IsBusy())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns -1 once the max is reached. With a max of 5, counts 0 to 4 come back unchanged and 5
	/// gives -1.
	/// </summary>
	public int GetNextHealthCountdownLootIconIndex()
	{
		int count = WPGame.GetHealthCountdownMaxLootGemCount();
		if (this.healthCountdownLootIconCount >= count)
		{
			return -1;
		}
		return this.healthCountdownLootIconCount;
	}

	public void IncrementHealthCountdownLootIconCount()
	{
		this.healthCountdownLootIconCount++;
	}

	/// <summary>
	/// Flies a countdown effect from the source to one loot icon and marks that icon's owner as the
	/// attacker. launchedCount goes up only if the flight starts.
	/// </summary>
	public void LaunchFXForLootIcon(Transform source, int targetIdx, PlayerState attacker)
	{
		Vector3 startPos;
		if (source != null && targetIdx >= 0 && targetIdx < healthCountdownLootIcons.Count)
		{
			HealthBarNotchIcon lootHealthBarIcon = healthCountdownLootIcons[targetIdx];
						
			if (lootHealthBarIcon != null)
			{
				RectTransform rt = source as RectTransform;
				Singleton<KFFSoundPlayer>.Instance.PlayOneShot(LootFlySound);

				if (rt != null)
				{
					// For a RectTransform source the flight starts at its rect centre, otherwise
					// at its position.
					startPos = rt.TransformPoint(rt.rect.center);
				}
                else
				{
					startPos = source.transform.position;
				}

				lootHealthBarIcon.owner = attacker;

				if (GenericFlyFX(attacker, startPos, lootHealthBarIcon.transform, GemType.None, new Action<PlayerState, object, Transform>(LaunchFXDoneCallback), lootHealthBarIcon, healthCountdownFxPrefab))
				{
					this.launchedCount++;
				}
			}
		}
	}

	/// <summary>
	/// One flight fewer. The icon is set up with Init and its stored owner.
	/// </summary>
	void LaunchFXDoneCallback(PlayerState player, object param, Transform target)
	{
		this.launchedCount--;

		HealthBarNotchIcon icon = (HealthBarNotchIcon) param;
		if(icon != null)
		{
			icon.Init(true, false, false, false, icon.owner);
		}
	}

	public bool IsLaunchFXDone()
	{
		return this.launchedCount <= 0;
	}

	public void StartSpawnLootGems()
	{
	}
	/// <summary>
	/// Per-frame loop for the loot cascade. It waits out the delay, launches at most one earned
	/// icon per call to a gem chosen by WPGame, and returns true while waiting or while any flight
	/// is still in the air.
	/// </summary>
	public bool UpdateSpawnLootGems()
	{
		if(this.healthCountdownDelay > 0f)
		{
			this.healthCountdownDelay -= Time.deltaTime;
			return true;
		}
		// An icon with no target cell is hidden and skipped, and the loop goes on to the next.
		// Only a real launch sets the 0.1 second delay and stops the loop.
		while(this.healthCountdownLootIconIndex < this.healthCountdownLootIconCount)
		{
			int iconIdx = this.healthCountdownLootIconIndex;
			this.healthCountdownLootIconIndex++;
			if(iconIdx < healthCountdownLootIcons.Count)
			{
				HealthBarNotchIcon icon = healthCountdownLootIcons[iconIdx];
				if(icon != null)
				{
					PlayerState player = icon.owner;
					icon.Hide();

					PZGameGridCell targetGridCell = Singleton<WPGame>.Instance.ChooseHealthCountdownLootGem();

					Singleton<KFFSoundPlayer>.Instance.PlayOneShot(LootFlySound);
					if(targetGridCell != null)
					{
						if(GenericFlyFX(player, icon.transform.position, targetGridCell.transform, GemType.None, new Action<PlayerState, object, Transform>(FlyFXDoneCallback), targetGridCell, healthCountdownFxPrefab))
						{
							this.launchedCount++;
						}

						this.healthCountdownDelay = 0.1f;
						break;
					}
				}
			}

		}

		return (this.launchedCount > 0);
	}

	/// <summary>
	/// When the flight lands, the target block becomes a Loot gem and plays the match burst.
	/// </summary>
	void FlyFXDoneCallback(PlayerState player, object param, Transform target)
	{
		this.launchedCount--;

		PZGameGridCell gridCell = param as PZGameGridCell;
		if(gridCell != null)
		{
			gridCell.block.ChangeGemType(GemType.Loot);
			InstantiateGemMatchFX(gridCell, PZGameBlock.DestroyType.None);
		}
	}

	/// <summary>
	/// Here damage is passed as a negative number and heal as a positive one, the reverse of
	/// ShowDamageOrHealText.
	/// </summary>
	public void ShowDamage(PZGameGridCell gridCell, int damage)
	{
		ShowDamageOrHeal(gridCell, -damage);
	}

	public void ShowHeal(PZGameGridCell gridCell, int heal)
	{
		ShowDamageOrHeal(gridCell, heal);
	}

	/// <summary>
	/// Creates a new floating number on the cell showing the absolute value, green for heals and
	/// red for damage.
	/// </summary>
	void ShowDamageOrHeal(PZGameGridCell gridCell, int damageOrHeal)
	{
		if (this.gemDamageIndicator == null)
		{
			return;
		}

		string indicatorObjName = this.gemDamageIndicator.gameObject.name + "_" + ((damageOrHeal > 0) ? " heal" : "damage");

		GemDamageIndicator indicator = null;
		if (indicator == null)
		{
			indicator = (UnityExtensions.InstantiateAsChild (gridCell.transform.parent, this.gemDamageIndicator) as GemDamageIndicator);
			if (indicator != null)
			{
				indicator.gameObject.name = indicatorObjName;
				gridCell.AddGemDamageIndicator (indicator);
			}
		}

		if (indicator != null)
		{
			indicator.transform.position = gridCell.transform.position;
			Text label = indicator.label;
			if (label != null)
			{
				// With -30 the label shows "30" in red.
				int lbl = Mathf.Abs(damageOrHeal);
				label.text = lbl.ToString();
				label.color = (damageOrHeal > 0) ? Color.green : Color.red;

				Outline outline = indicator.outline;
				if (outline != null)
				{
					if (outline.effectColor == label.color)
					{
						Color effectColor = outline.effectColor;
						effectColor.r = 255f - effectColor.r;
						effectColor.g = 255f - effectColor.g;
						effectColor.b = 255f - effectColor.b;
						outline.effectColor = effectColor;
					}
				}
			}
		}
	}


	/// <summary>
	/// Tween set for a combo or gem counter: tweens picked by count, a hide tween and an optional
	/// label.
	/// </summary>
	[Serializable]
	public class ComboCounterInfo
	{
		public UITweenController[] tweenControllers;

		public UITweenController hideTweenController;

		public Text label;
	}

	/// <summary>
	/// One group of modifier trigger effects. A single prefab serves every gem colour, or there is
	/// one prefab per GemType position, and placement and rotation are applied to each spawn.
	/// </summary>
	[Serializable]
	public class GemModifierTriggerFXPrefabInfo
	{
		public enum PlacementType
		{
			OnGem,
			OnRow,
			OnColumn,
			Diagonal1, // top right to bottom left
			Diagonal2, // top left to bottom right
		}

		public GameObject[] prefabs;
		public PlacementType placement;
		public Vector3 eulerAngles;
	}

	/// <summary>
	/// All effect groups for one gem modifier. Every group spawns.
	/// </summary>
	[Serializable]
	public class GemModifierTriggerFXInfo
	{
		public GemModifierTriggerFXPrefabInfo[] prefabs;
	}

	/// <summary>
	/// One queued banner. played is set when it is first shown, and the queue removes it after its
	/// tween stops.
	/// </summary>
	private class BannerQueueItem
	{
		public enum BannerType
		{
			ExtraTurn,
			WildCard
		}

		public BannerQueueItem(int playerindex, BannerType bannertype, UITweenController tweencontroller, int prm = 0)
		{
			this.playerIndex = playerindex;
			this.bannerType = bannertype;
			this.tweenController = tweencontroller;
			this.param = prm;
		}

		public int playerIndex
		{
			get; private set;
		}

		public BannerType bannerType
		{
			get; private set;
		}

		public UITweenController tweenController
		{
			get; private set;
		}

		public int param
		{
			get; set;
		}

		public bool played
		{
			get; set;
		}
	}

	/// <summary>
	/// Runs BattleHudAbilityEffectsController's stamp coroutine on this object, so its lifetime is
	/// tied to this controller.
	/// </summary>
	public void StampEffectSequenceForNonBoardTargets(Dictionary<string, object> values, Action<object> callback = null, StampTargetEnum target = StampTargetEnum.Ability, int abilityChargeAmount = 0)
	{
		StartCoroutine (Singleton<BattleHudAbilityEffectsController>.Instance.StampEffectSequenceCo (values, callback, target, abilityChargeAmount));
	}

	/// <summary>
	/// Turns superstar info popups on or off for every existing portrait.
	/// </summary>
	public void DisableSSInfoPopups(bool disabled)
	{
		for (int i = 0; i < this.HeroPortraits.Length; i++)
		{
			if (this.HeroPortraits[i] != null)
			{
				this.HeroPortraits[i].isSSInfoPopupDisabled = disabled;
			}
		}
	}

	/// <summary>
	/// Opens the consumable screen only during the user's turn, after fading out the wrestler
	/// fight.
	/// </summary>
	public void OnClickConsumables()
	{
		if (Singleton<WPGame>.Instance.GetCurrentGameState() != GameState.P1Turn)
		{
			return;
		}
		FadeOutWrestlerFight ();
		Singleton<UIManager>.Instance.QueuePush ("battle_consumable_use",null);
	}

	public void FadeOutWrestlerFight()
	{
		if (this.showWrestlerFightFade != null)
		{
			this.showWrestlerFightFade.Play ();
		}
	}

	public void FadeInWrestlerFight()
	{
		if (this.hideWrestlerFightFade != null)
		{
			this.hideWrestlerFightFade.Play ();
		}
	}

	/// <summary>
	/// Hides the consumable button in PVP and the tutorial. Otherwise it fills the three slot
	/// tiles, and slots past the team's list get null data.
	/// </summary>
	public void PopulateConsumableSlotsOnHud()
	{
        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP || !Singleton<TutorialController>.Instance.IsFTUEComplete()) {
            consumButton.gameObject.SetActive (false);
            return;
        }
        else
            consumButton.gameObject.SetActive (true);
        
		List<WPGame.TeamInfo.ConsumableInfo> consumables = Singleton<WPGame>.Instance.Teams[0].Consumables;
		this.consumEmptyPrompt.SetActive(false);
		
		// A tile is created only if its slot is empty, so repeat calls only repopulate.
		for(int i = 0; i < 3; i++)
		{
			if (this.mConsumableTiles[i] == null)
			{
				GameObject newTileGO = UnityExtensions.InstantiateAsChild(this.consumTileParents[i], this.consumTilePrefab);
				ConsumableTileScript newTileScript = newTileGO.GetComponent<ConsumableTileScript>();
				this.mConsumableTiles[i] = newTileScript;
			}

			ConsumableData consumableData = null;
			if(i < consumables.Count)
			{
				consumableData = ConsumableDataManager.Instance.GetData(consumables[i].consumableId, true);
			}

			this.mConsumableTiles[i].Populate(consumableData, ConsumableTileMode.BattleHud, i);
		}
	}
	
	/// <summary>
	/// Expects a dictionary whose "val1" entry is a boxed int. It adds a "+ N %" badge with the
	/// selected consumable's ability icon, kept until the pinned icon hides.
	/// </summary>
	public void SpawnPinnedDamageModifier(object param)
	{
		Dictionary<string, object> values = param as Dictionary<string, object>;
		int val1 = (int)values["val1"];
		GameObject cpy = UnityExtensions.InstantiateAsChild(this.pinnedDamageModifierParent, this.pinnedDamagePrefab);
		(cpy.GetComponentInChildren (typeof(Text)) as Text).text = "+ " + val1.ToString() + " %";
		Image img = (Image) cpy.GetComponentInChildren (typeof(Image));
		WPGame.TeamInfo.ConsumableInfo info = Singleton<WPGame>.Instance.Teams [0].GetConsumableInfo (this.mSelectedConsumableSlot);
		img.sprite =  (Sprite)KFFSingleton<KFFResourceManager>.Instance.LoadResource(info.abilityState.Item.Form.MoveCardIconTexture, typeof(Sprite));
		this.stackedPinnedDamageObjects.Add(cpy);
	}

	/// <summary>
	/// Destroys every stacked badge and empties the list.
	/// </summary>
	public void DestroyPinnedDamageModifiers()
	{
		for (int i = 0; i < this.stackedPinnedDamageObjects.Count; i++)
		{
			Destroy(this.stackedPinnedDamageObjects[i]);
		}
		this.stackedPinnedDamageObjects.Clear();
	}
}
