/*
 * Runs a tug-of-war pin meter between two players on a row of notches. Index 0 means player 0 is
 * pinned, and the last index means player 1 is pinned. Init builds the notches and centres the
 * index. IncrementNotchIndex adds any boost modifier, then SetCurrentNotchIndex clamps and applies
 * the move. The scrollbar target then updates either at once or after a coroutine waits for the
 * notch labels to finish, and FixedUpdate eases the shown value toward that target. A turn-based
 * freeze counter and an ability flag block all movement, and the lock chain tween is laid out from
 * screen positions when the freeze starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class PinMeter : MonoBehaviour
{
    public UnityEngine.UI.Scrollbar scrollbar;
    public PinMeterNotch pinMeterNotchPrefab;
    public Transform pinNotchesParent;
    public Text[] hpLabels;
    public AudioClip pinMeterSound;
    
    /// <summary>
    /// Colour channels are written as 0–255 values divided into Unity's 0–1 range. The two end
    /// notches get the pinned colour.
    /// </summary>
    public Color notchColor_Normal = new Color(44.0f / 255, 201.0f / 255, 71.0f / 255);
    public Color notchColor_Pinned = new Color(165.0f / 255, 19.0f / 255, 5.0f / 255);

    private List<PinMeterNotch> notches = new List<PinMeterNotch>();
    /// <summary>
    /// Stays -1 until the first index is set, which Init does through Center.
    /// </summary>
    private int currentNotchIndex = -1;
    private float currentScrollbarValue;
    private float destScrollbarValue;
    /// <summary>
    /// A running number shown on each notch that is stepped over, growing across moves until
    /// ResetCurrentMatchCount.
    /// </summary>
    private int currentMatchCount;
    
    /// <summary>
    /// Counts the remaining turns of freeze. Any positive value blocks movement, as does the
    /// ability flag.
    /// </summary>
    private int freezeCounter;
    private bool frozenForAbilityUsage;
    /// <summary>
    /// The count last passed to SetupNotches when a prefab was present. 0 means nothing has been
    /// built yet, and it also turns off the resize check in Update.
    /// </summary>
    private int notchCount;


    [Header("Pin Meter Lock FX")]
    public GameObject hudCanvas;
    public GameObject unlockFXPrefab;
    public Text lockedTurnsText;
    public Transform[] lockChainsTransforms;
    public Transform[] lockChainsTargets;
    public UITweenController lockMeterTween;
    public UITweenController unlockMeterTween;

    private static PinMeter the_instance;

    /// <summary>
    /// Finds the first PinMeter in the scene on first use and caches it.
    /// </summary>
    public static PinMeter Instance
    {
        get
        {
            if (the_instance == null)
                the_instance = FindObjectOfType(typeof(PinMeter)) as PinMeter;

            return the_instance;
        }
    }

    public void Init()
    {
        currentMatchCount = 0;

        // Show for normal, single-player matches
        if (WPGame.Instance.IsUsingPinMeter())
        {
            gameObject.SetActive(true);

            SetupNotches(WPGame.Instance.GetNotchCount());
            Center(false);

        }
        else
        {
            Destroy(gameObject);
        }
    }

    // Set the scrollbar back to the center
    public void Center(bool animate = true)
    {
        // Floors half the count: 7 notches give index 3, the exact middle, and 6 notches give 3,
        // the right one of the two middle notches.
        SetCurrentNotchIndex(Mathf.FloorToInt(notches.Count * 0.5f), animate);
        MoveToCurrentNotchIndex(animate);
    }

    // Actually sets the index
    public void SetCurrentNotchIndex(int idx, bool animate = true)
    {
        // Nothing moves once the match is over, during the health countdown or while frozen, and
        // this also applies to the non-animated resize in SetNotchCount.
        if (WPGame.Instance.isMatchOver || WPGame.Instance.isInHealthCountdown)
            return;
        
        if (IsFrozen()) return;

        // When player 1 cannot be pinned, the top index stops one short of the end. For example,
        // with 7 notches a request for 9 becomes 5.
        if (WPGame.Instance.Players != null && WPGame.Instance.Players.Length >= 2 && WPGame.Instance.Players[1].cantBePinned)
        {
            if (idx > notches.Count - 2)
            {
                idx = notches.Count - 2;
            }
        }
        else
        {
            if (idx > notches.Count - 1)
            {
                idx = notches.Count - 1;
            }
        }

        // B: FIX for the player not able to be pinned
        if (WPGame.Instance.Players != null && WPGame.Instance.Players.Length >= 2 && WPGame.Instance.Players[0].cantBePinned)
        {
            if (idx < 1)
            {
                idx = 1;
            }
        }
        else
        {
            if (idx < 0)
            {
                idx = 0;
            }
        }

        // Don't update anything if we've lready set this notch index
        if (currentNotchIndex != idx)
        {
            // Hide if we're on a pin notch
            if (currentNotchIndex == 0 || currentNotchIndex == notches.Count - 1)
            {
                if (notches[currentNotchIndex] != null)
                {
                    notches[currentNotchIndex].HideMatchCount();
                }
            }

            // Every notch passed, including the destination, shows the next number, mirrored when
            // moving up. For example, from 3 to 5 with a count of 0, notch 4 shows X1 and notch 5
            // shows X2, leaving the count at 2.
            if (animate)
            {
                int i;
                // Jumping ahead! Show match counts
                if (currentNotchIndex < idx)
                {
                    for (i = currentNotchIndex + 1; i <= idx; i++)
                    {
                        if (i < notches.Count && notches[i] != null)
                        {
                            notches[i].ShowMatchCount(currentMatchCount + 1, true);
                            currentMatchCount++;
                        }
                    }
                }
                // Jumping back! Show match counts
                else
                {
                    for (i = currentNotchIndex - 1; i >= idx; i--)
                    {
                        if (i < notches.Count && notches[i] != null)
                        {
                            notches[i].ShowMatchCount(currentMatchCount + 1, false);
                            currentMatchCount++;
                        }
                    }
                }
            }

            currentNotchIndex = idx;

            // The alert is raised on either end notch and cleared elsewhere, only when the index
            // actually changes.
            bool pinAlert = currentNotchIndex == 0 || currentNotchIndex == notches.Count - 1;
            WrestlerFightController.Instance.SetPinAlert(pinAlert);
        }
    }

    // Increments by a certain number of notches.
    public void IncrementNotchIndex(int notchCount, bool animate = true, bool disableBoost = false)
    {
        WPGame game = WPGame.Instance;

        // Either player being in submission blocks the meter before any boost is computed.
        if (game.Players[0].inSubmission || game.Players[1].inSubmission)
        {
            return;
        }

        if (IsFrozen()) return;

        // The wrestler whose boost applies is player 1's when the opponent is the current player,
        // otherwise player 0's.
        bool isPinnedByOpponent = game.CurrentPlayer.Type == PlayerType.Opponent;
        WrestlerItem wrestlerCausingPinMovement = isPinnedByOpponent ? game.Players[1].Wrestler : game.Players[0].Wrestler;

        // MODIFICACION DE LA BARRA. BOOST DE MOVIMIENTO
        int pinMeterMovement;
        // The developer trainer uses the raw notch count with no boost.
        if (Singleton<UIManager>.Instance.DevTrainer_Active)
        {
            pinMeterMovement = notchCount;
        }
        else
        {
            pinMeterMovement = notchCount + Singleton<BoostController>.Instance.GetPinMovementModifier(notchCount, wrestlerCausingPinMovement, isPinnedByOpponent );
        }
        // FIN MODIFICACION DE LA BARRA. BOOST DE MOVIMIENTO
     
        // Actually set the index
        SetCurrentNotchIndex(currentNotchIndex + pinMeterMovement, animate);

        // If we want to animate it, we need a Coroutine
        if (animate)
        {
            // Stopping first ensures only one mover coroutine runs, so rapid moves restart the
            // wait instead of stacking.
            StopCoroutine("MoveToCurrentNotchIndexCoroutine");
            StartCoroutine("MoveToCurrentNotchIndexCoroutine");
        }
        // If we don't need to animate it, just update it!
        else
        {
            MoveToCurrentNotchIndex(false);
        }
    }

    
    /// <summary>
    /// Polls once per frame until no inner notch still shows its number. End notches are skipped
    /// because their pin state stays shown until the index leaves them. It then sets the target,
    /// which FixedUpdate eases toward, and plays the sound and tutorial steps.
    /// </summary>
    IEnumerator MoveToCurrentNotchIndexCoroutine()
    {
        if (WPGame.Instance.isMatchOver || WPGame.Instance.isInHealthCountdown)
            yield break;
      
        // Wait till we're done showing match count tweens
        while (true)
        {
            bool shown = false;
            for (int i = 1; i < notches.Count - 1; i++)
            {
                PinMeterNotch notch = notches[i];
                if (notch != null && notch.IsMatchCountShown())
                {
                    shown = true;
                    break;
                }
            }
            if (!shown)
            {
                break;
            }
            yield return null;
        }

        MoveToCurrentNotchIndex();

        // Play a sound
        gameObject.GetComponent<AudioSource>().PlayOneShot(pinMeterSound);

        Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_ExplainAbilityCharge");
        Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_ExplainPinMeter");
    }

    public void ForcePin(int playerIndex)
    {
        // Moves by the game's notch count toward index 0 for player 0 or the last index for player
        // 1, and clamping stops the move at that end. The move still passes through the boost and
        // freeze rules of IncrementNotchIndex.
        IncrementNotchIndex(WPGame.Instance.GetNotchCount() * (playerIndex == 1 ? 1 : -1), true, true);
    }

    public bool IsPlayerPinned(int playerIndex)
    {
        if (playerIndex == 0 && currentNotchIndex == 0)
        {
            return true;
        }

        if (playerIndex == 1 && currentNotchIndex == notches.Count - 1)
        {
            return true;
        }

        return false;
    }

    // Updates the scrollbar position
    public void MoveToCurrentNotchIndex(bool animate = true)
    {
        // With animation, only the target is set and FixedUpdate moves the bar. Without it, the
        // bar jumps at once.
        destScrollbarValue = GetScrollbarValue(currentNotchIndex);
        if (!animate)
        {
            currentScrollbarValue = destScrollbarValue;
            if (scrollbar != null)
            {
                scrollbar.value = currentScrollbarValue;
            }
        }
    }

    // Resets the current match count
    public void ResetCurrentMatchCount()
    {
        currentMatchCount = 0;
    }

    private float GetScrollbarValue(int notchIndex)
    {
        // The index maps linearly onto 0–1, so 7 notches at index 3 give 0.5. Out-of-range indices
        // or fewer than two notches fall back to the centre.
        if (notchIndex >= 0 && notchIndex < notches.Count && notches.Count > 1)
        {
            return (notchIndex) / (float)((notches.Count - 1));
        }
        return 0.5f;
    }

    public void SetupNotches(int count)
    {
        ClearNotches();

        if (pinMeterNotchPrefab != null)
        {
            // Notches go under the scene's own transform when no parent is assigned.
            Transform parent = pinNotchesParent != null ? pinNotchesParent : transform;
            for (int i = 0; i < count; i++)
            {
                // Only the first and last notches are pin notches.
                bool pinned = (i == 0 || i == (count - 1));

                GameObject go = parent.InstantiateAsChild(pinMeterNotchPrefab.gameObject);
                if (go != null)
                {
                    PinMeterNotch pinMeterNotch = go.GetComponent(typeof(PinMeterNotch)) as PinMeterNotch;
                    if (pinMeterNotch != null)
                    {
                        pinMeterNotch.Init(pinned, pinned ? notchColor_Pinned : notchColor_Normal);
                        // A failed instantiate or missing component leaves the list shorter than
                        // count, while notchCount still records count.
                        notches.Add(pinMeterNotch);
                    }
                }                
            }
            notchCount = count;
        }
    }
    private void ClearNotches()
    {
        foreach (PinMeterNotch notch in notches)
        {
            if (notch != null)
            {
                Destroy(notch.gameObject);
            }
        }
        notches.Clear();
    }

    void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            UpdateUIElements();
        }
        
        // Rebuilds the row when the game's notch count changes, keeping the index's relative
        // position.
        if (notchCount != 0 && WPGame.Instance.GetNotchCount() != notchCount)
        {
            SetNotchCount(WPGame.Instance.GetNotchCount());
        }
    }

    // Tweens the scrollbar to it's destination value
    void FixedUpdate()
    {
        if (gameObject.activeInHierarchy && scrollbar != null
            && currentScrollbarValue != destScrollbarValue)
        {
            // Each fixed step closes 8% of the remaining gap, and gaps of 0.002 or less snap to
            // the target. For example, going from 0.5 to 0.6, the first step gives 0.508 and the
            // next gives about 0.5154.
            const float s = 0.08f; // Between 0.0 and 1.0f. Higher value == faster tween. I like to use 0.08f
            const float epsilon = 0.002f; // Lights up the spot at epsilon from the pin. Higher value == light up earlier

            float dif = destScrollbarValue - currentScrollbarValue; // the difference between value and dest_value              
            float val = currentScrollbarValue; // the current val

            if (Mathf.Abs(dif) <= epsilon)
            {
                val = destScrollbarValue;
            }
            else // Tween!
            {
                val += dif * s;
            }

            currentScrollbarValue = val;
            // Use some padding here so the scrollbar doesn't jitter between two values
            if (Mathf.Abs(destScrollbarValue - currentScrollbarValue) <= epsilon)
            {
                currentScrollbarValue = destScrollbarValue;
            }
            UpdateUIElements();
        }
    }

    private void UpdateUIElements()
    {
        WPGame game = WPGame.Instance;
        if (game == null || game.Players == null || game.Players.Length < 2)
        {
            return;
        }
        
        // Update scrollbar value
        if (scrollbar != null)
        {
            scrollbar.value = currentScrollbarValue;
        }
        // Update HP display
        BattleHudController battleHud = BattleHudController.Instance;
        if (game.IsUsingPinMeter())
        {
            // Each label index is also used as the player index, so label i shows player i's HP.
            for (int i = 0; i < hpLabels.Length; i++)
            {
                Text uiTextPlayerHP = hpLabels[i];
                if (uiTextPlayerHP != null)
                {
                    uiTextPlayerHP.text = game.Players[i].HP.ToString();

                    // Update the HUD highlight (shows your character getting hit)
                    if (battleHud.HeroPortraits.Length > i && battleHud.HeroPortraits[i] != null)
                    {
                        // The portrait is highlighted while that player's HP is zero or below and
                        // the match is still running.
                        battleHud.HeroPortraits[i].ShowHighlight(((int)game.Players[i].HP <= 0) && !WPGame.Instance.isMatchOver);
                    }
                }
            }
        }
    }

    // Gets the number of notches left to pin, for the given player. Returns 0 if that player is already pinned!
    public int GetNotchesLeftToPin(int playerIndex)
    {
        // Distance to each player's pinned end. With 7 notches at index 2, player 0 has 2 left and
        // player 1 has 4.
        switch (playerIndex)
        {
            case 0:
                return currentNotchIndex;
            case 1:
                return (notches.Count - currentNotchIndex - 1);
            default:
                return 0;
        }
    }

    public int GetNotchCount()
    {
        // The number of built notches, which can be lower than the notchCount field.
        return (notches != null) ? notches.Count : 0;
    }

    public void SetNotchCount(int count)
    {        
        // The ratio uses the old count, and the floor below uses the new one. For example, index 3
        // of 7 gives 3/7, and with 9 notches that floors to 3.
        float prevNotchRatio = (notchCount != 0) ? currentNotchIndex / (float)notchCount : 0.5f;

        SetupNotches(count);
        int newCurrentNotch = Mathf.FloorToInt(notchCount * prevNotchRatio);

        SetCurrentNotchIndex(newCurrentNotch, false);
        // Snaps the bar so the rebuilt row shows no easing.
        MoveToCurrentNotchIndex(false);
    }

    /// <summary>
    /// Clears each HP label and then writes the current HP again, without the pin meter and player
    /// count checks that UpdateUIElements makes.
    /// </summary>
    public void HACKFixHP()
    {
        WPGame game = WPGame.Instance;
        for (int i = 0; i < hpLabels.Length; i++)
        {
            Text uiTextPlayerHP = hpLabels[i];
            if (uiTextPlayerHP != null)
            {
                uiTextPlayerHP.text = string.Empty;
                uiTextPlayerHP.text = game.Players[i].HP.ToString();
            }
        }
    }

    /************************
     * Pin Meter Freezing
     */

    public void AddFreezeCounter (int amount)
    {
        // The lock tween plays only when the counter goes from zero to positive, so adding to an
        // existing freeze does not play it again.
        if (freezeCounter == 0 && amount > 0 && lockMeterTween != null)
        {
            UpdateLockTweenParams();
            lockMeterTween.Play();
        }

        freezeCounter += amount;
        // Negative totals clamp to zero. For example, 2 plus -3 gives 0 and plays the unlock
        // tween.
        if (freezeCounter < 0) freezeCounter = 0;

        if (lockedTurnsText != null)
            lockedTurnsText.text = freezeCounter.ToString();

        if (freezeCounter == 0 && amount < 0 && unlockMeterTween != null)
        {
            unlockMeterTween.Play();
        }
    }

    public void FreezeForAbilityUsage ()
    {
        frozenForAbilityUsage = true;
    }

    public void UnfreezeForAbilityUsage ()
    {
        frozenForAbilityUsage = false;
    }

    public bool IsFrozen ()
    {
        return frozenForAbilityUsage || freezeCounter > 0;
    }

    /// <summary>
    /// Spends one turn of freeze, plays the unlock tween when that turn was the last, and always
    /// clears the ability freeze.
    /// </summary>
    public void ProcessPinMeterFreeze ()
    {
        if (freezeCounter > 0)
        {
            freezeCounter--;

            if (freezeCounter == 0 && unlockMeterTween != null)
            {
                unlockMeterTween.Play();
            }
        }

        if (lockedTurnsText != null)
            lockedTurnsText.text = freezeCounter.ToString();

        frozenForAbilityUsage = false;
    }

    void UpdateLockTweenParams ()
    {
        if (lockMeterTween == null) return;

        // Position the lock
        Vector3 handlePos = scrollbar.handleRect.position;
        // Chains 2 and 3 start at the scrollbar handle.
        lockChainsTransforms[2].position = handlePos;
        lockChainsTransforms[3].position = handlePos;

        // Then get the bar's width and angles

        RectTransform canvasRect = hudCanvas.GetComponent<RectTransform>();
        Canvas c = hudCanvas.GetComponent<Canvas>();
        Camera cam = c.worldCamera;

        Vector3[] starts = new Vector3[4], ends = new Vector3[4];
        for (int i = 0; i < 4; i++ )
        {
            // Viewport values from 0 to 1 become canvas coordinates centred on the canvas middle.
            // For example, a viewport x of 0.75 on an 800-wide canvas gives 600 - 400 = 200.
            starts[i] = cam.WorldToViewportPoint(lockChainsTransforms[i].position);
            starts[i] = new Vector2(
                starts[i].x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
                starts[i].y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);

            ends[i] = cam.WorldToViewportPoint(lockChainsTargets[i].position);
            ends[i] = new Vector2(
                ends[i].x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
                ends[i].y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);
        }

        float[] dists = new float[4], angles = new float[4];
        for(int i = 0; i < 4; i++)
        {
            // Distance
            dists[i] = Vector3.Distance(starts[i], ends[i]);
            Vector3 difference = ends[i] - starts[i];
            // Vector3.Angle is unsigned, from 0 to 180 degrees, so each chain's angle is adjusted
            // below by hand for its side.
            angles[i] = Vector3.Angle(difference, transform.right);
        }

        // Fix the right angle
        angles[0] = 180.0f - angles[0];
        angles[2] *= -1;
        angles[3] -= 180;
        

        // This assumes at least four width tweens and two rotation tweens on the lock tween, taken
        // in component order and paired with chain indices.
        TweenWidth[] widths = lockMeterTween.GetComponents<TweenWidth>();
        TweenRotation[] rotations = lockMeterTween.GetComponents<TweenRotation>();

        for (int i = 0; i < 4; i++)
            widths[i].to = dists[i];

        rotations[0].to = new Vector3(0, 0, angles[0]);
        rotations[1].to = new Vector3(0, 0, angles[1]);
        // Chains 2 and 3 are rotated at once rather than tweened, and Rotate adds to their
        // existing rotation.
        lockChainsTransforms[2].Rotate(0, 0, angles[2]);
        lockChainsTransforms[3].Rotate(0, 0, angles[3]);
    }

    public void FireUnlockParticle()
    {
        if (unlockFXPrefab != null) {
            // The effect is spawned as a child of the scrollbar handle, so it appears where the
            // bar currently sits.
            scrollbar.handleRect.InstantiateAsChild(unlockFXPrefab);
        }
    }
}
