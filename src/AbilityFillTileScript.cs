/*
 * Drives one ability tile, either in the battle tray or in the ability popup (forAbilityPopup).
 * Init binds an AbilityState, slot and player, sets the tile's art and colours, and seeds both the
 * displayed and the target fill value. Each frame, Update moves the displayed fill toward the
 * target, plays the tray's ready or hide tween as CanBeUsed changes, and dims the tray art while
 * the player is pinned or in submission. SetTargetValue, DecrementTargetValue and Use only change
 * the target. PlayUseAnimation drains the bar, and for an opponent it first raises and enlarges
 * the parent rect through FocusUsingAbilityTile.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AbilityFillTileScript : MonoBehaviour
{
    /// <summary>
    /// Battle-tray ready tweens. Update plays them on each change in usability, using
    /// mIsWaitingTrigger to remember which one ran last.
    /// </summary>
    public UITweenController AbilityReadyShowTween;
    public UITweenController AbilityReadyHideTween;

    /// <summary>
    /// Popup counterparts, played only by UpdateAbilityReady.
    /// </summary>
    public UITweenController AbilityReadyShowTween_AbilityPopup;
    public UITweenController AbilityReadyHideTween_AbilityPopup;
    public UITweenController AbilityUseTween;
    public UITweenController AbilityDepletedTween;
    public Transform AbilityReadyGroup;
    public Transform abilityChargeGroup_HighRes;
    public Transform abilityChargeGroup_LowRes;
    public UITweenController AbilityChargeTween;

    public Image[] AbilityChargeImages;
    public AbilityState Ability;
    public int Slot;
    public Image FillBar;

    public GameObject NotAvailableGroup;

    //a material with the saturation controlled by a slider
    public Material NotReadyAbilityMaterial;
    public AudioClip AbilityUseSound;
    /// <summary>
    /// Cost needed for a full bar, taken from GetLinkBasedCost in Init. Fill fraction is
    /// mDisplayedValue / FillThreshold, and target values are clamped to it.
    /// </summary>
    public float FillThreshold;

    public Button button;
    public UITweenController showHighlightTween;
    public UITweenController hideHighlightTween;
    public CanvasGroup abilityReadyGroup;
    public Image AbilityIconImage;
    public Image AbilityMoveImage;

    [SerializeField]
    private GameObject MoveLevelObj;

    [SerializeField]
    private LORNETIAText MoveLevelText;

    /// <summary>
    /// Every UITweener on these objects has its delay shifted by DisplaceDisplayAnimations.
    /// </summary>
    public UITweenController[] DisplacedTweensForBattle; //this array should include tweens which we want to push when "using" tile animation

    public Transform TooltipRoot;
    public LORNETIAText TooltipText;
    public UITweenController ShowTooltipTween;
    public UITweenController HideTooltipTween;
    public AnimationCurve useTileJumpCurve;
    
    // How much bigger will this tile get when a ability tile is used
    private static float scaleWhenUse = 1.5f;

    // How Much Tile is shifted above screen
    private static float riseWhenUse = 65;

    /// <summary>
    /// Tri-state: -1 unknown, 0 unselected, 1 selected. Starting at -1 makes the first Select or
    /// Unselect always apply its tween.
    /// </summary>
    private int selected = -1;
    /// <summary>
    /// Same tri-state as selected, for the popup ready indicator, so its tween plays only when the
    /// value changes.
    /// </summary>
    private int abilityReady = -1;
    private bool forAbilityPopup = false;
    private int playerIndex = 0;
    private bool toolTipShown = false;
    private GameObject tooltipObj = null;
    /// <summary>
    /// Last tray readiness applied in Update. Colours and materials are reassigned only when this
    /// flips.
    /// </summary>
    private bool abilityTrayReady = false;

    public Transform FlyingTarget;

    /// <summary>
    /// Rest position and scale of the parent rect, captured on the first PlayUseAnimation. Zero
    /// means "not yet captured", so a rest value of exactly 0 is re-read on every call.
    /// </summary>
    private float originalY;
    private float originalX;
    private Vector3 originalScale = Vector3.zero;

    /// <summary>
    /// Looked up from UIManager on every access rather than cached.
    /// </summary>
    private AbilityPopupController mAbilityPopop
    {
        get
        {
            return Singleton<UIManager>.Instance.TryGetScreen<AbilityPopupController>();
        }
    }

    private void Start()
    {
        if (button != null)
            button.onClick.AddListener(OnAbilityButtonPressed);
    }

    /// <summary>
    /// The tooltip holder lives under the popup screen, not under this tile, so it has to be
    /// destroyed here by hand.
    /// </summary>
    private void OnDestroy()
    {
        if (tooltipObj != null)
        {
            GameObject.Destroy(tooltipObj);
            tooltipObj = null;
        }
    }

    /// <summary>
    /// Can be called again on a reused tile. The state resets below make it start from unselected,
    /// not ready and an unanimated highlight.
    /// </summary>
    public void Init(AbilityState ability, int slot, int playerindex, bool enableButton = false, bool forabilitypopup = false)
    {
        this.playerIndex = playerindex;
        Ability = ability;

        // Resetting to -1 forces Unselect(false) to apply the hide tween and snap it to its end.
        selected = -1;
        abilityReady = -1;
        Unselect(false);

        forAbilityPopup = forabilitypopup;

        Slot = slot;

        // Runs once per tile, because tooltipObj is non-null afterwards. TooltipRoot is moved,
        // keeping its world position, into a new holder under the popup screen.
        if(forabilitypopup && TooltipRoot != null && tooltipObj == null)
        {
            GameObject tooltip = new GameObject();
            tooltip.name = base.gameObject.name + "_ToolTip";
            tooltip.transform.parent = mAbilityPopop.transform;
            tooltip.transform.localScale = Vector3.one;
            tooltip.transform.localPosition = Vector3.zero;
            tooltip.transform.localEulerAngles = Vector3.one;

            TooltipRoot.SetParent(tooltip.transform, true);
            tooltipObj = tooltip;
        }

        // Must follow the Slot assignment, because the offset is computed from Slot.
        DisplaceDisplayAnimations();

        if (Ability == null)
        {
            NotAvailableGroup.SetActive(true);
        }
        else
        {
            // Seeding both values to the current cost shows the bar at its level at once, with no
            // fill animation.
            mDisplayedValue = mTargetValue = (int)ability.CostFilled;
            FillThreshold = Ability.GetLinkBasedCost();

            // Destroy the other Ability Meters
            Transform chargeGroup = !KFFLODManager.IsLowEndDevice()? abilityChargeGroup_LowRes: abilityChargeGroup_HighRes;

            if(chargeGroup != null)
                GameObject.Destroy(chargeGroup.gameObject);

            if (AbilityReadyGroup != null)
            {
                //set the color of the outline image
                Image[] imgs = AbilityReadyGroup.GetComponentsInChildren<Image>(true);

                // Each image under the ready group is tinted with the gem colour of the form's
                // CType.
                foreach (Image img in imgs)
                {
                    if(Ability.Item.Form == null)
                        continue;
                    img.color = Singleton<SharedSpritesHolder>.Instance.GetGemColor(ability.Item.Form.CType);
                }
            }

            float percentFillAmnt;
            // A zero threshold yields 0 instead of dividing by zero. For example, 3 filled of a
            // threshold of 6 gives 0.5.
            if (FillThreshold != 0f)
                percentFillAmnt = mDisplayedValue / FillThreshold;
            else
                percentFillAmnt = 0f;
           


            if(forAbilityPopup)
            {
                // In the popup, an unusable ability is drawn with the desaturating material.
                AbilityMoveImage.material = CanBeUsed() ? null : NotReadyAbilityMaterial;
            }

            Sprite sprite = Singleton<SharedSpritesHolder>.Instance.GetMoveCardFameSprite(Ability.Item.Form.CType);
            AbilityMoveImage.sprite = sprite;

            if (!string.IsNullOrEmpty(Ability.Item.Form.MoveCardIconTexture))
            {
                AbilityIconImage.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(Ability.Item.Form.MoveCardIconTexture, typeof(Sprite)) as Sprite;
            }

            Vector3 scale = AbilityIconImage.transform.localScale;
            // Mirrors the icon for player two in the battle tray only. Mathf.Abs keeps a repeated
            // Init from flipping the icon back.
            scale.x = Mathf.Abs(scale.x) * (((playerIndex == (int)PlayerIndex.PLAYER_TWO) && !forabilitypopup) ? -1 : 1);
            AbilityIconImage.transform.localScale = scale;

            if (FillBar != null)
            {
                FillBar.fillAmount = percentFillAmnt;
            }

            if (Ability.Item.Form != null)//gem color
            {
                Color gemcolor = Ability.Item.Form.GetGemColor();

                // Unusable popup tiles get half-bright RGB while alpha is kept, e.g. (1, 0.4, 0.2)
                // becomes (0.5, 0.2, 0.1).
                if (forAbilityPopup && !CanBeUsed())
                {
                    gemcolor.r = gemcolor.r * 0.5f;
                    gemcolor.g = gemcolor.g * 0.5f;
                    gemcolor.b = gemcolor.b * 0.5f;
                }

                FillBar.color = gemcolor;
            }

            FillBar.gameObject.SetActive(true);

            if (enableButton && this.button != null)
                this.button.enabled = true;
            
            // In the battle tray, the highlight child is hidden through this fixed path.
            if(!forabilitypopup )
                transform.Find("Root1/Root2/Highlight").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Staggers the tile's tweens by slot so the tiles animate in sequence: slot 0 adds 0s, slot 2
    /// adds 0.4s. Only the change from the previously applied offset is added, so repeated calls do not stack.
    /// </summary>
    void DisplaceDisplayAnimations()
    {
        // Each slot adds 0.2 s, so slot 3 adds 0.6 s.
        float offset = (Slot * 0.2F);
        for (int i = 0; i < DisplacedTweensForBattle.Length; i++)
        {
            // tweens is reused as scratch storage for each displaced object's tweeners.
            tweens = DisplacedTweensForBattle[i].gameObject.GetComponents<UITweener>();

            foreach (UITweener t in tweens)
            {
                // Only the change is added. If slot 2 is applied and then Init runs with slot 1,
                // the delay changes by +0.4 and then by -0.2, ending at a net +0.2.
                t.delay += offset - appliedDisplaceOffset;
            }
        }
        appliedDisplaceOffset = offset;
    }

    /// <summary>
    /// Offset already folded into the tween delays by the last DisplaceDisplayAnimations call.
    /// </summary>
    private float appliedDisplaceOffset = 0f;

    /// <summary>
    /// Shows the ability level only when both level objects are assigned.
    /// </summary>
    public void ShowMoveLevel()
    {
        if (MoveLevelObj != null && MoveLevelText != null)
        {
            MoveLevelObj.SetActive(true);
            MoveLevelText.text = Ability.Item.AbilityLevel.ToString();
        }
    }

    /// <summary>
    /// Popup click handler. An empty slot plays the error sound but is still marked as the selected
    /// tile.
    /// </summary>
    public void OnAbilityButtonPressed()
    {
        if(Ability == null)
        {
            Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
        }
        else
        {
            // The HUD's selected slot is set before the popup refreshes its card info and
            // overlays, so those read the new slot.
            Singleton<BattleHudController>.Instance.SelectedSlot = Slot;
            mAbilityPopop.UpdateCardInfo(Slot);
            mAbilityPopop.RefreshOverlayForAll();//update overlay
        }
        
        mAbilityPopop.SetSelectedTile(this, true);
    }

    /// <summary>
    /// The highlight tween replays only when selection changes. The ready indicator is re-evaluated
    /// on every call, because usability can change while selection stays the same.
    /// </summary>
    public void Select(bool animate)
    {
        if (selected != 1)
        {
            selected = 1;

            if (showHighlightTween != null)
            {
                showHighlightTween.Play();

                // Without animation, the tween is started and then ended at once, so the final
                // look appears in the same call.
                if (!animate)
                    showHighlightTween.End();
            }

            if (AbilityIconImage != null)
                AbilityIconImage.color = Color.white;
            if(AbilityMoveImage != null)
                AbilityMoveImage.color = Color.white;
        }

        UpdateAbilityReady(animate);
    }

    /// <summary>
    /// Mirror of Select: hides the highlight and greys the icon and frame.
    /// </summary>
    public void Unselect(bool animate)
    {
        if (selected != 0)
        {
            selected = 0;

            if (hideHighlightTween != null)
            {
                hideHighlightTween.Play();

                if (!animate)
                    hideHighlightTween.End();
            }

            if (AbilityIconImage != null)
                AbilityIconImage.color = Color.grey;
            if(AbilityMoveImage != null)
                AbilityMoveImage.color = Color.grey;
        }

        UpdateAbilityReady(animate);
    }

    /// <summary>
    /// Popup only. The ready indicator shows when the tile is both selected and usable. Its tweens
    /// fire only when that result differs from abilityReady.
    /// </summary>
    private void UpdateAbilityReady(bool animate)
    {
        if(forAbilityPopup)
        {
            int newAbilityReady = ((selected == 1) && CanBeUsed()) ? 1 : 0;

            if (abilityReady != newAbilityReady)
            {
                abilityReady = newAbilityReady;

                if (abilityReady != 0)
                {
                    AbilityReadyShowTween_AbilityPopup.Play();

                    if (!animate)
                        AbilityReadyShowTween_AbilityPopup.End();
                }
                else
                {
                    AbilityReadyHideTween_AbilityPopup.Play();

                    if (!animate)
                        AbilityReadyHideTween_AbilityPopup.End();
                }
            }
        }
        
    }

    /// <summary>
    /// Clamps to [0, FillThreshold]. With a threshold of 6, a value of 8 becomes 6 and -1 becomes
    /// 0. Update then animates the bar to the new target.
    /// </summary>
    public void SetTargetValue(float val)
    {
        mTargetValue = val;
        mTargetValue = Mathf.Max(mTargetValue, 0);
        mTargetValue = Mathf.Min(mTargetValue, FillThreshold);
    }

    /// <summary>
    /// Same clamping as SetTargetValue. For example, 5 minus 2 gives a target of 3.
    /// </summary>
    public void DecrementTargetValue(float val)
    {
        mTargetValue -= val;
        mTargetValue = Mathf.Max(mTargetValue, 0);
        mTargetValue = Mathf.Min(mTargetValue, FillThreshold);
    }

    /// <summary>
    /// Clearing the flag lets Update replay the tray ready tween on a later frame if the ability is
    /// still usable.
    /// </summary>
    private void SetWaitingFalse()
    {
        mIsWaitingTrigger = false;
    }

    //duplicated from ability tray
    private UITweener[] tweens;
    /// <summary>
    /// mTargetValue is the level the bar is heading to. mDisplayedValue is the level drawn now and
    /// the value CanBeUsed checks. mIsWaitingTrigger is true while the tray ready tween is showing.
    /// </summary>
    private float mTargetValue;
    private float mDisplayedValue;
    private bool mIsWaitingTrigger;

    public RectTransform parentRect = null;
    public int parentSibling = 0;

    /// <summary>
    /// The parent's sibling index is recorded every frame in parentSibling, and the parent rect is
    /// looked up once if it is unset.
    /// </summary>
    private void Update()
    {
        //Ability tween sorting code
        if (parentRect == null)
        {
            parentRect = transform.parent.GetComponent<RectTransform>();
        }
        if (parentRect != null)
        {
            parentSibling = parentRect.GetSiblingIndex();
        }

        if (FillBar != null && (mDisplayedValue != mTargetValue))
        {
            float tickSpeed = Singleton<BattleHudController>.Instance.FillBarTickSpeed;

            // Draining runs at three times the fill speed.
            if (mDisplayedValue > mTargetValue)
                tickSpeed *= 3;

            // Steps the displayed value toward the target at the HUD's tick speed. For example,
            // displayed 3 of a threshold of 6 draws 0.5.
            mDisplayedValue = mDisplayedValue.TickTowards(mTargetValue, tickSpeed);

            FillBar.fillAmount = mDisplayedValue / FillThreshold;
        }

        // player is null when Players is missing or playerIndex falls outside it. The tray dimming
        // below then treats the player as not ready.
        PlayerState player = Singleton<WPGame>.Instance.Players != null && playerIndex >= 0 && playerIndex < Singleton<WPGame>.Instance.Players.Length ? Singleton<WPGame>.Instance.Players[playerIndex] : null;

        bool ableToUse = CanBeUsed();

        // In tray mode, the ready and hide tweens each fire once per change in usability, because
        // mIsWaitingTrigger records which was last played. The popup handles readiness in
        // UpdateAbilityReady instead.
        if (ableToUse && !mIsWaitingTrigger)
        {
            if(!forAbilityPopup)
            {
                AbilityReadyShowTween.Play();
                mIsWaitingTrigger = true;
            }
        }
        else if (!ableToUse && mIsWaitingTrigger && !forAbilityPopup)
        {
            AbilityReadyHideTween.Play();
            mIsWaitingTrigger = false;
        }

        //set ability tray glass color
        if(!forAbilityPopup)
        {
            // This local shadows the abilityReady field. Here it means the tray is usable: the
            // player exists and is neither pinned nor in submission.
            bool abilityReady = ((player != null) && !player.pinned && !player.inSubmission);

            // The grey, desaturated look is applied only on a change, not every frame.
            if (abilityTrayReady != abilityReady)
            {
                abilityTrayReady = abilityReady;

                if (AbilityIconImage != null)
                {
                    AbilityIconImage.color = abilityTrayReady ? Color.white : Color.grey;
                    AbilityIconImage.material = abilityTrayReady ? null : NotReadyAbilityMaterial;
                }

                if (AbilityMoveImage != null)
                {
                    AbilityMoveImage.color = abilityTrayReady ? Color.white : Color.grey;
                    AbilityMoveImage.material = abilityTrayReady ? null : NotReadyAbilityMaterial;
                }

                if (Ability != null && Ability.Item != null && Ability.Item.Form != null)//gem color
                {
                    Color gemcolor = Ability.Item.Form.GetGemColor();
                    // Halves RGB while the tray is not ready, the same dimming Init uses for popup
                    // tiles.
                    if (!abilityTrayReady)
                    {
                        gemcolor.r = gemcolor.r * 0.5f;
                        gemcolor.g = gemcolor.g * 0.5f;
                        gemcolor.b = gemcolor.b * 0.5f;
                    }
                    FillBar.color = gemcolor;
                }
            }
        }
        
    }

    /// <summary>
    /// The bar drains to zero through Update unless snapMeterToZero clears the displayed value at
    /// once.
    /// </summary>
    public void Use(bool snapMeterToZero = false)
    {
        mTargetValue = 0f;

        if (snapMeterToZero)
            mDisplayedValue = 0f;
    }

    /// <summary>
    /// Readiness is judged on the displayed value, not the target, so the tile turns usable only
    /// once the animation reaches full. A null Ability is never usable, and playerIndex is bounded to the
    /// two players.
    /// </summary>
    public bool CanBeUsed()
    {
        if (Ability == null)
            return false;
        bool moveState = Ability.CanBeUsed();
        // Also requires the current player to accept this ability; playerIndex must be 0 or 1.
        bool canUseAbility = (playerIndex >= 0) && (playerIndex < 2) && Singleton<WPGame>.Instance.Players[playerIndex].IsAbilityEligible(Ability);
        // With a threshold of 6, a displayed value of 6 gives 1 and the tile is ready; 5.9 gives
        // about 0.98 and it is not.
        float percentFillAmnt = FillThreshold != 0 ? mDisplayedValue / FillThreshold : 0;

        return percentFillAmnt >= 1 && moveState && canUseAbility;
    }

    /// <summary>
    /// Acts only when visibility changes. Without a tooltip tween or text, the same message is
    /// shown through SimplePopupController, and hiding then does nothing.
    /// </summary>
    public void ShowToolTip(bool show)
    {
        if (toolTipShown != show)
        {
            toolTipShown = show;

            if (show)
            {
                if(ShowTooltipTween != null && TooltipText != null)
                {
                    TooltipText.text = LORNETIALocalization.Get("!!CANT_USE_ABILITY_WHEN_PINNED_OR_SUBMITTED");
                    ShowTooltipTween.Play();
                }
                else
                {
                    Singleton<SimplePopupController>.Instance.ShowMessage(string.Empty, LORNETIALocalization.Get("!!CANT_USE_ABILITY_WHEN_PINNED_OR_SUBMITTED"));
                }
            }
            else
            {
                if(HideTooltipTween != null)
                {
                    HideTooltipTween.Play();
                }
            }
        }
    }
    
    /// <summary>
    /// Coroutine for using an ability. It optionally focuses the tile, plays the use tween and
    /// sound, drains the bar over 0.3 s while restoring the material's saturation, pauses 0.35 s,
    /// and always passes false to the callback.
    /// </summary>
    public IEnumerator PlayUseAnimation(Action<bool> callback = null, bool isOpponent = false)
    {
        RectTransform rect = transform.parent.GetComponent<RectTransform>();
        if (this.originalY == 0f)
        {
            this.originalY = rect.localPosition.y;
        }
        if (this.originalScale == Vector3.zero)
        {
            this.originalScale = rect.localScale;
        }
        if (this.originalX == 0f)
        {
            this.originalX = rect.localPosition.x;
        }

        if (isOpponent)
        {
            // Waits for the focus animation to finish before the use animation starts.
            yield return base.StartCoroutine(this.FocusUsingAbilityTile(true));
        }

        //anim time settings
        float animLength = 0.3f;
        float animDelay = 0.3f;

        //Saturate the ability icon
        Material desatMat = NotReadyAbilityMaterial;
        float targetDesat = desatMat.GetFloat("_Saturation");

        desatMat.SetFloat("_Saturation", 1);
        AbilityMoveImage.material = desatMat;

        if (AbilityUseTween != null)
        {
            AbilityUseTween.Play();
            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(AbilityUseSound, false);

            //wait to deplete the bar
            float waitTime = 0;
            // The drain waits about 0.3 s, but only when a use tween is present.
            while (waitTime <= animDelay)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }
        }

        //Reduce the Ability Bar;
        float elapsedTime = 0;
        // The bar always drains from full to empty, whatever its current fill. At 0.15 s into the
        // 0.3 s drain it shows 0.5.
        while (elapsedTime <= animLength)
        {
            elapsedTime += Time.deltaTime;

            // This linearly reduces the FillBar amount
            FillBar.fillAmount = 1f - (elapsedTime / animLength);

            //tween the desaturation
            desatMat.SetFloat("_Saturation", Mathf.Lerp(1, targetDesat, elapsedTime / animLength));

            yield return null;
        }
        
        yield return new WaitForSeconds(0.35f);

        if (isOpponent)
        {
            // Returns the tile to its captured rest position and scale before the callback runs.
            yield return base.StartCoroutine(this.FocusUsingAbilityTile(false));
        }

        if (callback != null)
            callback(false);
    }

    /// <summary>
    /// Phase one takes two thirds of the time and moves Y (and X on the edge slot); phase two
    /// scales. Focusing takes 0.5 s, split about 0.33 s and 0.17 s; unfocusing takes 0.3 s, split
    /// 0.2 s and 0.1 s.
    /// </summary>
    private IEnumerator FocusUsingAbilityTile(bool isFocus)
    {
        // Only the third slot of the second tray is shifted sideways, by 26 units, when focused.
        bool isEdge = transform.parent == Singleton<BattleHudController>.Instance.AbilityTrays[1].AbilitySlots[2];

        float animLength = isFocus ? 0.5f : 0.3f;

        float anim1Length = animLength * 2f / 3f;
        float anim2Length = animLength - anim1Length;

        float elapsedTime = 0;
        float edgeDodgeAmt = 26;

        RectTransform rect = base.transform.parent.GetComponent<RectTransform>();

        Vector3 startScale = rect.localScale;
        float startY = rect.localPosition.y;
        // Focused targets are 1.5 times the original scale and 65 units above the original Y.
        // Unfocused targets are the originals captured by PlayUseAnimation.
        Vector3 targetScale = isFocus ? originalScale * scaleWhenUse : originalScale;
        float targetY = isFocus ? originalY + riseWhenUse : originalY;

        float startX = rect.localPosition.x;
        float targetX = isFocus ? originalX + edgeDodgeAmt : originalX;

        while (elapsedTime <= anim1Length)
        {
            // The curve value scales the distance from start to target, so Y reaches the target
            // where the curve equals 1 and can overshoot where it exceeds 1.
            float newPositionY = useTileJumpCurve != null ?
                ((targetY - startY) * useTileJumpCurve.Evaluate(elapsedTime / anim1Length)) + startY :
                Mathf.Lerp(startY, targetY, elapsedTime / anim1Length);
            rect.SetLocalPositionY(newPositionY);
            
            if (isEdge)
            {
                float newPositionX = Mathf.Lerp(startX, targetX, elapsedTime / anim1Length);
                rect.SetLocalPositionX(newPositionX);
            }

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        while (elapsedTime <= animLength)
        {
            // The lerp parameter runs from 0 to 1 across phase two because anim1Length is
            // subtracted first.
            rect.localScale = Vector3.Lerp(startScale, targetScale, (elapsedTime - anim1Length) / anim2Length);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Frame steps can end the loops short of the end, so the final position and scale are set
        // exactly here.
        rect.SetLocalPositionY(targetY);
        rect.localScale = targetScale;

        if (isEdge)
        {
            rect.SetLocalPositionX(targetX);
        }
    }
}
