/*
 * Loads a wrestler prefab and registers the spawned model with the fight controller, and runs the
 * match-side transitions into pin, ladder and submission states. A wrestler load reads either
 * through the resource manager's load coroutine or straight from a character asset bundle,
 * fetching that bundle first when on-demand loading is on and it is missing. The pin, ladder and
 * submission entry points each reset the extra-turn state and hide the HUD's combo and gem
 * counters. Ability helpers look abilities up in the current player's AbilitySet by slot or gem
 * type, and OnStartAbilitySequence and OnEndAbilitySequence set and clear the shared
 * usingAbilityState and usingAbility fields.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat;

public partial class WPGame : Singleton<WPGame> {
    /// <summary>
    /// Whichever path loads the prefab, result.wrestler is assigned even when loading failed (left
    /// null), and the callback is always invoked last. With runAsCoroutine false the method can
    /// still yield while a missing bundle loads, so it must be iterated to completion.
    /// </summary>
    private IEnumerator LoadWrestlerCoroutine(WrestlerItem currentWrestler, int teamIndex, int playerIndex, LoadWrestlerResult result, Action<LoadWrestlerResult, object> loadWrestlerCallback = null, object callbackParam = null, bool runAsCoroutine = true)
    {
        WrestlerModel wrestler = null;
        UnityEngine.Object prefab = null;
        AssetBundleType bundleType = AssetBundleType.None;

        // Without on-demand loading the bundle type stays None for both load paths.
        if(LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB())
        {
            bundleType = AssetBundleType.OnDemandBundle;
        }

        SkinVisualData visualData = currentWrestler.EquipedSkinVisual;

        if(runAsCoroutine)
        {
            //load the item's wrestler
            LoadResourceCallbackParam callbackParameter = new LoadResourceCallbackParam();
            // With the dev-skin toggle on, the equipped skin visual supplies the bundle name;
            // otherwise the wrestler's form does.
            string bundleName = (Singleton<UIManager>.Instance.DevSkin_Active == false) ? currentWrestler.Form.GetCharacterAssetBundleName(string.Empty) : visualData.GetCharacterAssetBundleName();
            int loadCoroutineId = LORNETIASingleton<LORNETIAResourceManager>.Instance.StartLoadResourceCoroutine("Characters/" + currentWrestler.Prefab, null, bundleName, LoadResourceCallback, callbackParameter, true, bundleType, true);
            // Waits for the started load to finish; the loaded object is then read from
            // callbackParameter, which was handed to the load call.
            yield return LORNETIASingleton<LORNETIAResourceManager>.Instance.EnumerateLoadResourceCoroutine(loadCoroutineId);
            prefab = callbackParameter.loadedResource as UnityEngine.Object;
        }
        else
        {
            AssetBundle charBundle = (Singleton<UIManager>.Instance.DevSkin_Active == false) ? currentWrestler.Form.characterAssetBundle : currentWrestler.EquipedSkinVisual.characterAssetBundle;

            // The bundle is fetched here only when on-demand loading is active and the chosen
            // bundle is not yet loaded.
            if(LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB() && charBundle == null)
            {
                if(Singleton<UIManager>.Instance.DevSkin_Active == true)
                {
                    yield return StartCoroutine(visualData.LoadCharacterAssetBundleCoroutine(null, null, string.Empty));
                }
                else
                {
                    yield return StartCoroutine(currentWrestler.Form.LoadCharacterAssetBundleCoroutine(string.Empty));
                }

                // A non-default equipped skin in dev-skin mode also needs its texture bundle
                // before the prefab is read.
                if(Singleton<UIManager>.Instance.DevSkin_Active == true && currentWrestler.IsEquipedSkinVisualDefault() == false)
                {
                    yield return StartCoroutine(visualData.LoadSSTextureAssetBundleCoroutine(null, null));
                }
            }

            // Re-read after the load coroutines above, because charBundle still holds the value
            // from before they ran.
            charBundle = (Singleton<UIManager>.Instance.DevSkin_Active == false) ? currentWrestler.Form.characterAssetBundle : currentWrestler.EquipedSkinVisual.characterAssetBundle;
            prefab = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(charBundle, "Characters/" + currentWrestler.Prefab, bundleType, false);
        }

        if(prefab != null)
        {
            GameObject wrestlerGameObject;
            // With the battle camera disabled an empty object named after the prefab stands in for
            // the model, and the animator setup below is skipped.
            if (disableBattleCamera == true)
            {
                wrestlerGameObject = new GameObject();
                wrestlerGameObject.name = prefab.name;
            }
            else
            {
                wrestlerGameObject = UnityExtensions.InstantiateAsChild(Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[teamIndex], prefab as GameObject);
            }

            LowEndManager.FixShadersInWrestler(wrestlerGameObject, false);

            wrestler = wrestlerGameObject.AddComponent(typeof(WrestlerModel)) as WrestlerModel;

            if (disableBattleCamera == false)
            {
                Animator anim = wrestler.animator;
                if (wrestler_animator == null)
                {
                    // The instantiated controller is cached in wrestler_animator and reused by
                    // every wrestler loaded later.
                    wrestler_animator = Instantiate<RuntimeAnimatorController>(Singleton<WrestlerFightController>.Instance.StyleOverrideController);
                }
                anim.runtimeAnimatorController = wrestler_animator;
                anim.SetFloat("Idle_Type", teamIndex);
                anim.SetFloat("Size_Index", (int)currentWrestler.Form.Group);
                anim.SetInteger("Size_ID", (int)currentWrestler.Form.Group);
            }

            // A playerIndex inside the list replaces that slot; a negative or out-of-range index
            // appends instead. AllWrestlers and WrestlersByType[teamIndex] are checked separately,
            // so one can replace while the other appends.
            if (playerIndex >= 0 && playerIndex < Singleton<WrestlerFightController>.Instance.AllWrestlers.Count)
            {
                Singleton<WrestlerFightController>.Instance.AllWrestlers[playerIndex] = wrestler;
            }
            else
            {
                Singleton<WrestlerFightController>.Instance.AllWrestlers.Add(wrestler);
            }

            if (playerIndex >= 0 && playerIndex < Singleton<WrestlerFightController>.Instance.WrestlersByType[teamIndex].Count)
            {
                Singleton<WrestlerFightController>.Instance.WrestlersByType[teamIndex][playerIndex] = wrestler;
            }
            else
            {
                Singleton<WrestlerFightController>.Instance.WrestlersByType[teamIndex].Add(wrestler);
            }
        }

        if (result != null)
        {
            result.wrestler = wrestler;
        }

        if (loadWrestlerCallback != null)
        {
            loadWrestlerCallback(result, callbackParam);
        }
    }

    /// <summary>
    /// Moves chair to tr's x/y shifted by the offsets, with z forced to 0, and copies tr's
    /// rotation.
    /// </summary>
    private void OffsetCharacterObject(Transform tr, Transform chair, float offsetX, float offsetY)
    {
        Vector3 v = tr.position;
        v = new Vector3(tr.position.x + offsetX, tr.position.y + offsetY, 0);
        chair.position = v;
        chair.rotation = tr.rotation;
    }

    /// <summary>
    /// Hides the game-over popup if present, resets both players, refills the hero HUD, hands the
    /// turn back to Players[0] and restarts the puzzle in the Waiting state.
    /// </summary>
    public void TEMP_Retry()
    {
        if(TEMP_gameOverPopup != null)
        {
            TEMP_gameOverPopup.SetActive(false);
        }

        Players[0].Reset();
        Players[1].Reset();
        Singleton<BattleHudController>.Instance.PopulateHeroHUD(userPortraitIndices, opponentPortraitIndices);

        currentPlayer = Players[0];
        
        PZGame.Instance.StartGame();
        SetGameState(GameState.Waiting);
    }

    /// <summary>
    /// A null playerState falls back to CurrentPlayer. Matching compares the ability form's CType
    /// name with the gem type name, lower-cased; List.Find returns the first match, or null if none
    /// matches.
    /// </summary>
    public AbilityState GetAbilityState(PlayerState playerState, GemType gemType)
    {
        if (playerState == null)
        {
            playerState = CurrentPlayer;
        }

        AbilityState state = playerState.AbilitySet.Find(
            delegate(AbilityState m)
            {
                return m.Item.Form.CType.ToString().ToLower() == gemType.ToString().ToLower();
            }
        );

        return state;
    }

    /// <summary>
    /// Returns null when there is no current player, no AbilitySet, or the slot is out of range.
    /// </summary>
    public AbilityState GetAbilityState(int slot)
    {
        PlayerState playerState = CurrentPlayer;
        if (playerState == null || playerState.AbilitySet == null)
        {
            return null;
        }

        if (slot < 0 || slot >= playerState.AbilitySet.Count)
        {
            return null;
        }

        AbilityState state = playerState.AbilitySet[slot];
        return state;
    }

    /// <summary>
    /// A SelectedSlot of -1, as set when an ability sequence ends, yields null through the range
    /// check.
    /// </summary>
    public AbilityState GetSelectedAbilityState()
    {
        return GetAbilityState(Singleton<BattleHudController>.Instance.SelectedSlot);
    }

    /// <summary>
    /// Matches by reference and returns -1 when the ability is not in the player's set.
    /// </summary>
    public int GetAbilitySlotIndex(AbilityState ability, PlayerState player = null)
    {
        if (player == null)
        {
            player = CurrentPlayer;
        }

        for (int i = 0; i < player.AbilitySet.Count; i++)
        {
            if (player.AbilitySet[i] == ability)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// An already-pinned player is left untouched, so none of the counters below are reset a second
    /// time.
    /// </summary>
    private void StartPinEvent(PlayerState player)
    {
        if (player.pinned == true)
        {
            return;
        }

        inPinEvent = true;
        extraTurnCount = 0;
        SetBroadcastExtraTurn(false);
        wasCountDownGemTriggered = false;
        pinnedAccumulatedDamage = 0;

        QuestData questData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

        // pick a gem at random
        string gemId = PZGameBoard.ChooseRandomGemID(true, questData.EasyPin);
        // When the easy-pin choice returns nothing, a second pick is made without the easy-pin
        // option.
        if (string.IsNullOrEmpty(gemId) == true)
        {
            gemId = PZGameBoard.ChooseRandomGemID(true, false);
        }

        GemData pinGem = GemDataManager.Instance.GetData(gemId, true);

        if (pinGem != null)
        {
            // calculate the total count based on number of pins
            int total = 0;
            switch (questData.MatchType)
            {
            case SpecialMatchType.TagTeam:
            case SpecialMatchType.SixMenTagMatch:
                // tag team 2 pin == 3 + 5
                total = 3 + (player.pinCount * 2);
                break;
            default:
                total = 0;
                // Sums 1 through pinCount + 1; for example pinCount 2 gives 1 + 2 + 3 = 6.
                for (int i = 0; i <= player.pinCount; i++)
                {
                    total += i + 1;
                }
                break;
            }

            // The pin value is origCalculatedDamage plus this player's accumulated damage, added
            // as doubles and truncated to int.
            player.BeginPin(3, GemType.Rainbow, (int)((double)origCalculatedDamage + (double)accumulatedDamage[player.Type.IntValue]));
            
            Singleton<BattleHudController>.Instance.DisplayPinnedGemCount = 0;
            Singleton<BattleHudController>.Instance.PinnedTotalFillAmount = 0;
            // The pinned icon is refreshed only while the pinned player still has HP.
            if ((int)player.HP > 0)
            {
                Singleton<BattleHudController>.Instance.UpdatePinnedIcon(-12345);
            }

            // Any player other than Players[0] plays the second player's pinned tween.
            UITweenController tween = (player != Players[0]) ? player2pinned : player1pinned;
            if (tween != null)
            {
                tween.Play();                
            }

            if (enableAIvsAILogging == true)
            {
                AIvsAIWrestlerStats stats = GetAIvsAIWrestlerStats(player);
                if (stats != null)
                {
                    // HP is recorded only while pinnedCount fits pinHP, and negative HP is stored
                    // as 0; pinnedCount still increments past the end of the array.
                    if (stats.pinnedCount >= 0 && stats.pinnedCount < stats.pinHP.Length)
                    {
                        int playerHP = (int)player.HP;
                        stats.pinHP[stats.pinnedCount] = (playerHP >= 0) ? playerHP : 0;
                    }
                    stats.pinnedCount++;
                }                
            }
        }
        // The HUD counters are hidden and the turn counter updated even when no pin gem was found.
        Singleton<BattleHudController>.Instance.HideComboCounters();
        Singleton<BattleHudController>.Instance.HideGemCounters();
        Singleton<BattleHudController>.Instance.UpdateTurnCounterBig();

        // HP at or below zero is clamped to 0, and a non-user player reaching it has the opponent
        // gem modifier removed from the board.
        if ((int)player.HP <= 0)
        {
            player.HP = 0;

            if (player.Type != PlayerType.User)
            {
                PZGameBoard.Instance.RemoveOpponentGemModifier();
            }
        }
    }

    /// <summary>
    /// Unlike StartPinEvent, there is no early return for a player who is already pinned.
    /// </summary>
    private void StartLadderState(PlayerState player)
    {
        inLadderState = true;
        extraTurnCount = 0;
        SetBroadcastExtraTurn(false);

        QuestData questData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

        // pick a gem at random
        string gemId = PZGameBoard.ChooseRandomGemID(true, false);

        GemData gem = GemDataManager.Instance.GetData(gemId, true);

        if (gem != null)
        {
            // Each earlier pin lowers the start count by 3, with a floor of 1: a start count of 10
            // gives 4 after two pins and 1 after four.
            int total = LadderStateStartCount;
            for (int i = 0; i < player.pinCount; i++)
            {
                total -= 3;
            }

            if (total < 1)
            {
                total = 1;
            }

            player.BeginPin(3, gem.BlockColor, total);
            Singleton<BattleHudController>.Instance.UpdatePinnedIcon(-12345);

            UITweenController tween = (player != Players[0]) ? player2ladder : player1ladder;
            if (tween != null)
            {
                tween.Play();
            }
        }
        Singleton<BattleHudController>.Instance.HideComboCounters();
        Singleton<BattleHudController>.Instance.HideGemCounters();
        Singleton<BattleHudController>.Instance.UpdateTurnCounterBig();
    }

    /// <summary>
    /// All submission parameters go unchanged to the player's BeginSubmission; the code here only
    /// clears extra turns and updates the HUD and board highlights.
    /// </summary>
    public void StartSubmission(PlayerState player, int submissionDamage, int submissionGemCount, GemType submissionGemType, GemType replacedGemType, GemSelectionType selectionType, GemModifier replaceModifier, object replaceModifierParam1, object replaceModifierParam2)
    {
        extraTurnCount = 0;
        SetBroadcastExtraTurn(false);

        player.BeginSubmission(submissionDamage, submissionGemCount, submissionGemType, replacedGemType, selectionType, replaceModifier, replaceModifierParam1, replaceModifierParam2);

        Singleton<BattleHudController>.Instance.UpdatePinnedIcon(-12345);

        Singleton<BattleHudController>.Instance.OnStartSubmission();

        Singleton<BattleHudController>.Instance.HideComboCounters();
        Singleton<BattleHudController>.Instance.HideGemCounters();

        // Plays the highlight on each board block that carries the Submission modifier and has a
        // highlight tween; empty cells are skipped.
        foreach (PZGameBlock block in PZGameBoard.Instance.Blocks)
        {
            if (block != null
             && block.gemModifier == GemModifier.Submission
             && block.submissionHighlightTween != null
             )
            {
                block.submissionHighlightTween.Play();
            }
        }

        if (enableAIvsAILogging == true)
        {
            AIvsAIWrestlerStats stats = GetAIvsAIWrestlerStats(player);
            if (stats != null)
            {
                stats.submissionCount++;
            }
        }
    }
        
    /// <summary>
    /// True only for the six listed colours; Rainbow and any other gem type return false.
    /// </summary>
    public static bool IsColoredGem(GemType gemType)
    {
        switch (gemType)
        {
            case GemType.Black:
            case GemType.Red:
            case GemType.Blue:
            case GemType.Green:
            case GemType.Yellow:
            case GemType.Purple:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Clears both swapped-cell slots and moves a P1 turn or move into P1Ability and a P2 AI turn
    /// or move into P2Ability. In any other state the game state is left as is, but the ability is
    /// still recorded as in use.
    /// </summary>
    public void OnStartAbilitySequence(AbilityState abilityState)
    {
        outcomeTrigger = OutcomeTrigger.ability;

        PZGame.Instance.SwappedGridCells[0] = null;
        PZGame.Instance.SwappedGridCells[1] = null;

        switch (mGameState)
        {
            case GameState.P1Turn:
            case GameState.P1PlayingMove:
                SetGameState(GameState.P1Ability);
                break;
            case GameState.P2AI:
            case GameState.P2PlayingMove:
                SetGameState(GameState.P2Ability);
                break;
        }

        usingAbilityState = abilityState;
        usingAbility = true;
    }
    
    /// <summary>
    /// Resets the HUD slot selection to -1 and, when an ability was in use, clears that player's
    /// increased level for the ability's gem type before dropping the reference.
    /// </summary>
    private void OnEndAbilitySequence(int playerIndex)
    {
        Singleton<BattleHudController>.Instance.SelectedSlot = -1;
        if (usingAbilityState != null)
        {
            ClearIncreasedAbilityLevel(playerIndex, usingAbilityState.Item.Form.CType);
            usingAbilityState = null;
        }
        usingAbility = false;
    }

    /// <summary>
    /// Out-of-range coordinates, where GetGridCell gives no cell, do nothing.
    /// </summary>
    public void SpawnRainbowGem(int col, int row)
    {
        PZGameGridCell gridCell = PZGameBoard.Instance.GetGridCell(col, row);
        if (gridCell != null)
        {
            if (gridCell.block != null)
            {
                gridCell.block.DestroyBlock(null, -1, null, PZGameBlock.DestroyType.None, true);
            }

            // if gridCell's block is still null, create a new block
            if (gridCell.block == null)
            {
                PZGameBoard gameBoard = PZGameBoard.Instance;
                // The board-local block offsets are added to the board's world position to get the
                // spawn point.
                float blockX = gameBoard.transform.position.x + gameBoard.GetBlockX(gridCell.gridColumn);
                float blockY = gameBoard.transform.position.y + gameBoard.GetBlockY(gridCell.gridRow);
                PZGameBoard.Instance.SpawnBlock(gridCell.gridColumn, gridCell.gridRow, blockX, blockY, null, GemType.Rainbow, false);

                // tell the game board to re-evaluate all matches.
                PZGame.Instance.SetPuzzleState( PZGame.PuzzleState.DestroyExistingMatches );                     

                // Counted only when a block was actually spawned.
                rainbowGemCount++;
            }     
        }
    }
      	  
    /// <summary>
    /// Does nothing unless the current player is in a submission. A pending extra turn uses up one
    /// count and shows the banner without advancing the submission.
    /// </summary>
    public void OnEndSubmissionTurn()
    {
        if (currentPlayer != null && currentPlayer.inSubmission == true)
        {
            if (extraTurnCount > 0)
            {
                DecrementExtraTurnCount();
                                        
                Singleton<BattleHudController>.Instance.ShowExtraTurnBanner(currentPlayer.Type.IntValue, 1);
            }
            else
            {
                // The remaining submission gems on the board are recounted before any damage is
                // applied.
                currentPlayer.submissionTurnCount++;

                currentPlayer.pinnedGemCount = PZGameBoard.Instance.GetModifiedGemCount(GemModifier.Submission);

                if (IsUsingLadderUI() == true)
                {
                    // In the ladder UI the opponent of the current player is passed to ApplyDamage
                    // with -1, and reaching full HP ends the submission.
                    PlayerState target = (currentPlayer != Players[0]) ? Players[0] : Players[1];
                    ApplyDamage(target, -1, false);

                    if ((int)target.HP >= (int)target.MaxHP)
                    {
                        currentPlayer.inSubmission = false;
                        currentPlayer.pinnedGemCount = 0;
                        Singleton<BattleHudController>.Instance.UpdatePinnedIcon(-12345);
                    }
                }
                else
                {
                    ApplyDamage(currentPlayer, (int)currentPlayer.submissionDamage, false);
                }
                
                // The submission also ends once no Submission gems remain; otherwise, unless the
                // game has ended, the board's countdown submission gems are processed and the
                // count is taken again.
                if ((int)currentPlayer.pinnedGemCount <= 0)
                {
                    currentPlayer.pinnedGemCount = 0;
                    currentPlayer.inSubmission = false;
                    Singleton<BattleHudController>.Instance.UpdatePinnedIcon(-12345);
                }
                else
                {
                    if (CheckForEndGame(currentPlayer.Type.IntValue) == false) // game is NOT over
                    {
                        PZGameBoard.Instance.ProcessCountdownSubmissionGems();
                        currentPlayer.pinnedGemCount = PZGameBoard.Instance.GetModifiedGemCount(GemModifier.Submission);
                        if ((int)currentPlayer.pinnedGemCount <= 0)
                        {                            
                            currentPlayer.pinnedGemCount = 0;
                            currentPlayer.inSubmission = false;
                            Singleton<BattleHudController>.Instance.UpdatePinnedIcon(-12345);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts PlayerAI_SelectGridCell as a coroutine on this component with the given arguments and
    /// returns at once.
    /// </summary>
    public void RunSelectGridCellAI(int playerIndex, int selectionCount, System.Action<PZGameGridCell> callback, System.Action updateCallback, GemType matchGemType)
    {
        StartCoroutine(PlayerAI_SelectGridCell(playerIndex, selectionCount, callback, updateCallback, matchGemType));
    }
}
