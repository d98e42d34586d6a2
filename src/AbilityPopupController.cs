/*
 * Runs the battle popup that lists one player's abilities as tiles, shows details for the selected
 * one and plays the sequence for using it. PushRoutine registers Hide as a back call and calls
 * Populate, which builds or reuses one tile per non-null ability slot and then auto-selects the
 * tile with the highest fill ratio. Selection goes through SetSelectedTile, and UpdateCardInfo
 * fills the text and buttons for a slot index. Show switches the mixer filters and the fight fade,
 * and hiding plays HideTween, whose callback releases the wait in TriggerAbilityUseEffect. The
 * usingAbility flag locks clicks and selection changes until the next Populate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Audio;
using System.Text;

public class AbilityPopupController : UIScreen
{
    public UITweenController HideTween;

    public Text MoveName;
    public Image MoveNameBackground;
    public Image MoveNameForeground;
    public Image MoveNameBar;
    public Text MoveDesc;
    public Text MoveCost;
    public Image FillBar;
    public Image GemIcon;

    public GameObject UseButton;
    public GameObject CantUseGroup;
    public GameObject NotReadyGroup;

    public GameObject AbilityDisplayRoot;
    public Transform[] CardSpawnPoints;
    public GameObject MoveTilePrefab;
    /// <summary>
    /// Indexed by ability slot, and kept across Populate calls so tiles are reactivated rather than
    /// re-created; Populate indexes this array and CardSpawnPoints with every slot below
    /// CurrentCards.Count.
    /// </summary>
    private GameObject[] mTileObjects = new GameObject[5];

    public List<AbilityState> CurrentCards;

    /// <summary>
    /// Reads the root's own active flag, not whether it is active in the hierarchy.
    /// </summary>
    public bool AbilityDisplayOpen { get { return AbilityDisplayRoot.activeSelf; } }
    /// <summary>
    /// Written only by SetSelectedTile, so it stays unchanged while usingAbility is set.
    /// </summary>
    public AbilityFillTileScript selectedTile { get; private set; }

    // This is a list of existing tiles, used to query them and reset them.
    // Without directly referencing child transforms.
    private List<AbilityFillTileScript> tileScripts = new List<AbilityFillTileScript>();

    /// <summary>
    /// Holds the value last applied by Show, which ignores calls that repeat it, so the mixer,
    /// sound and tweens change only on real transitions.
    /// </summary>
    private bool shown = false;
    /// <summary>
    /// Set when a use is accepted and cleared only by Populate.
    /// </summary>
    private bool usingAbility = false;

    public AudioClip gaspSound;
    public AudioClip clickSound;

    public float musicFilter;
    public float sfxFilter;

    public AudioMixer masterMixer;
    public float filterSpeed;

    public const string prefabName = "battle_ability_popup";
    /// <summary>
    /// Key under which PushRoutine reads the PlayerType from the ScreenInfo.
    /// </summary>
    public const string playerType = "playerType";

    #region Hide tween callbacks
    /// <summary>
    /// Cleared at the start of TriggerAbilityUseEffect and set by the HideTween callback.
    /// </summary>
    private bool mIsHideTweenDone;
    #endregion

    public override void Setup()
    {
        
    }

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        // Lets the back button call Hide; CloseScreen removes the same delegate again.
        Singleton<BackButtonManager>.Instance.AddBackCall(Hide);
        PlayerType type = info.TryGet<PlayerType>(playerType);
        Populate(type);
        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }

    void Start()
    {
        AudioMixer m = GetComponent<AudioSource>().outputAudioMixerGroup.audioMixer;
        // Populate clones new tiles from this reference, so tiles created after this point use the
        // prefab returned here.
        MoveTilePrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(MoveTilePrefab, false) as GameObject;
    }

    public override void CloseScreen()
    {
        // Removal is skipped when no BackButtonManager instance exists.
        if (Singleton<BackButtonManager>.HasInstance)
        {
            Singleton<BackButtonManager>.Instance.RemoveBackCall(Hide);
        }
        Singleton<BattleHudController>.Instance.FadeInWrestlerFight(); 
        base.CloseScreen();
    }

    public bool Populate(PlayerType player)
    {
        // Cleared first because SetSelectedTile returns early while usingAbility is set, which
        // would keep the old tile selected.
        usingAbility = false;
        SetSelectedTile(null, true);
        tileScripts.Clear();
        int count = 0;

        // clear out
        ResetCardInfo();

        // Recorded here because UpdateCardInfo and SetSelectedTile read back which player the
        // popup is showing.
        Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer = player;
        CurrentCards = Singleton<WPGame>.Instance.Players[(int)player].AbilitySet;
        for (int i = 0; i < CurrentCards.Count; i++)
        {
            if (CurrentCards[i] != null)
            {
                // Display an ability.
                if (mTileObjects[i] == null)
                {
                    // The first time a slot holds an ability, its tile is created under that
                    // slot's spawn point.
                    mTileObjects[i] = CardSpawnPoints[i].InstantiateAsChild(MoveTilePrefab);
                }
                else
                {
                    mTileObjects[i].SetActive(true);
                }

                AbilityFillTileScript script = mTileObjects[i].GetComponent<AbilityFillTileScript>();
                if (script != null)
                {
                    // Passes the slot index i, because tileScripts skips empty slots and its
                    // positions may not match slots.
                    script.Init(CurrentCards[i], i, (int)player, true, true);
                    script.ShowMoveLevel();
                    tileScripts.Add(script);
                }

                count++;
            }
            else
            {
                // Deactivate object.
                if (mTileObjects[i] != null)
                {
                    mTileObjects[i].SetActive(false);
                }
            }
        }

        // With no abilities, nothing is shown and false is returned; PushRoutine ignores the
        // result.
        if (count > 0)
        {
            // Show the ability popup.
            Show(true);

            // Auto-select the tile that has the highest % fill.
            if (tileScripts != null && tileScripts.Count > 0)
            {
                // Ratios use CostFilled truncated to int. Example: tiles at 3/10 and 4/8 give 0.3
                // and 0.5, so the second is picked. The strict comparison keeps the earlier tile
                // on ties, and if no ratio exceeds zero the first tile is selected.
                int movesetIdx = 0;
                float highestFill = 0f;
                for (int i = 0; i < tileScripts.Count; i++)
                {
                    if (tileScripts[i] != null && tileScripts[i].Ability != null)
                    {
                        int maxFill = tileScripts[i].Ability.GetMaxFillAmount();
                        if (maxFill > 0)
                        {
                            float percent = (float)((int)tileScripts[i].Ability.CostFilled) / (float)maxFill;
                            if (percent > highestFill)
                            {
                                highestFill = percent;
                                movesetIdx = i;
                            }
                        }
                    }
                }

                if (movesetIdx >= 0 && movesetIdx < tileScripts.Count && tileScripts[movesetIdx] != null)
                {
                    // Selects through the tile's own button handler rather than calling
                    // SetSelectedTile directly.
                    tileScripts[movesetIdx].OnAbilityButtonPressed();
                }
            }
        }

        return count > 0;
    }

    public void UpdateCardInfo(int slot)
    {
        // Indexes CurrentCards by slot; an empty slot leaves the display unchanged.
        AbilityState state = CurrentCards[slot];
        if (state != null)
        {
            MoveName.text = state.Item.Form.Name + " " + LORNETIALocalization.Get("!!LV") + state.Item.AbilityLevel.ToString();

            // The preview description requires a reference to the buffs being shown during battle.
            string desc = string.Empty; 
            // In this mode the description is a preview built from the buffs currently active in
            // battle for the showing player.
            if (Singleton<UIManager>.Instance.DevTrainer_Active)
            {
                IEnumerable<BuffData> buffsClone = Singleton<BoostController>.Instance.GetCurrentBuffsInBattle((int)Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer);
                desc = state.Item.GetParsedPreviewDescriptionR15(buffsClone);
            }
            else
            {
                desc = state.Item.GetParsedDescription();
            }
            MoveDesc.text = desc;

            // Builds the charge line as the localized label, then filled over link-based cost, for
            // example "label: 3/5".
            StringBuilder str = new StringBuilder();
            str.Append(LORNETIALocalization.Get("!!GEM_MOD_CHARGE"));
            str.Append(": ");
            str.Append(state.CostFilled.ToString());
            str.Append("/");
            str.Append(state.GetLinkBasedCost().ToString());
            MoveCost.text = str.ToString();

            if (!Singleton<WPGame>.Instance.CurrentPlayer.CanUseAbility(state))
            {
                UseButton.SetActive(false);
            }

            bool stateCanBeUsed = state.CanBeUsed();
            // you may not use ground moves in the air and vice versa.
            bool canUseAbilityAboveGround = Singleton<WPGame>.Instance.CurrentPlayer.IsAbilityEligible(state);
            bool player = Singleton<WPGame>.Instance.IsHuman((int)Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer);
            // Controls appear only for human players. NotReady shows when the ability is not
            // ready, and CantUse shows when it is ready but not eligible in the current ground or
            // air position. UseButton can therefore show for an ineligible ability, which is why
            // OnClickUseButton checks eligibility again.
            UseButton.SetActive(player && stateCanBeUsed);
            NotReadyGroup.SetActive(player && !stateCanBeUsed);
            CantUseGroup.SetActive(player && !canUseAbilityAboveGround && stateCanBeUsed);

            MoveNameBackground.color = state.Item.Form.GetGemColor();
            MoveNameBar.color = MoveNameBackground.color;

            GemData data = GemDataManager.Instance.GetDataByGemType(state.Item.Form.CType);
            Sprite sprite = Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(data.BlockColor);
            GemIcon.sprite = sprite;
        }
    }

    private void ResetCardInfo()
    {
        MoveName.text = string.Empty;
        MoveDesc.text = string.Empty;
        MoveCost.text = string.Empty;
        UseButton.SetActive(false);
        CantUseGroup.SetActive(false);
        NotReadyGroup.SetActive(false);
        GemIcon.sprite = null;
        // Minus one marks that no slot is selected.
        Singleton<BattleHudController>.Instance.SelectedSlot = -1;

        this.MoveNameBackground.color = Color.grey;
        this.MoveNameBar.color = this.MoveNameBackground.color;
    }

    /// <summary>
    /// Refreshes the overlay of every move tile under this popup.
    /// </summary>
    public void RefreshOverlayForAll()
    {
        Transform parentTransform = this.gameObject.transform;

        // GetComponentsInChildren skips inactive objects by default, so deactivated tiles are not
        // refreshed.
        MoveTileScript[] tiles = parentTransform.GetComponentsInChildren<MoveTileScript>();

        foreach (MoveTileScript m in tiles)
        {
            m.RefreshOverlay();
        }
    }

    public void OnClickUseButton()
    {
        // Ignores repeated clicks while the use sequence runs.
        if (usingAbility)
        {
            return;
        }
        // The slot index comes from BattleHudController.SelectedSlot.
        AbilityState state = CurrentCards[Singleton<BattleHudController>.Instance.SelectedSlot];
        // Readiness and eligibility are checked again here because the visible buttons do not
        // fully enforce eligibility.
        if (state != null && state.CanBeUsed() && Singleton<WPGame>.Instance.CurrentPlayer.IsAbilityEligible(state))
        {
            usingAbility = true;
            StartCoroutine(TriggerAbilityUseEffect());
            Singleton<WPAnalyticsManager>.Instance.AddBattlePlayerMovesUsed();
        }
    }

    private IEnumerator TriggerAbilityUseEffect()
    {
        // Runs on its own coroutine, so the animation plays alongside the 0.6 second wait below.
        StartCoroutine(selectedTile.PlayUseAnimation(null, false));

        mIsHideTweenDone = false;

        yield return new WaitForSeconds(0.6f);

        // Starts HideTween, whose callback ends the loop below.
        Show(false);

        while (!mIsHideTweenDone)
        {
            yield return null;
        }

        // The ability sequence starts only after the hide tween finishes, and the screen stack is
        // cleared one frame later.
        tileScripts.Clear();
        Singleton<BattleHudController>.Instance.TriggerAbilitySequence(false);
        yield return null;

        Singleton<UIManager>.Instance.QueuePopToClearStack();
    }

    private void SetHideTweenDone()
    {
        mIsHideTweenDone = true;
    }

    public void OnClickHide()
    {
        // Hiding is refused while any tutorial is active.
        if (!Singleton<TutorialController>.Instance.IsAnyTutorialActive())
        {
            Show(false);
            CloseScreen();
        }
    }

    public void SetSelectedTile(AbilityFillTileScript tile, bool animate = true)
    {
        if (usingAbility)
        {
            return;
        }

        // The click sound plays on every accepted call, including reselecting the same tile or
        // passing null.
        Singleton<LORNETIASoundPlayer>.Instance.Play(this.clickSound, false);

        // Reselecting the current tile changes nothing else.
        if (this.selectedTile != tile)
        {
            // Unselect previous tile (if available).
            if (this.selectedTile != null)
            {
                this.selectedTile.Unselect(animate);
            }

            // Set current tile selection to the new tile.
            this.selectedTile = tile;
            if (this.selectedTile != null)
            {
                // Select new tile.
                selectedTile.Select(animate);
                // All tooltips are cleared, and the new tile's tooltip shows only if it cannot be
                // used while the player is pinned or in a submission.
                HideToolTips();

                PlayerState player = Singleton<WPGame>.Instance.Players[Singleton<BattleHudController>.Instance.AbilityPopupShowingPlayer.IntValue];

                if (!selectedTile.CanBeUsed())
                {
                    //Show the message if the player is pinned or stuck in a submission
                    if ((bool)player.pinned || (bool)player.inSubmission)
                    {
                        tile.ShowToolTip(true);
                    }
                }
            }
        }
    }

    public void HideToolTips()
    {
        // The count is read once before the loop.
        for (int i = 0, cnt = this.tileScripts.Count; i < cnt; i++)
        {
            AbilityFillTileScript script = tileScripts[i];
            if (script != null)
            {
                script.ShowToolTip(false);
            }
        }
    }

    public void Show(bool show)
    {
        if (show != shown)
        {
            shown = show;

            if (shown)
            {
                // Opening plays the gasp and lowers the exposed musicLPF and sfxLPF mixer
                // parameters. Closing raises them again and fades the fight back in.
                GetComponent<AudioSource>().PlayOneShot(gaspSound);
                masterMixer.SetFloat("musicLPF", 4000f);
                masterMixer.SetFloat("sfxLPF", 3000f);
                Singleton<BattleHudController>.Instance.FadeOutWrestlerFight();
            }
            else
            {
                HideToolTips();
                masterMixer.SetFloat("musicLPF", 22000f);
                masterMixer.SetFloat("sfxLPF", 16755f);
                Singleton<BattleHudController>.Instance.FadeInWrestlerFight();
                // The callback sets mIsHideTweenDone for TriggerAbilityUseEffect.
                HideTween.PlayWithCallback(new EventDelegate.Callback(SetHideTweenDone), true);
            }
        }
    }

    public void Show()
    {
        Show(true);
    }

    public void Hide()
    {
        // Used as the back-button call, so it both hides and closes the screen.
        Show(false);
        CloseScreen();
    }

    public void SetMusicFilter(float musicFilter)
    {
        // Writes the same parameters Show sets, so the next Show transition overwrites this value.
        this.masterMixer.SetFloat("musicLPF", musicFilter);
    }

    public void SetSFXFilter(float sfxFilter)
    {
        this.masterMixer.SetFloat("sfxLPF", sfxFilter);
    }
}
