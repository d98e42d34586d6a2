/*
 * Runs ability effects on a gem puzzle board and the two-player battle around it, each handler
 * reading its settings from a string-keyed dictionary whose keys are AbilityScriptArgsKey names.
 * Instant effects call PZGameBoard, WPGame, PinMeter or the HUD, then move the puzzle to
 * DestroyExistingMatches unless ShouldChangeGameState rules it out. Choose-style effects store
 * their settings in the static fields, show the help panel or prepare the AI, and arm
 * SelectGridCell. Each tap then goes through a per-effect callback and GridCellSelected, and a
 * confirm step applies the change and drops blocks. A second choose-style effect started before
 * the first confirms overwrites the shared fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityTriggerScript
{
    /// <summary>
    /// Count of gems or cells for the pending effect. Entry methods set it and later callbacks read
    /// it; GenericSubmission_Start also passes it to StartSubmission as the submission gem count.
    /// </summary>
    static int gemCount = 0;
    /// <summary>
    /// Modifier shared by several flows: applied by the modify-style confirmed coroutines, used as
    /// the steal filter in StealGems' choose mode, and handed to StartSubmission as the replacement
    /// modifier. Each entry method that assigns it overwrites what an earlier effect left.
    /// </summary>
    static GemModifier gemModifier;
    /// <summary>
    /// Extra modifier arguments, forwarded unchanged to SetGemModifier or StartSubmission; what
    /// they hold depends on the modifier being applied.
    /// </summary>
    static System.Object gemModifierParam1 = null, gemModifierParam2 = null;
    /// <summary>
    /// Ability state recorded at entry and passed to the SetGemModifier calls made after selection
    /// ends; GenericSubmission's trainer branch also reads its Item.Form.CType.
    /// </summary>
    static AbilityState gemModifierAbilityState = null;
    /// <summary>
    /// Color slot reused by many effects: the required color in the ChooseGemsByColor handlers, the
    /// new color in ChooseGemsAndSwapColor and the area recolors, the steal color, and the
    /// submission recolor, where GemType.None means keep the gem's color.
    /// </summary>
    static GemType gemType = GemType.None;
    /// <summary>
    /// Second color: the color gems are changed to in ChooseGemsByColorAndSwapColor, and scratch
    /// space for the ability's own color in GenericSubmission's trainer branch.
    /// </summary>
    static GemType gemType2 = GemType.None;
    /// <summary>
    /// Area width and height for the area effects. The choose-area callbacks hand them to
    /// AddSelectedArea; the random-area coroutines use them to pick a start cell that keeps the
    /// whole area on the board.
    /// </summary>
    static int areaXSize = 0, areaYSize = 0;
    /// <summary>
    /// Damage handed to StartSubmission; BoostController may change it when the trainer flag is on.
    /// </summary>
    static int submissionDamage = 0;
    /// <summary>
    /// Color a gem must have to take the Submission modifier. GemType.None accepts any color, both
    /// in the selection filter and in the random ModifyRandomGems call.
    /// </summary>
    static GemType replacedGemType = GemType.None;
    /// <summary>
    /// Choose means the owner (or the AI) picks the submission gems; any other value places them at
    /// random through ModifyRandomGems.
    /// </summary>
    static GemSelectionType selectionType;
    /// <summary>
    /// Countdown given to each submission gem as the Submission modifier's first parameter; 0 when
    /// TriggerMinVal5 does not hold an int.
    /// </summary>
    static int submissionGemCountdown = 0;

    /// <summary>
    /// Only asks WPGame to force a tag; the board and the puzzle state are not touched here.
    /// </summary>
    public static void ForceTag(Dictionary<string, System.Object> values)
    {
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        WPGame.Instance.SetForceTag();
    }

    /// <summary>
    /// Swaps val1 random gems through PZGameBoard.SwapRandomGems, passing the TriggerMinVal2 color
    /// second and GemType.None in the last slot; SwapRandomGemsByColor uses the same call with a
    /// color in that last slot.
    /// </summary>
    public static void SwapRandomGems(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemType smallVal2 = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            if (triggerType == ScriptTriggerType.Ability)
            {
                // The count is adjusted only when the trainer flag is on and the trigger is an
                // Ability; trap and countdown runs keep the scripted val1. The boost is keyed on
                // the same color passed to SwapRandomGems.
                val1 = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, smallVal2, GemModifier.None);
            }
        }

        // No puzzle state change follows here, unlike the damage handlers.
        PZGameBoard.Instance.SwapRandomGems(val1, smallVal2, triggerType, GemType.None);
    }

    /// <summary>
    /// Same call as SwapRandomGems, but the second argument is the TriggerMaxVal2 color and the
    /// TriggerMinVal2 color fills the last slot that SwapRandomGems leaves as GemType.None.
    /// </summary>
    public static void SwapRandomGemsByColor(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        GemType gemType = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        GemType gemType2 = (GemType)values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            // The secondary flag is only read inside the trainer branch, so it is needed in the
            // dictionary only when the trainer is on.
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // The boost lookup uses the TriggerMaxVal2 color, the same one passed as the
                // second argument below.
                val1 = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, gemType2, GemModifier.None);
            }
        }

        PZGameBoard.Instance.SwapRandomGems(val1, gemType2, triggerType, gemType);
    }

    /// <summary>
    /// Destroys val1 random gems with no color limit. DestroyNumColorGems differs only in passing a
    /// color and in using ApplyDestroyGemCount instead of ApplyDestroyRandomGemCount for the boost.
    /// </summary>
    public static void DestroyRandomGems(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // This boost is keyed on the ability's own color (Item.Form.CType), so an
                // AbilityState with an Item and Form must be present whenever the trainer is on
                // and the trigger is Ability.
                val1 = BoostController.Instance.ApplyDestroyRandomGemCount(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
            }
        }

        // The owner's player index goes first, then the count, the trigger type, and GemType.None
        // in the color slot.
        PZGameBoard.Instance.DestroyRandomGems(WPGame.Instance.currentAbilityOwner.Type.IntValue, val1, triggerType, GemType.None);
    }

    /// <summary>
    /// Destroys val1 random gems limited to the TriggerMinVal2 color, through the same board call
    /// as DestroyRandomGems.
    /// </summary>
    public static void DestroyNumColorGems(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        GemType gemType = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // Here the boost is keyed on the gem color being destroyed, not on the ability's
                // color as in DestroyRandomGems.
                val1 = BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, gemType, GemModifier.None);
            }
        }

        PZGameBoard.Instance.DestroyRandomGems(WPGame.Instance.currentAbilityOwner.Type.IntValue, val1, triggerType, gemType);
    }

    /// <summary>
    /// Passes the TriggerMinVal1 and TriggerMinVal2 colors straight to SwapGemColor with the
    /// trigger type; there is no count and no boost step.
    /// </summary>
    public static void SwapGemColor(Dictionary<string, System.Object> values)
    {
        GemType largeVal1 = (GemType)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        GemType largeVal2 = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        PZGameBoard.Instance.SwapGemColor(largeVal1, largeVal2, triggerType);
    }

    /// <summary>
    /// Applies a flat val1 damage to the current ability target; no boost step is applied to this
    /// amount.
    /// </summary>
    public static void DealDamage(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityTarget, val1);

        // ShouldChangeGameState returns false for Trap and Countdown triggers, so those runs leave
        // the puzzle state alone; any other trigger sends the board to DestroyExistingMatches to
        // resolve matches left by the effect.
        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Same flow as DealDamage, but the val1 damage lands on the ability's own owner.
    /// </summary>
    public static void DamageSelf(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityOwner, val1);

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Lets the owner pick rows to clear. A human owner sees the help panel in row mode; an AI
    /// owner only has AbilityHelp set up with the count. Both then return to Play and arm
    /// selection, which ends in ChooseRowAndDestroy_ConfirmedCallback.
    /// </summary>
    public static void ChooseRowAndDestroy(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        // The row count is val1 only when TriggerMinVal1 and TriggerMaxVal1 both hold boxed ints;
        // any other type in either falls back to one row. Example: both ints and val1 3 selects 3
        // rows, while a non-int TriggerMinVal1 selects 1 whatever val1 holds.
        int numRows = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? (int)1 : (int)values[AbilityScriptArgsKey.val1.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // ApplyDestroyGemLineCount adjusts a number of lines rather than gems, keyed on
                // the ability's color.
                numRows = BoostController.Instance.ApplyDestroyGemLineCount(WPGame.Instance.currentAbilityOwner.Type, numRows, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
            }
        }

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            // The three trailing booleans follow one pattern across this class: column pickers
            // pass true first, row pickers true second, area pickers true third, and single-gem
            // pickers all false.
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, numRows, ChooseRowAndDestroy_ConfirmedCallback, false, true, false);
        }
        else
        {
            // AI owners get no panel; AbilityHelp still receives the number of selections to make.
            AbilityHelp.Instance.SetupForAI(numRows);
        }

        // The puzzle is set back to Play before SelectGridCell arms the selection for either kind
        // of owner.
        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(numRows, ChooseRowAndDestroy_SelectGridCellCallback);
    }

    /// <summary>
    /// Lets the owner pick single gems to destroy. The count goes into the static gemCount rather
    /// than a local, since the confirm step runs later.
    /// </summary>
    public static void ChooseGemsAndDestroy(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        gemCount = (int)values[AbilityScriptArgsKey.val1.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // Boosted by destroy count keyed on the ability's color, so the AbilityState must
                // carry an Item and Form here.
                gemCount = BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.currentAbilityOwner.Type, gemCount, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
            }
        }

        // A count of zero or less skips selection entirely; WaitAndDropBlocks runs instead so the
        // board still settles and play moves on.
        if (gemCount > 0)
        {
            if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, gemCount, ChooseGemsAndDestroy_ConfirmedCallback, false, false, false);
            }
            else
            {
                AbilityHelp.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            // The extra update callback lets the board be reshuffled if it empties while the
            // selection is open.
            SelectGridCell(gemCount, ChooseGemsAndDestroy_SelectGridCellCallback, ChooseGemsAndDestroy_UpdateCallback);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Applies a modifier to val1 random gems with no color limit; the modifier's two parameters
    /// come from TriggerMinVal3 and TriggerMaxVal3.
    /// </summary>
    public static void ModifyRandomGems(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        System.Object modifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        System.Object modifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // This boost is keyed on the modifier, with GemType.None as the color.
                val1 = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, GemType.None, modifier);
            }
        }

        // GemType.None in both color slots sets no color limit. The final Action slot, which
        // GenericSubmission fills with GenericSubmission_Start, is null here, so nothing runs
        // after the gems are modified.
        PZGameBoard.Instance.ModifyRandomGems(WPGame.Instance.currentAbilityOwner.Type.IntValue, val1, modifier, modifierParam1, modifierParam2, abilityState, false, GemType.None, GemType.None, true, (System.Action)null);
    }

    /// <summary>
    /// Like ModifyRandomGems but limited to the TriggerMinVal2 color; the modifier moves to
    /// TriggerMaxVal2 to make room for it.
    /// </summary>
    public static void ModifyRandomGemsByColor(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()];
        System.Object modifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        System.Object modifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // Keyed on both the color and the modifier.
                val1 = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, color, modifier);
            }
        }

        // The color goes in the first of the two color slots, the same slot GenericSubmission uses
        // for its required color.
        PZGameBoard.Instance.ModifyRandomGems(WPGame.Instance.currentAbilityOwner.Type.IntValue, val1, modifier, modifierParam1, modifierParam2, abilityState, false, color, GemType.None, true, (System.Action)null);
    }

    /// <summary>
    /// Replaces sourceModifier with a new modifier on val1 random gems, through the
    /// ModifyRandomGems overload that takes a source modifier instead of the two color slots.
    /// </summary>
    public static void ModifyRandomGemsByModifier(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemModifier sourceModifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()];
        System.Object modifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        System.Object modifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // The boost looks at the new modifier, not the source one.
                val1 = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, GemType.None, modifier);
            }
        }

        PZGameBoard.Instance.ModifyRandomGems(WPGame.Instance.currentAbilityOwner.Type.IntValue, val1, modifier, modifierParam1, modifierParam2, abilityState, sourceModifier, false, true, (System.Action)null);
    }

    /// <summary>
    /// Choose-and-modify: count, modifier, its parameters and the ability state all go into the
    /// static fields, because ChooseGemsAndModify_ConfirmedCoroutine reads them only after the
    /// selection ends.
    /// </summary>
    public static void ChooseGemsAndModify(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        gemCount = (int)values[AbilityScriptArgsKey.val1.ToString()];
        gemModifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        gemModifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        gemModifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        gemModifierAbilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // Boosted by modifier with no color, matching ModifyRandomGems.
                gemCount = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, gemCount, IsSecondary, GemType.None, gemModifier);
            }
        }

        // A zero or negative count skips selection and only drops blocks.
        if (gemCount > 0)
        {
            if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, gemCount, ChooseGemsAndModify_ConfirmedCallback, false, false, false);
            }
            else
            {
                AbilityHelp.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            // No update callback is passed, so an emptied board is not reshuffled during this
            // selection.
            SelectGridCell(gemCount, ChooseGemsAndModify_SelectGridCellCallback);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Lets the owner pick gems to recolor to the TriggerMinVal2 color. The selection callback
    /// refuses any gem already that color, so every pick is a real change.
    /// </summary>
    public static void ChooseGemsAndSwapColor(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        gemCount = (int)values[AbilityScriptArgsKey.val1.ToString()];
        gemType = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                gemCount = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, gemCount, IsSecondary, gemType, GemModifier.None);
            }
        }

        // A zero or negative count skips selection and only drops blocks.
        if (gemCount > 0)
        {
            if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, gemCount, ChooseGemsAndSwapColor_ConfirmedCallback, false, false, false);
            }
            else
            {
                AbilityHelp.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            SelectGridCell(gemCount, ChooseGemsAndSwapColor_SelectGridCellCallback);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Tells whether GenericSubmission has anything to act on. It returns false when there is no
    /// board or no Blocks collection.
    /// </summary>
    public static bool CanUseGenericSubmission(Dictionary<string, System.Object> values)
    {
        if (PZGameBoard.Instance == null)
        {
            return false;
        }

        if (PZGameBoard.Instance.Blocks != null)
        {
            // The replaced color is read only once the board has blocks, so the dictionary needs
            // TriggerMaxVal3 only then.
            GemType replacedType = (GemType)values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
            foreach (PZGameBlock block in PZGameBoard.Instance.Blocks)
            {
                if (block != null)
                {
                    // True on the first non-null block that already carries Submission, or whose
                    // color equals replacedType, or at once when replacedType is GemType.None.
                    // Example: with replacedType set to a color no block has and no Submission
                    // gems, the loop finishes and false is returned.
                    if (block.GetGemModifier() == GemModifier.Submission || replacedType == GemType.None || replacedType == block.gemType)
                    {
                        return true;
                    }
                }
            }
        }

        // Reached when Blocks is null or no non-null block qualifies.
        return false;
    }

    /// <summary>
    /// Starts a submission. Damage, gem count, both colors, selection type, countdown and ability
    /// state go into the static fields and the replacement modifier is settled; then gems are
    /// marked at random or chosen, and both paths end in GenericSubmission_Start.
    /// </summary>
    public static void GenericSubmission(Dictionary<string, System.Object> values)
    {
        submissionDamage = (int)values[AbilityScriptArgsKey.val1.ToString()];
        gemCount = (int)values[AbilityScriptArgsKey.val2.ToString()];
        gemType = (GemType)values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        replacedGemType = (GemType)values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        selectionType = (GemSelectionType)values[AbilityScriptArgsKey.TriggerMinVal4.ToString()];
        // val5 is read only when TriggerMinVal5 holds a boxed int; otherwise the countdown stays
        // 0.
        submissionGemCountdown = (values[AbilityScriptArgsKey.TriggerMinVal5.ToString()].GetType() == typeof(int)) ? (int)values[AbilityScriptArgsKey.val5.ToString()] : 0;
        gemModifierAbilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            // gemType2 is reset first, so a color left by an earlier effect is not used when the
            // ability has no Item or Form.
            gemType2 = GemType.None;
            if (gemModifierAbilityState != null && gemModifierAbilityState.Item != null && gemModifierAbilityState.Item.Form != null)
            {
                gemType2 = gemModifierAbilityState.Item.Form.CType;
            }
            // Damage and countdown are both adjusted, keyed on the ability's color; unlike most
            // handlers this is not limited to Ability triggers.
            submissionDamage = BoostController.Instance.ApplySubmissionDamage(WPGame.Instance.currentAbilityOwner.Type, submissionDamage, gemType2);
            submissionGemCountdown = BoostController.Instance.ApplySubmissionTurn(WPGame.Instance.currentAbilityOwner.Type, submissionGemCountdown, gemType2);
        }

        // TriggerMaxVal4 counts as a replacement modifier when it holds a boxed GemModifier, or a
        // boxed GemType equal to GemType.None. Any other value falls back to the MiscParams
        // defaults for the modifier and both of its parameters.
        bool hasReplacementModifier = (values[AbilityScriptArgsKey.TriggerMaxVal4.ToString()].GetType() == typeof(GemModifier)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal4.ToString()].GetType() == typeof(GemType) && (GemType)values[AbilityScriptArgsKey.TriggerMaxVal4.ToString()] == GemType.None);
        gemModifier = hasReplacementModifier ? (GemModifier)values[AbilityScriptArgsKey.TriggerMaxVal4.ToString()] : MiscParams.GenericSubmissionDefaultReplacementGemModifier;
        gemModifierParam1 = hasReplacementModifier ? values[AbilityScriptArgsKey.TriggerMinVal6.ToString()] : MiscParams.GenericSubmissionDefaultReplacementGemModifierParam1;
        gemModifierParam2 = hasReplacementModifier ? values[AbilityScriptArgsKey.TriggerMaxVal6.ToString()] : MiscParams.GenericSubmissionDefaultReplacementGemModifierParam2;

        // A zero or negative count skips both paths and only drops blocks, so StartSubmission is
        // not reached.
        if (gemCount > 0)
        {
            if (selectionType != GemSelectionType.Choose)
            {
                // Random placement: ModifyRandomGems puts the Submission modifier, with the
                // countdown as its first parameter, on gemCount gems. replacedGemType fills the
                // first color slot and gemType the second, and GenericSubmission_Start is the
                // Action run afterward.
                PZGameBoard.Instance.ModifyRandomGems(WPGame.Instance.currentAbilityOwner.Type.IntValue, gemCount, GemModifier.Submission, submissionGemCountdown, null, gemModifierAbilityState, false, replacedGemType, gemType, false, GenericSubmission_Start);
            }
            else
            {
                // Name and instructions are only needed for the choose path, so they are read here
                // rather than at the top.
                string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
                string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];

                if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
                {
                    BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, gemCount, GenericSubmission_ConfirmedCallback, false, false, false);
                }
                else
                {
                    AbilityHelp.Instance.SetupForAI(gemCount);
                }

                PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
                // The selection callback screens out gems that are already Submission or of the
                // wrong color.
                SelectGridCell(gemCount, GenericSubmission_SelectGridCellCallback);
            }
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Finishes a submission from the static fields, so it must run only after GenericSubmission
    /// has stored them. The outcome trigger is set to finisher before StartSubmission; blocks drop,
    /// and the help panel is hidden only for the user.
    /// </summary>
    static void GenericSubmission_Start()
    {
        WPGame.Instance.outcomeTrigger = WPGame.OutcomeTrigger.finisher;
        WPGame.Instance.StartSubmission(WPGame.Instance.currentAbilityTarget, submissionDamage, gemCount, gemType, replacedGemType, selectionType, gemModifier, gemModifierParam1, gemModifierParam2);
        PZGame.Instance.WaitAndDropBlocks();

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }
    }

    /// <summary>
    /// Row-select version of the modify flow: modifier, parameters and ability state are stored
    /// statically for ChooseRowAndModify_ConfirmedCoroutine.
    /// </summary>
    public static void ChooseRowAndModify(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        // Same count rule as ChooseRowAndDestroy: both TriggerMinVal1 and TriggerMaxVal1 must be
        // ints for val1 to be used, else one row.
        int numRows = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val1.ToString()];
        gemModifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        gemModifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        gemModifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        gemModifierAbilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // Uses gemModifierAbilityState, just assigned from the same dictionary, for the
                // ability's color.
                numRows = BoostController.Instance.ApplyModGemLineCount(WPGame.Instance.currentAbilityOwner.Type, numRows, IsSecondary, gemModifierAbilityState.Item.Form.CType, gemModifier);
            }
        }

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            // Row mode flag (second) is set on the panel.
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, numRows, ChooseRowAndModify_ConfirmedCallback, false, true, false);
        }
        else
        {
            AbilityHelp.Instance.SetupForAI(numRows);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(numRows, ChooseRowAndModify_SelectGridCellCallback);
    }

    /// <summary>
    /// Column-select version of the modify flow; the column count and boost follow the row version.
    /// </summary>
    public static void ChooseColumnAndModify(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        // Both TriggerMinVal1 and TriggerMaxVal1 must hold ints for val1 to be the column count;
        // otherwise one column.
        int numColumns = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val1.ToString()];
        gemModifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        gemModifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        gemModifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        gemModifierAbilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // The same line-count boost as rows is used for columns.
                numColumns = BoostController.Instance.ApplyModGemLineCount(WPGame.Instance.currentAbilityOwner.Type, numColumns, IsSecondary, gemModifierAbilityState.Item.Form.CType, gemModifier);
            }
        }

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            // Column mode flag (first) is set on the panel.
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, numColumns, ChooseColumnAndModify_ConfirmedCallback, true, false, false);
        }
        else
        {
            AbilityHelp.Instance.SetupForAI(numColumns);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(numColumns, ChooseColumnAndModify_SelectGridCellCallback);
    }

    /// <summary>
    /// Applies the modifier to every gem of the TriggerMinVal1 color in one board call, with no
    /// selection, stamp effect, boost or puzzle state change.
    /// </summary>
    public static void ModifyAllGemsOfColor(Dictionary<string, System.Object> values)
    {
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        System.Object modifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        System.Object modifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;

        PZGameBoard.Instance.ModifyAllGemsOfColor(WPGame.Instance.currentAbilityOwner.Type.IntValue, color, modifier, modifierParam1, modifierParam2, abilityState);
    }

    /// <summary>
    /// Replaces sourceModifier with the new modifier on every gem carrying it, in one board call
    /// with no boost or state change.
    /// </summary>
    public static void ModifyAllGemsByModifier(Dictionary<string, System.Object> values)
    {
        GemModifier sourceModifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        System.Object modifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        System.Object modifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;

        PZGameBoard.Instance.ModifyAllGemsByModifier(WPGame.Instance.currentAbilityOwner.Type.IntValue, sourceModifier, modifier, modifierParam1, modifierParam2, abilityState);
    }

    /// <summary>
    /// Passes the count, the TriggerMinVal2 modifier and the trigger type to DestroyModifiedGems.
    /// </summary>
    public static void DestroyModifiedGems(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // Boosted by destroy count keyed on the modifier, with no color.
                val1 = BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, GemType.None, modifier);
            }
        }

        PZGameBoard.Instance.DestroyModifiedGems(val1, modifier, triggerType);
    }

    /// <summary>
    /// Lets the owner pick gems that carry any modifier and destroy them; the selection callback
    /// refuses unmodified gems.
    /// </summary>
    public static void ChooseModifiedGemAndDestroy(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        gemCount = (int)values[AbilityScriptArgsKey.val1.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // Boost keyed on the ability's color, so abilityState must have an Item and Form
                // here.
                gemCount = BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.currentAbilityOwner.Type, gemCount, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
            }
        }

        // Selection opens only with a positive count and a positive
        // GetModifiedGemCount(GemModifier.None, -1); otherwise blocks drop at once.
        if (gemCount > 0 && PZGameBoard.Instance.GetModifiedGemCount(GemModifier.None, -1) > 0)
        {
            if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, gemCount, ChooseModifiedGemAndDestroy_ConfirmedCallback, false, false, false);
            }
            else
            {
                AbilityHelp.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            SelectGridCell(gemCount, ChooseModifiedGemAndDestroy_SelectGridCellCallback);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Recolors gems that carry the TriggerMinVal2 modifier to the TriggerMaxVal2 color.
    /// </summary>
    public static void SwapModifiedGemColor(Dictionary<string, System.Object> values)
    {
        // -1 is passed on as the count unless TriggerMinVal1 and TriggerMaxVal1 both hold ints;
        // only then is val1 read and possibly boosted.
        int swapCount = -1;
        if (values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() == typeof(int) &&
            values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() == typeof(int))
        {
            GemType newColor = (GemType)values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()];
            swapCount = (int)values[AbilityScriptArgsKey.val1.ToString()];
            AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
            ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

            // Dev Trainer
            if (UIManager.Instance.DevTrainer_Active == true)
            {
                bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
                if (triggerType == ScriptTriggerType.Ability)
                {
                    // The boost is keyed on the new color.
                    swapCount = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, swapCount, IsSecondary, newColor, GemModifier.None);
                }
            }
        }

        // Modifier and new color are read again from the dictionary, so they are present on the -1
        // path too.
        PZGameBoard.Instance.SwapModifiedGemColor((GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()], (GemType)values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()], swapCount);
    }

    /// <summary>
    /// Lets the owner pick columns to clear; it mirrors ChooseRowAndDestroy with column mode and
    /// column indexes.
    /// </summary>
    public static void ChooseColumnAndDestroy(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        // Count rule: TriggerMinVal1 and TriggerMaxVal1 must both be ints for val1 to be used,
        // else one column.
        int numColumns = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val1.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            // The ability state is read only inside the trainer branch, since nothing else here
            // uses it.
            AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                numColumns = BoostController.Instance.ApplyDestroyGemLineCount(WPGame.Instance.currentAbilityOwner.Type, numColumns, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
            }
        }

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, numColumns, ChooseColumnAndDestroy_ConfirmedCallback, true, false, false);
        }
        else
        {
            AbilityHelp.Instance.SetupForAI(numColumns);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(numColumns, ChooseColumnAndDestroy_SelectGridCellCallback);
    }

    /// <summary>
    /// Damage is the modified gem count times the target's stat for statColor times percent / 100,
    /// truncated to int. Example: 4 gems, stat 25, percent 50 gives 4 × 25 × 50 × 0.01 = 50; 3
    /// gems, stat 7.5, percent 30 gives 6.75, applied as 6.
    /// </summary>
    public static void MultipliedDamageBasedOnModifiers(Dictionary<string, System.Object> values)
    {
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        GemType statColor = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        int percent = (int)values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()];

        // -1 is passed where DoDamageBasedOnGemCountOfMod passes the owner's index.
        int modifiedGemCount = PZGameBoard.Instance.GetModifiedGemCount(modifier, -1);
        // The stat comes from the target, not from the ability owner.
        float stat = WPGame.Instance.currentAbilityTarget.GetStatForGemType(statColor);
        int damage = (int)(modifiedGemCount * stat * percent * 0.01f);

        WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityTarget, damage);

        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Destroys the single row whose index is val1, with no selection, boost or state change.
    /// </summary>
    public static void DestroyRowIndex(Dictionary<string, System.Object> values)
    {
        PZGameBoard.Instance.DestroyGemsInRows(new int[] { (int)values[AbilityScriptArgsKey.val1.ToString()] });
    }

    /// <summary>
    /// Destroys the single column whose index is val1, with no selection, boost or state change.
    /// </summary>
    public static void DestroyColumnIndex(Dictionary<string, System.Object> values)
    {
        PZGameBoard.Instance.DestroyGemsInColumns(new int[] { (int)values[AbilityScriptArgsKey.val1.ToString()] });
    }

    /// <summary>
    /// Applies the modifier to every gem in the row whose index is val1.
    /// </summary>
    public static void ModifyRowIndex(Dictionary<string, System.Object> values)
    {
        int rowIndex = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        System.Object modifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        System.Object modifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;

        PZGameBoard.Instance.ModifyGemsInRow(WPGame.Instance.currentAbilityOwner.Type.IntValue, rowIndex, modifier, modifierParam1, modifierParam2, abilityState);
    }

    /// <summary>
    /// Applies the modifier to every gem in the column whose index is val1.
    /// </summary>
    public static void ModifyColumnIndex(Dictionary<string, System.Object> values)
    {
        int columnIndex = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        System.Object modifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        System.Object modifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;

        PZGameBoard.Instance.ModifyGemsInColumn(WPGame.Instance.currentAbilityOwner.Type.IntValue, columnIndex, modifier, modifierParam1, modifierParam2, abilityState);
    }

    /// <summary>
    /// Applies the modifier to the last numRows rows of the grid.
    /// </summary>
    public static void ModifyBottomRows(Dictionary<string, System.Object> values)
    {
        int numRows = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        System.Object modifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        System.Object modifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            // This boost is applied for any trigger type, not only Ability.
            numRows = BoostController.Instance.ApplyModGemLineCount(WPGame.Instance.currentAbilityOwner.Type, numRows, IsSecondary, abilityState.Item.Form.CType, modifier);
        }

        PZGameBoard board = PZGameBoard.Instance;
        // The start row is gridHeight - numRows and numRows rows are covered from there. Example:
        // gridHeight 7 and numRows 2 start at row 5 and cover rows 5 and 6.
        board.ModifyGemsInRows(WPGame.Instance.currentAbilityOwner.Type.IntValue, board.gridHeight - numRows, numRows, modifier, modifierParam1, modifierParam2, abilityState);
    }

    /// <summary>
    /// Match reaction: when the triggering GemMatch holds enough gems of a color, one random gem
    /// receives the modifier.
    /// </summary>
    public static void AddModifierOnMatch(Dictionary<string, System.Object> values)
    {
        int requiredGemCount = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()];
        System.Object modifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        System.Object modifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        // The match is expected under the GemMatch key, so this handler suits match-triggered
        // runs.
        GemMatch gemMatch = (GemMatch)values[AbilityScriptArgsKey.GemMatch.ToString()];

        // Counts gems of the TriggerMinVal2 color in the match, with no modifier filter. Example:
        // requiredGemCount 4 passes with 5 such gems and fails with 3.
        int matchedGemCount = gemMatch.GetGemCount(color, GemModifier.None, -1);
        if (matchedGemCount >= requiredGemCount)
        {
            // Exactly one gem is modified per qualifying match. This call passes true in the flag
            // slot where the other random-modify calls pass false.
            PZGameBoard.Instance.ModifyRandomGems(WPGame.Instance.currentAbilityOwner.Type.IntValue, 1, modifier, modifierParam1, modifierParam2, abilityState, true, GemType.None, GemType.None, true, (System.Action)null);
        }
    }

    /// <summary>
    /// Forces a pin on the opponent through the pin meter.
    /// </summary>
    public static void GenericPin(Dictionary<string, System.Object> values)
    {
        WPGame game = WPGame.Instance;
        PlayerState opponent = game.OpponentPlayer;
        // An opponent already pinned or in submission gets no new pin; the method returns at once.
        if (opponent.pinned || opponent.inSubmission)
        {
            return;
        }

        // Without the pin meter no pin is forced, but blocks still drop.
        if (game.IsUsingPinMeter() == true)
        {
            // The outcome trigger is set to finisher before the pin is forced.
            WPGame.Instance.outcomeTrigger = WPGame.OutcomeTrigger.finisher;
            PinMeter.Instance.ForcePin(opponent.Type.IntValue);
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Damages the target by val1 and the owner by val2, target first, then one state change.
    /// </summary>
    public static void DoDamageToBoth(Dictionary<string, System.Object> values)
    {
        int targetDamage = (int)values[AbilityScriptArgsKey.val1.ToString()];
        int selfDamage = (int)values[AbilityScriptArgsKey.val2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityTarget, targetDamage);
        WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityOwner, selfDamage);

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Damage is the per-gem val1 times the number of gems with the TriggerMinVal2 modifier counted
    /// for the owner's index.
    /// </summary>
    public static void DoDamageBasedOnGemCountOfMod(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        int ownerPlayerIndex = WPGame.Instance.currentAbilityOwner.Type.IntValue;
        // The owner's index narrows the count here, where MultipliedDamageBasedOnModifiers passes
        // -1.
        int modifiedGemCount = PZGameBoard.Instance.GetModifiedGemCount(modifier, ownerPlayerIndex);

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // The boost changes the per-gem value before the multiply.
                val1 = BoostController.Instance.ApplyGemDamage(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, GemType.None, modifier);
            }
        }

        // Example: val1 5 and 3 such gems deal 15; with no such gems the damage is 0.
        int damage = val1 * modifiedGemCount;
        WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityTarget, damage);

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Damage is val1 per gem of the TriggerMinVal2 color on the board.
    /// </summary>
    public static void DoDamageBasedOnGemCountOfColor(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        // Counted with MatchAll color matching across all players (-1).
        int colorGemCount = PZGameBoard.Instance.GetBlockCount(color, PZGameBlock.BlockColorMatchType.MatchAll, true, -1);

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                val1 = BoostController.Instance.ApplyGemDamage(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, color, GemModifier.None);
            }
        }

        // Example: val1 4 with 6 matching gems deals 24.
        int damage = val1 * colorGemCount;
        WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityTarget, damage);

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Randomizes the whole board in one call; nothing else follows here.
    /// </summary>
    public static void ReshuffleGemBoard(Dictionary<string, System.Object> values)
    {
        PZGameBoard.Instance.RandomizeBlocks();
    }

    /// <summary>
    /// Runs the area shuffle in a coroutine on WPGame, with the area size from TriggerMinVal1 and
    /// TriggerMaxVal1; ShuffleRandomArea is the val1/val2 version.
    /// </summary>
    public static void ShuffleGemBoardGrid(Dictionary<string, System.Object> values)
    {
        WPGame.Instance.StartCoroutine(ShuffleRandomAreaCoroutine(values));
    }

    /// <summary>
    /// Picks a random top-left cell that keeps the whole area on the board, then shuffles it.
    /// </summary>
    static IEnumerator ShuffleRandomAreaCoroutine(Dictionary<string, System.Object> values)
    {
        int areaWidth = (int)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        int areaHeight = (int)values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()];
        // UnityEngine.Random.Range with int bounds excludes the upper bound, so the start column
        // runs from 0 to gridWidth - areaWidth. Example: gridWidth 8 and areaWidth 3 give starts
        // 0..5, the last covering columns 5..7.
        int areaStartCol = UnityEngine.Random.Range(0, PZGameBoard.Instance.gridWidth - areaWidth + 1);
        int areaStartRow = UnityEngine.Random.Range(0, PZGameBoard.Instance.gridHeight - areaHeight + 1);

        // Blocks drop only after the shuffle has finished. This overload plays no stamp effect and
        // passes true as the last ShuffleCoroutine flag, where the others pass false.
        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            PZGameBoard.Instance.ShuffleCoroutine(null, areaStartCol, areaStartRow, areaWidth, areaHeight, false, false, true)
        );

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Plays the stamp sequence aimed at the abilities, then FillAbilityCallback runs and casts its
    /// parameter back to this values dictionary.
    /// </summary>
    public static void FillAbility(Dictionary<string, System.Object> values)
    {
        BattleHudController.Instance.StampEffectSequenceForNonBoardTargets(values, FillAbilityCallback, StampTargetEnum.Ability, 0);
    }

    public static void FillAbilityCallback(System.Object _params)
    {
        Dictionary<string, System.Object> values = (Dictionary<string, System.Object>)_params;
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Walks the player at index 0 and adds val1 to each non-null ability of the TriggerMinVal2
        // color; other colors are untouched.
        PlayerState player = WPGame.Instance.Players[0];
        int abilityCount = player.AbilitySet.Count;
        for (int i = 0; i < abilityCount; i++)
        {
            AbilityState ability = player.AbilitySet[i];
            if (ability != null && ability.Item.Form.CType == color)
            {
                BattleHudController.Instance.FillAbilityMeter(ability, val1, false, color, false);
            }
        }

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Same stamp-then-callback pattern as FillAbility, ending in DepleteAbilityCallback.
    /// </summary>
    public static void DepleteAbility(Dictionary<string, System.Object> values)
    {
        BattleHudController.Instance.StampEffectSequenceForNonBoardTargets(values, DepleteAbilityCallback, StampTargetEnum.Ability, 0);
    }

    public static void DepleteAbilityCallback(System.Object _params)
    {
        Dictionary<string, System.Object> values = (Dictionary<string, System.Object>)_params;
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Walks the player at index 1 and removes val1 from each non-null ability of the
        // TriggerMinVal2 color by passing -val1.
        PlayerState player = WPGame.Instance.Players[1];
        int abilityCount = player.AbilitySet.Count;
        for (int i = 0; i < abilityCount; i++)
        {
            AbilityState ability = player.AbilitySet[i];
            if (ability != null && ability.Item.Form.CType == color)
            {
                BattleHudController.Instance.FillAbilityMeter(ability, -val1, false, color, false);
            }
        }

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Passes the steal target and the owner's index to _CanUseStealGems.
    /// </summary>
    public static bool CanUseStealGems(Dictionary<string, System.Object> values)
    {
        System.Object val2 = values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        int ownerPlayerIndex = WPGame.Instance.currentAbilityOwner.Type.IntValue;
        return _CanUseStealGems(val2, ownerPlayerIndex);
    }

    /// <summary>
    /// Returns true whatever the inputs.
    /// </summary>
    static bool _CanUseStealGems(System.Object val2, int ownerPlayerIndex)
    {
        return true;
    }

    /// <summary>
    /// Takes gems from the other player, chosen by color or by modifier, either at random or
    /// through a choose round.
    /// </summary>
    public static void StealGems(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        // The target is boxed: a GemType steals by color and a GemModifier by modifier.
        System.Object stealTarget = values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        // Selection defaults to Random whenever TriggerMinVal3 is not a boxed GemSelectionType.
        GemSelectionType stealSelectionType = (values[AbilityScriptArgsKey.TriggerMinVal3.ToString()].GetType() != typeof(GemSelectionType)) ?
            GemSelectionType.Random : (GemSelectionType)values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            // Only a GemModifier target is boosted; a color target keeps val1.
            if (stealTarget.GetType() == typeof(GemModifier) && triggerType == ScriptTriggerType.Ability)
            {
                // The boxed target is turned into a GemModifier by parsing its own name, which
                // yields the same enum value.
                GemModifier stealModifier = (GemModifier)Enum.Parse(typeof(GemModifier), stealTarget.ToString());
                val1 = BoostController.Instance.ApplyStealGem(WPGame.Instance.currentAbilityOwner.Type, val1, stealModifier, IsSecondary);
            }
        }

        // The boxed type of stealTarget picks the StealRandomGems overload; a target of any other
        // type does nothing on this path.
        if (stealSelectionType == GemSelectionType.Random)
        {
            if (stealTarget.GetType() == typeof(GemType))
            {
                PZGameBoard.Instance.StealRandomGems(WPGame.Instance.currentAbilityOwner.Type.IntValue, val1, (GemType)stealTarget, triggerType);
            }
            else if (stealTarget.GetType() == typeof(GemModifier))
            {
                PZGameBoard.Instance.StealRandomGems(WPGame.Instance.currentAbilityOwner.Type.IntValue, val1, (GemModifier)stealTarget, triggerType);
            }
        }
        else if (stealSelectionType == GemSelectionType.Choose)
        {
            string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
            string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
            // Choose mode stores the count and exactly one of color or modifier; the other is set
            // to None. With gemModifier None the filter matches by color, and gemType None there
            // accepts any color.
            gemCount = val1;

            if (stealTarget.GetType() == typeof(GemType))
            {
                gemType = (GemType)stealTarget;
                gemModifier = GemModifier.None;
            }
            else if (stealTarget.GetType() == typeof(GemModifier))
            {
                gemType = GemType.None;
                gemModifier = (GemModifier)stealTarget;
            }

            // A zero or negative count skips selection and only drops blocks.
            if (gemCount > 0)
            {
                if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
                {
                    BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, gemCount, StealGems_ConfirmedCallback, false, false, false);
                }
                else
                {
                    AbilityHelp.Instance.SetupForAI(gemCount);
                }

                PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
                SelectGridCell(gemCount, StealGems_SelectGridCellCallback);
            }
            else
            {
                PZGame.Instance.WaitAndDropBlocks();
            }
        }
    }

    /// <summary>
    /// Damages the target and heals the owner by the amount.
    /// </summary>
    public static void StealHealth(Dictionary<string, System.Object> values)
    {
        int damage = (int)values[AbilityScriptArgsKey.val1.ToString()];
        int stealAmount = (int)values[AbilityScriptArgsKey.val2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true && triggerType == ScriptTriggerType.Ability)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            stealAmount = BoostController.Instance.ApplyStealHealth(WPGame.Instance.currentAbilityOwner.Type, stealAmount, IsSecondary);
            // With the trainer on for an Ability trigger, the boosted steal amount also replaces
            // the damage, so val1 is not used.
            damage = stealAmount;
        }

        // ApplyDamage returns the damage actually dealt, used below as the heal outside survival
        // matches.
        int damageDealt = WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityTarget, damage);
        // Survival matches heal by the requested damage; others heal by what was dealt. Example:
        // damage 30 against a target that takes only 12 heals 30 in survival and 12 otherwise.
        if (WPGame.Instance.isSurvivalMatch == true)
        {
            // A negative amount passed to ApplyDamage is how this class heals, the same form Heal
            // uses.
            WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityOwner, -damage, false, false, true, false, GemType.None, AbilityType.None);
        }
        else
        {
            WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityOwner, -damageDealt, false, false, true, false, GemType.None, AbilityType.None);
        }

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Heals the owner by val1 through a negative ApplyDamage.
    /// </summary>
    public static void Heal(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // The heal boost is keyed only on the owner and the secondary flag.
                val1 = BoostController.Instance.ApplyHeal(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary);
            }
        }

        WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityOwner, -val1);

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Adds bleed to the target with val1, val2 and val3 in that order.
    /// </summary>
    public static void ChanceToCauseBleed(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        int val2 = (int)values[AbilityScriptArgsKey.val2.ToString()];
        int val3 = (int)values[AbilityScriptArgsKey.val3.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // Only val2 can be boosted; val1 and val3 stay as scripted.
                val2 = BoostController.Instance.ApplyBleed(WPGame.Instance.currentAbilityOwner.Type, val2, IsSecondary);
            }
        }

        WPGame.Instance.currentAbilityTarget.AddBleed(val1, val2, val3);

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Ends a pin or submission on the owner and restores health.
    /// </summary>
    public static void KickoutAndGainHealth(Dictionary<string, System.Object> values)
    {
        // The pin gem count clear is scheduled before anything else, whether or not a pin is
        // broken.
        WPGame.Instance.ScheduleClearPinGemCount();
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];

        // Pin handling needs the pin meter and no ladder UI; otherwise no health is gained either.
        if (WPGame.Instance.IsUsingLadderUI() == false && WPGame.Instance.IsUsingPinMeter() == true)
        {
            // A pinned owner has the pin broken; an owner in submission has the flag cleared and
            // the meter centered. In both cases val1 health is restored, and an owner in neither
            // state gains nothing.
            if (WPGame.Instance.currentAbilityOwner.pinned)
            {
                WPGame.Instance.BreakPin(WPGame.Instance.currentAbilityOwner);
                WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityOwner, -val1);
            }
            else if (WPGame.Instance.currentAbilityOwner.inSubmission)
            {
                WPGame.Instance.currentAbilityOwner.inSubmission = false;
                PinMeter.Instance.Center(true);
                WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityOwner, -val1);
            }
        }

        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Schedules the pin gem count clear, then plays the stamp on the pin meter before
    /// KickoutAndMovePinBarByNotchCallback runs.
    /// </summary>
    public static void KickoutAndMovePinBarByNotch(Dictionary<string, System.Object> values)
    {
        WPGame.Instance.ScheduleClearPinGemCount();
        BattleHudController.Instance.StampEffectSequenceForNonBoardTargets(values, KickoutAndMovePinBarByNotchCallback, StampTargetEnum.PinMeter, 0);
    }

    public static void KickoutAndMovePinBarByNotchCallback(System.Object _params)
    {
        // The clear is scheduled again when the callback runs.
        WPGame.Instance.ScheduleClearPinGemCount();
        Dictionary<string, System.Object> values = (Dictionary<string, System.Object>)_params;
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];

        if (WPGame.Instance.IsUsingLadderUI() == false && WPGame.Instance.IsUsingPinMeter() == true)
        {
            // Player index 0 moves the meter by +val1 notches and any other index by -val1.
            // Example: val1 2 from index 1 moves the meter by -2.
            int direction = (WPGame.Instance.currentAbilityOwner.Type.IntValue != 0) ? -1 : 1;
            // The meter moves only when a pin is broken or a submission ended; an owner in neither
            // state leaves it in place.
            if (WPGame.Instance.currentAbilityOwner.pinned)
            {
                WPGame.Instance.BreakPin(WPGame.Instance.currentAbilityOwner);
                PinMeter.Instance.IncrementNotchIndex(val1 * direction, true, false);
            }
            else if (WPGame.Instance.currentAbilityOwner.inSubmission)
            {
                WPGame.Instance.currentAbilityOwner.inSubmission = false;
                PinMeter.Instance.IncrementNotchIndex(val1 * direction, true, false);
            }
        }

        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Adds val2 to the countdown gems of the AffectedPlayer in TriggerMinVal1; DecreaseCountdown
    /// passes -val2 through the same call.
    /// </summary>
    public static void IncreaseCountdown(Dictionary<string, System.Object> values)
    {
        GemModifierData.AffectedPlayer affectedPlayer = (GemModifierData.AffectedPlayer)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        int val2 = (int)values[AbilityScriptArgsKey.val2.ToString()];
        PZGameBoard.Instance.AddToCountdownGems(affectedPlayer, val2, true);
    }

    public static void DecreaseCountdown(Dictionary<string, System.Object> values)
    {
        GemModifierData.AffectedPlayer affectedPlayer = (GemModifierData.AffectedPlayer)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        int val2 = (int)values[AbilityScriptArgsKey.val2.ToString()];
        PZGameBoard.Instance.AddToCountdownGems(affectedPlayer, -val2, true);
    }

    /// <summary>
    /// Both checks share CanUseIncDecCountdown.
    /// </summary>
    public static bool CanUseIncreaseCountdown(Dictionary<string, System.Object> values)
    {
        return CanUseIncDecCountdown(values);
    }

    public static bool CanUseDecreaseCountdown(Dictionary<string, System.Object> values)
    {
        return CanUseIncDecCountdown(values);
    }

    /// <summary>
    /// Returns true whatever the dictionary holds.
    /// </summary>
    static bool CanUseIncDecCountdown(Dictionary<string, System.Object> values)
    {
        return true;
    }

    /// <summary>
    /// Destroys a random area of val1 by val2 gems.
    /// </summary>
    public static void DestroyRandomArea(Dictionary<string, System.Object> values)
    {
        int xSize = (int)values[AbilityScriptArgsKey.val1.ToString()];
        int ySize = (int)values[AbilityScriptArgsKey.val2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true && triggerType == ScriptTriggerType.Ability)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            // Each side is boosted separately with the same call. Example: if each side gains one,
            // a 2 × 3 area becomes 3 × 4.
            xSize = BoostController.Instance.ApplyDestroyGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, xSize, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
            ySize = BoostController.Instance.ApplyDestroyGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, ySize, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
        }

        PZGameBoard.Instance.DestroyRandomArea(xSize, ySize, triggerType);
    }

    /// <summary>
    /// Stamps the pin meter, then MovePinBarByNotchCallback moves it.
    /// </summary>
    public static void MovePinBarByNotch(Dictionary<string, System.Object> values)
    {
        BattleHudController.Instance.StampEffectSequenceForNonBoardTargets(values, MovePinBarByNotchCallback, StampTargetEnum.PinMeter, 0);
    }

    public static void MovePinBarByNotchCallback(System.Object _params)
    {
        Dictionary<string, System.Object> values = (Dictionary<string, System.Object>)_params;
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Unlike the kickout version, no pin is broken and the ladder UI is not checked; only the
        // pin meter must be in use.
        if (WPGame.Instance.IsUsingPinMeter() == true)
        {
            // Index 0 moves by +val1 notches and any other index by -val1.
            PinMeter.Instance.IncrementNotchIndex(val1 * ((WPGame.Instance.currentAbilityOwner.Type.IntValue != 0) ? -1 : 1), true, false);
        }

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Raises the level of the owner's abilities of the TriggerMinVal1 color by val2.
    /// </summary>
    public static void IncreaseOwnAbilityLevel(Dictionary<string, System.Object> values)
    {
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        int val2 = (int)values[AbilityScriptArgsKey.val2.ToString()];

        // Index 0 is used unless the owner is the Opponent, which gives 1.
        int playerIndex = 0;
        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.Opponent)
        {
            playerIndex = 1;
        }
        WPGame.Instance.IncreaseAbilityLevel(playerIndex, color, val2);

        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Lowers the other player's ability levels by passing -val2 to IncreaseAbilityLevel.
    /// </summary>
    public static void DecreaseTheirAbilityLevel(Dictionary<string, System.Object> values)
    {
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        int val2 = (int)values[AbilityScriptArgsKey.val2.ToString()];

        // The other player is index 1 unless the owner is the Opponent, which gives 0.
        int playerIndex = 1;
        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.Opponent)
        {
            playerIndex = 0;
        }
        WPGame.Instance.IncreaseAbilityLevel(playerIndex, color, -val2);

        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Runs in a coroutine so the stamp on the pin counter finishes before the bonus is recorded.
    /// </summary>
    public static void IncreaseDamageWhilePinned(Dictionary<string, System.Object> values)
    {
        WPGame.Instance.StartCoroutine(IncreaseDamageWhilePinned_Coroutine(values));
    }

    static IEnumerator IncreaseDamageWhilePinned_Coroutine(Dictionary<string, System.Object> values)
    {
        // SpawnPinnedDamageModifier is the callback of this stamp sequence.
        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                values,
                new Action<System.Object>(BattleHudController.Instance.SpawnPinnedDamageModifier),
                StampTargetEnum.PinCount,
                0
            )
        );

        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        int playerIndex = 0;
        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.Opponent)
        {
            playerIndex = 1;
        }
        // The bonus is recorded for the owner's index after the stamp has finished.
        WPGame.Instance.IncreaseDamageWhilePinned(playerIndex, val1);

        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Takes ability fill of a color from the other player and gives it to the owner, with a flying
    /// effect between trays.
    /// </summary>
    public static void StealMPByColor(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];

        // The target is the player opposite the owner: index 0 when the owner is the Opponent, 1
        // otherwise.
        int targetPlayerIndex = (WPGame.Instance.currentAbilityOwner.Type == PlayerType.Opponent) ? 0 : 1;
        PlayerState targetPlayer = WPGame.Instance.Players[targetPlayerIndex];
        int abilityCount = targetPlayer.AbilitySet.Count;
        bool hasFilledAbility = false;
        for (int i = 0; i < abilityCount; i++)
        {
            AbilityState ability = targetPlayer.AbilitySet[i];
            // The stamp plays only if some target ability of the color has fill to take; otherwise
            // only the state change is made.
            if (ability != null && ability.Item.Form.CType == color && ability.CostFilled > 0)
            {
                hasFilledAbility = true;
                break;
            }
        }

        if (hasFilledAbility == true)
        {
            // val1 is passed as the stamp's last argument, where FillAbility and DepleteAbility
            // pass 0.
            BattleHudController.Instance.StampEffectSequenceForNonBoardTargets(values, StealMPByColorCallback, StampTargetEnum.Ability, val1);
        }
        else
        {
            ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];
            if (ShouldChangeGameState(triggerType) == true)
            {
                PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
            }
        }
    }

    /// <summary>
    /// Drains each target ability of the color by val1 and flies what was taken to the owner's
    /// abilities of the same color.
    /// </summary>
    public static void StealMPByColorCallback(System.Object _params)
    {
        Dictionary<string, System.Object> values = (Dictionary<string, System.Object>)_params;
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        int targetPlayerIndex = (WPGame.Instance.currentAbilityOwner.Type == PlayerType.Opponent) ? 0 : 1;
        PlayerState targetPlayer = WPGame.Instance.Players[targetPlayerIndex];
        int targetAbilityCount = targetPlayer.AbilitySet.Count;
        for (int i = 0; i < targetAbilityCount; i++)
        {
            AbilityState targetAbility = targetPlayer.AbilitySet[i];
            if (targetAbility != null && targetAbility.Item.Form.CType == color)
            {
                // FillAbilityMeter with -val1 returns a signed change; negating it gives the
                // amount treated as taken, and nothing is given when that is zero or less.
                int actualAmount = -BattleHudController.Instance.FillAbilityMeter(targetAbility, -val1, false, color, false);
                if (actualAmount > 0)
                {
                    // The owner index mirrors the target index: 0 unless the owner is the
                    // Opponent.
                    int ownerPlayerIndex = (WPGame.Instance.currentAbilityOwner.Type != PlayerType.Opponent) ? 0 : 1;
                    PlayerState ownerPlayer = WPGame.Instance.Players[ownerPlayerIndex];
                    int ownerAbilityCount = ownerPlayer.AbilitySet.Count;
                    // Every owner ability of the color receives the full taken amount, so two
                    // matching owner abilities each gain it.
                    for (int j = 0; j < ownerAbilityCount; j++)
                    {
                        AbilityState ownerAbility = ownerPlayer.AbilitySet[j];
                        if (ownerAbility != null && ownerAbility.Item.Form.CType == color)
                        {
                            // A new dictionary per flight carries the ability, amount and color to
                            // FlyFXDoneCallback.
                            Dictionary<string, System.Object> flyParams = new Dictionary<string, System.Object>();
                            flyParams["ability"] = ownerAbility;
                            flyParams["actualAmount"] = actualAmount;
                            flyParams["color"] = color;

                            BattleHudController hud = BattleHudController.Instance;
                            // Tiles are looked up with the same indexes as the AbilitySet entries:
                            // i on the target's tray and j on the owner's.
                            AbilityFillTileScript fromTile = hud.AbilityTrays[targetPlayerIndex].TileScripts[i];
                            AbilityFillTileScript toTile = hud.AbilityTrays[ownerPlayerIndex].TileScripts[j];

                            // Low-end devices skip the flying effect and credit the meter at once
                            // through the same done callback.
                            if (KFFLODManager.IsLowEndDevice() == true)
                            {
                                FlyFXDoneCallback(ownerPlayer, flyParams, toTile.transform);
                            }
                            else
                            {
                                hud.GenericFlyFX(ownerPlayer, fromTile.transform.position, toTile.transform, color, FlyFXDoneCallback, flyParams, hud.AttackFlyFXPrefab);
                            }
                        }
                    }
                }
            }
        }

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Runs when the flying effect reaches the owner's tile, or at once on low-end devices, and
    /// adds the stored amount to the stored ability.
    /// </summary>
    static void FlyFXDoneCallback(PlayerState player, System.Object _param, Transform target)
    {
        Dictionary<string, System.Object> flyParams = _param as Dictionary<string, System.Object>;
        AbilityState ability = flyParams["ability"] as AbilityState;
        int actualAmount = (int)flyParams["actualAmount"];
        GemType color = (GemType)flyParams["color"];

        BattleHudController.Instance.FillAbilityMeter(ability, actualAmount, false, color, false);
    }

    /// <summary>
    /// Changes ability fill of the TriggerMinVal2 color by mpAmount and, only if some ability
    /// changed, gives the owner a damage boost for the TriggerMaxVal2 color lasting boostTurns.
    /// </summary>
    public static void ChangeMPByColorForDamageBoost(Dictionary<string, System.Object> values)
    {
        int mpAmount = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemType mpColor = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        GemType boostColor = (GemType)values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()];
        int boostAmount = (int)values[AbilityScriptArgsKey.val3.ToString()];
        int boostTurns = (int)values[AbilityScriptArgsKey.val4.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        bool mpChanged = false;
        if (mpAmount > 0)
        {
            int playerIndex = (WPGame.Instance.currentAbilityOwner.Type == PlayerType.Opponent) ? 0 : 1;
            PlayerState player = WPGame.Instance.Players[playerIndex];
            int abilityCount = player.AbilitySet.Count;
            for (int i = 0; i < abilityCount; i++)
            {
                AbilityState ability = player.AbilitySet[i];
                // Positive amounts skip meters already at GetMaxFillAmount.
                if (ability != null && ability.Item.Form.CType == mpColor && ability.CostFilled < ability.GetMaxFillAmount())
                {
                    BattleHudController.Instance.FillAbilityMeter(ability, mpAmount, false, mpColor, false);
                    mpChanged = true;
                }
            }
        }
        else if (mpAmount < 0)
        {
            int playerIndex = (WPGame.Instance.currentAbilityOwner.Type != PlayerType.Opponent) ? 0 : 1;
            PlayerState player = WPGame.Instance.Players[playerIndex];
            int abilityCount = player.AbilitySet.Count;
            for (int i = 0; i < abilityCount; i++)
            {
                AbilityState ability = player.AbilitySet[i];
                // Negative amounts only touch meters holding at least the full amount. Example:
                // mpAmount -5 skips a meter at 3 and drains one at 8.
                if (ability != null && ability.Item.Form.CType == mpColor && ability.CostFilled >= -mpAmount)
                {
                    BattleHudController.Instance.FillAbilityMeter(ability, mpAmount, false, mpColor, false);
                    mpChanged = true;
                }
            }
        }

        // A zero mpAmount, or no meter qualifying, gives no boost.
        if (mpChanged == true)
        {
            WPGame.Instance.currentAbilityOwner.AddDamageBoost(boostColor, boostAmount, boostTurns);
        }

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Same fill rules as ChangeMPByColorForDamageBoost, but the reward is a heal repeated over
    /// turns.
    /// </summary>
    public static void ChangeMPByColorForHeal(Dictionary<string, System.Object> values)
    {
        int mpAmount = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemType mpColor = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        int healAmount = (int)values[AbilityScriptArgsKey.val3.ToString()];
        int healTurns = (int)values[AbilityScriptArgsKey.val4.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        bool mpChanged = false;
        if (mpAmount > 0)
        {
            int playerIndex = (WPGame.Instance.currentAbilityOwner.Type == PlayerType.Opponent) ? 0 : 1;
            PlayerState player = WPGame.Instance.Players[playerIndex];
            int abilityCount = player.AbilitySet.Count;
            for (int i = 0; i < abilityCount; i++)
            {
                AbilityState ability = player.AbilitySet[i];
                if (ability != null && ability.Item.Form.CType == mpColor && ability.CostFilled < ability.GetMaxFillAmount())
                {
                    BattleHudController.Instance.FillAbilityMeter(ability, mpAmount, false, mpColor, false);
                    mpChanged = true;
                }
            }
        }
        else if (mpAmount < 0)
        {
            int playerIndex = (WPGame.Instance.currentAbilityOwner.Type != PlayerType.Opponent) ? 0 : 1;
            PlayerState player = WPGame.Instance.Players[playerIndex];
            int abilityCount = player.AbilitySet.Count;
            for (int i = 0; i < abilityCount; i++)
            {
                AbilityState ability = player.AbilitySet[i];
                if (ability != null && ability.Item.Form.CType == mpColor && ability.CostFilled >= -mpAmount)
                {
                    BattleHudController.Instance.FillAbilityMeter(ability, mpAmount, false, mpColor, false);
                    mpChanged = true;
                }
            }
        }

        if (mpChanged == true)
        {
            // The heal repeats through a recurring effect named ChangeMPByColorForHeal, lasting
            // healTurns with healAmount as its parameter.
            WPGame.Instance.currentAbilityOwner.AddRecurringEffect(WPGame.Instance.currentAbilityState, healTurns, ChangeMPByColorForHealCallback, healAmount, "ChangeMPByColorForHeal", false, true);
        }

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Recurring callback: heals the current ability owner by the stored amount and returns true.
    /// </summary>
    static bool ChangeMPByColorForHealCallback(System.Object param)
    {
        int healAmount = (int)param;
        WPGame.Instance.ApplyDamage(WPGame.Instance.currentAbilityOwner, -healAmount);
        return true;
    }

    /// <summary>
    /// Adds val1 fill to every non-null ability of the owner whose color is TriggerMinVal2.
    /// </summary>
    public static void GenerateColorMP(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        PlayerState owner = WPGame.Instance.currentAbilityOwner;
        int abilityCount = owner.AbilitySet.Count;
        for (int i = 0; i < abilityCount; i++)
        {
            AbilityState ability = owner.AbilitySet[i];
            if (ability != null && ability.Item.Form.CType == color)
            {
                BattleHudController.Instance.FillAbilityMeter(ability, val1, false, color, false);
            }
        }

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Changes the switch counter of the owner or target, and when it changes, adds fill to the
    /// owner's abilities of the TriggerMinVal4 color.
    /// </summary>
    public static void ChangeTagCounterChargeMPByColor(Dictionary<string, System.Object> values)
    {
        GemModifierData.AffectedPlayer affectedPlayer = (GemModifierData.AffectedPlayer)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        int counterChange = (int)values[AbilityScriptArgsKey.val2.ToString()];
        int mpAmount = (int)values[AbilityScriptArgsKey.val3.ToString()];
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal4.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // AffectedPlayer.Owner picks the owner; any other value picks the target.
        PlayerState player = (affectedPlayer != GemModifierData.AffectedPlayer.Owner) ? WPGame.Instance.currentAbilityTarget : WPGame.Instance.currentAbilityOwner;
        int switchCounter = WPGame.Instance.GetSwitchCounter(player.Type.IntValue);
        // A positive change always applies; a negative one only while the counter is above zero,
        // and a zero change never does. Example: counter 0 with change -1 leaves the counter alone
        // and gives no fill.
        if (counterChange > 0 || (counterChange < 0 && switchCounter > 0))
        {
            WPGame.Instance.AddSwitchCounter(player.Type.IntValue, counterChange);

            // The fill always goes to the owner's abilities, even when the counter changed was the
            // target's.
            PlayerState owner = WPGame.Instance.currentAbilityOwner;
            int abilityCount = owner.AbilitySet.Count;
            for (int i = 0; i < abilityCount; i++)
            {
                AbilityState ability = owner.AbilitySet[i];
                if (ability != null && ability.Item.Form.CType == color)
                {
                    BattleHudController.Instance.FillAbilityMeter(ability, mpAmount, false, color, false);
                }
            }
        }

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Adds val1 to the pin meter's freeze counter; the meter itself does not move here.
    /// </summary>
    public static void StopPinBarMovement(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        PinMeter.Instance.AddFreezeCounter(val1);

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Adds val2 to the gem counter for the TriggerMinVal1 modifier.
    /// </summary>
    public static void ChangeModStrength(Dictionary<string, System.Object> values)
    {
        GemModifier modifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        int val2 = (int)values[AbilityScriptArgsKey.val2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Positive val2 picks the owner, negative the target, and 0 gives -1. Example: val2 -2
        // passes the target's index with -2.
        int playerIndex = (val2 > 0) ? WPGame.Instance.currentAbilityOwner.Type.IntValue :
            ((val2 < 0) ? WPGame.Instance.currentAbilityTarget.Type.IntValue : -1);
        PZGameBoard.Instance.AddToGemCounter(playerIndex, modifier, val2, true);

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Lets the owner pick an area and apply a modifier to every gem in it; the sizes and modifier
    /// settings are stored statically for the callbacks.
    /// </summary>
    public static void ChooseAreaAndModify(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        // Width comes from val1 only when TriggerMinVal1 and TriggerMaxVal1 are both ints, else 1;
        // height follows the same rule with the Val2 keys.
        areaXSize = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val1.ToString()];
        areaYSize = ((values[AbilityScriptArgsKey.TriggerMinVal2.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val2.ToString()];
        // An area pick is a single tap; AddSelectedArea expands it to the stored size.
        int selectCount = 1;
        gemModifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        gemModifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal4.ToString()];
        gemModifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal4.ToString()];
        gemModifierAbilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true && triggerType == ScriptTriggerType.Ability)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            // Both sides are boosted with the same call, keyed on the ability's color and the
            // modifier.
            areaXSize = BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, areaXSize, IsSecondary, gemModifierAbilityState.Item.Form.CType, gemModifier);
            areaYSize = BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, areaYSize, IsSecondary, gemModifierAbilityState.Item.Form.CType, gemModifier);
        }

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            // A count of 1 is shown, with the area flag (third) set.
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, 1, ChooseAreaAndModify_ConfirmedCallback, false, false, true);
        }
        else
        {
            AbilityHelp.Instance.SetupForAI(selectCount);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(selectCount, ChooseAreaAndModify_SelectGridCellCallback);
    }

    /// <summary>
    /// Lets the owner pick an area and destroy every gem in it; sizes are stored statically for the
    /// callbacks.
    /// </summary>
    public static void ChooseAreaAndDestroy(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        // Same size rule as the other area pickers: int Min and Max keys give val1 and val2,
        // otherwise 1 by 1.
        areaXSize = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val1.ToString()];
        areaYSize = ((values[AbilityScriptArgsKey.TriggerMinVal2.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val2.ToString()];
        int selectCount = 1;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true && triggerType == ScriptTriggerType.Ability)
        {
            AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            // Sizes are boosted with the destroy-area rule, keyed on the ability's color.
            areaXSize = BoostController.Instance.ApplyDestroyGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, areaXSize, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
            areaYSize = BoostController.Instance.ApplyDestroyGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, areaYSize, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
        }

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, 1, ChooseAreaAndDestroy_ConfirmedCallback, false, false, true);
        }
        else
        {
            AbilityHelp.Instance.SetupForAI(selectCount);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(selectCount, ChooseAreaAndDestroy_SelectGridCellCallback);
    }

    /// <summary>
    /// Lets the owner pick an area and recolor every gem in it to the TriggerMinVal3 color.
    /// </summary>
    public static void ChooseAreaAndSwapColor(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        areaXSize = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val1.ToString()];
        areaYSize = ((values[AbilityScriptArgsKey.TriggerMinVal2.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val2.ToString()];
        int selectCount = 1;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true && triggerType == ScriptTriggerType.Ability)
        {
            AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            // Sizes use the modify-area boost with GemModifier.None.
            areaXSize = BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, areaXSize, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
            areaYSize = BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, areaYSize, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
        }

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, 1, ChooseAreaAndSwapColor_ConfirmedCallback, false, false, true);
        }
        else
        {
            AbilityHelp.Instance.SetupForAI(selectCount);
        }

        // The new color is stored after the panel is set up but before selection is armed, so it
        // is in place when the confirmed coroutine reads it.
        gemType = (GemType)values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(selectCount, ChooseAreaAndSwapColor_SelectGridCellCallback);
    }

    /// <summary>
    /// Lets the owner pick an area and shuffle it; this picker has no boost step.
    /// </summary>
    public static void ChooseAreaAndShuffle(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        areaXSize = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val1.ToString()];
        areaYSize = ((values[AbilityScriptArgsKey.TriggerMinVal2.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val2.ToString()];
        int selectCount = 1;

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, 1, ChooseAreaAndShuffle_ConfirmedCallback, false, false, true);
        }
        else
        {
            AbilityHelp.Instance.SetupForAI(selectCount);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(selectCount, ChooseAreaAndShuffle_SelectGridCellCallback);
    }

    /// <summary>
    /// Applies a modifier to every gem in a random val1 by val2 area; all settings go into the
    /// static fields read by the coroutine.
    /// </summary>
    public static void ModifyRandomArea(Dictionary<string, System.Object> values)
    {
        areaXSize = (int)values[AbilityScriptArgsKey.val1.ToString()];
        areaYSize = (int)values[AbilityScriptArgsKey.val2.ToString()];
        gemModifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        gemModifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal4.ToString()];
        gemModifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal4.ToString()];
        gemModifierAbilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true && triggerType == ScriptTriggerType.Ability)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            areaXSize = BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, areaXSize, IsSecondary, gemModifierAbilityState.Item.Form.CType, gemModifier);
            areaYSize = BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, areaYSize, IsSecondary, gemModifierAbilityState.Item.Form.CType, gemModifier);
        }

        // The coroutine reads the sizes and modifier from the static fields, so nothing is passed
        // to it.
        WPGame.Instance.StartCoroutine(ModifyRandomAreaCoroutine());
    }

    static IEnumerator ModifyRandomAreaCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        // The start column is drawn from gridWidth - areaXSize + 1 choices and the start row from
        // gridHeight - areaYSize + 1, so the whole area fits. Example: 8 columns and width 3 offer
        // 6 start columns.
        int col = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridWidth - areaXSize + 1);
        int row = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridHeight - areaYSize + 1);
        for (int y = 0; y < areaYSize; y++)
        {
            for (int x = 0; x < areaXSize; x++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(col + x, row + y);
                // Only cells holding a block are collected, so the list can be shorter than width
                // × height.
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        // The stamp plays only when this modifier is visible to the owner.
        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
        {
            yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
                BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                    selectedGridCells,
                    forceDestroy: false,
                    forceDisable: false,
                    isShuffle: false
                )
            );
        }

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                // When SetGemModifier returns false and the modifier is visible, the match FX
                // plays on that cell; stamps on the block are removed either way.
                if (PZGameBoard.Instance.SetGemModifier(WPGame.Instance.currentAbilityOwner.Type.IntValue, gc, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState) == false &&
                    GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
                {
                    BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                }

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Recolors every gem in a random val1 by val2 area to the TriggerMinVal3 color.
    /// </summary>
    public static void SwapColorRandomArea(Dictionary<string, System.Object> values)
    {
        areaXSize = (int)values[AbilityScriptArgsKey.val1.ToString()];
        areaYSize = (int)values[AbilityScriptArgsKey.val2.ToString()];
        gemType = (GemType)values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true && triggerType == ScriptTriggerType.Ability)
        {
            AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            areaXSize = BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, areaXSize, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
            areaYSize = BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.currentAbilityOwner.Type, areaYSize, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
        }

        WPGame.Instance.StartCoroutine(SwapColorRandomAreaCoroutine());
    }

    static IEnumerator SwapColorRandomAreaCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        // Start cells are chosen the same way as in ModifyRandomAreaCoroutine, leaving room for
        // the whole area.
        int col = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridWidth - areaXSize + 1);
        int row = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridHeight - areaYSize + 1);
        for (int y = 0; y < areaYSize; y++)
        {
            for (int x = 0; x < areaXSize; x++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(col + x, row + y);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        // Unlike the modify version, the stamp always plays here.
        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                // The recolor happens after the stamp effect; then the stamps are removed and the
                // match FX spawns.
                gc.block.ChangeGemType(gemType);

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);

                BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Shuffles a random val1 by val2 area. Unlike ShuffleGemBoardGrid, it uses LORNETIARandom,
    /// stamps the cells first, and passes false as the last ShuffleCoroutine flag.
    /// </summary>
    public static void ShuffleRandomArea(Dictionary<string, System.Object> values)
    {
        areaXSize = (int)values[AbilityScriptArgsKey.val1.ToString()];
        areaYSize = (int)values[AbilityScriptArgsKey.val2.ToString()];
        WPGame.Instance.StartCoroutine(ShuffleRandomAreaCoroutine());
    }

    static IEnumerator ShuffleRandomAreaCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        int col = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridWidth - areaXSize + 1);
        int row = LORNETIARandom.GetRandomIndex(PZGameBoard.Instance.gridHeight - areaYSize + 1);
        for (int y = 0; y < areaYSize; y++)
        {
            for (int x = 0; x < areaXSize; x++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(col + x, row + y);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            // Stamps are cleared before the shuffle moves the blocks.
            if (gc != null && gc.block != null)
            {
                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        // Blocks drop only after the shuffle coroutine has finished.
        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            PZGameBoard.Instance.ShuffleCoroutine(null, col, row, areaXSize, areaYSize, false, false, false)
        );

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Lets the owner pick gems of one color to destroy.
    /// </summary>
    public static void ChooseGemsByColorAndDestroy(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        gemCount = (int)values[AbilityScriptArgsKey.val1.ToString()];
        gemType = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true && triggerType == ScriptTriggerType.Ability)
        {
            AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            gemCount = BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.currentAbilityOwner.Type, gemCount, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
        }

        // Selection opens only with a positive count and at least one gem of the color under
        // MatchAll; otherwise blocks drop at once.
        if (gemCount > 0 && PZGameBoard.Instance.GetBlockCount(gemType, PZGameBlock.BlockColorMatchType.MatchAll, true, -1) > 0)
        {
            if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, gemCount, ChooseGemsByColorAndDestroy_ConfirmedCallback, false, false, false);
            }
            else
            {
                AbilityHelp.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            // The color goes to SelectGridCell, which passes it on only on the CPU path; for a
            // human owner the selection callback applies the color filter.
            SelectGridCell(gemCount, ChooseGemsByColorAndDestroy_SelectGridCellCallback, ChooseGemsByColorAndDestroy_UpdateCallback, gemType);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Lets the owner pick gems of one color and apply a modifier to them; it reuses
    /// ChooseGemsByColorAndDestroy_UpdateCallback for the empty-board reshuffle.
    /// </summary>
    public static void ChooseGemsByColorAndModify(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        gemCount = (int)values[AbilityScriptArgsKey.val1.ToString()];
        gemType = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        gemModifier = (GemModifier)values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()];
        gemModifierParam1 = values[AbilityScriptArgsKey.TriggerMinVal3.ToString()];
        gemModifierParam2 = values[AbilityScriptArgsKey.TriggerMaxVal3.ToString()];
        gemModifierAbilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                // This boost is keyed on the modifier with GemType.None, not on the filter color.
                gemCount = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, gemCount, IsSecondary, GemType.None, gemModifier);
            }
        }

        // Needs a positive count and at least one gem of the filter color.
        if (gemCount > 0 && PZGameBoard.Instance.GetBlockCount(gemType, PZGameBlock.BlockColorMatchType.MatchAll, true, -1) > 0)
        {
            if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, gemCount, ChooseGemsByColorAndModify_ConfirmedCallback, false, false, false);
            }
            else
            {
                AbilityHelp.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            SelectGridCell(gemCount, ChooseGemsByColorAndModify_SelectGridCellCallback, ChooseGemsByColorAndDestroy_UpdateCallback, gemType);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Lets the owner pick gems of the TriggerMinVal2 color and change them to the TriggerMaxVal2
    /// color.
    /// </summary>
    public static void ChooseGemsByColorAndSwapColor(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        gemCount = (int)values[AbilityScriptArgsKey.val1.ToString()];
        gemType = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        gemType2 = (GemType)values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            if (triggerType == ScriptTriggerType.Ability)
            {
                AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
                // Keyed on the new color.
                gemCount = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, gemCount, IsSecondary, gemType2, GemModifier.None);
            }
        }

        // The board must hold at least one gem of the filter color for selection to open.
        if (gemCount > 0 && PZGameBoard.Instance.GetBlockCount(gemType, PZGameBlock.BlockColorMatchType.MatchAll, true, -1) > 0)
        {
            if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
            {
                BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, gemCount, ChooseGemsByColorAndSwapColor_ConfirmedCallback, false, false, false);
            }
            else
            {
                AbilityHelp.Instance.SetupForAI(gemCount);
            }

            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
            SelectGridCell(gemCount, ChooseGemsByColorAndSwapColor_SelectGridCellCallback, ChooseGemsByColorAndDestroy_UpdateCallback, gemType);
        }
        else
        {
            PZGame.Instance.WaitAndDropBlocks();
        }
    }

    /// <summary>
    /// Adds or extends a recurring turn-skip effect.
    /// </summary>
    public static void SkipNumberOfTurns(Dictionary<string, System.Object> values)
    {
        GemModifierData.AffectedPlayer affectedPlayer = (GemModifierData.AffectedPlayer)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        int turns = (int)values[AbilityScriptArgsKey.val2.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Zero or negative turns add nothing; only the state change follows.
        if (turns > 0)
        {
            PlayerState player = (affectedPlayer != GemModifierData.AffectedPlayer.Owner) ? WPGame.Instance.currentAbilityOwner : WPGame.Instance.currentAbilityTarget;
            // An existing effect is found by its callback and extended. Example: 2 turns left plus
            // 3 gives 5; with none found, a new effect of turns length is added.
            PlayerState.RecurringEffectInfo effect = player.FindRecurringEffect(SkipNumberOfTurnsCallback);
            if (effect != null)
            {
                effect.turnsLeft = (int)effect.turnsLeft + turns;
            }
            else
            {
                player.AddRecurringEffect(WPGame.Instance.currentAbilityState, turns, SkipNumberOfTurnsCallback, null, "SkipNumberOfTurns", true, false);
            }
        }

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Recurring check: returns false while the owner is pinned, in submission or taking an extra
    /// turn, and true otherwise.
    /// </summary>
    public static bool SkipNumberOfTurnsCallback(System.Object param)
    {
        return !WPGame.Instance.currentAbilityOwner.pinned && !WPGame.Instance.currentAbilityOwner.inSubmission && !WPGame.Instance.takingExtraTurn;
    }

    /// <summary>
    /// Picks val1 distinct random rows and shuffles each of them.
    /// </summary>
    public static void RandomShuffleRow(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> selectedRows = new List<int>();
        List<int> availableRows = new List<int>();
        PZGameBoard board = PZGameBoard.Instance;

        for (int i = 0; i < board.gridHeight; i++)
        {
            availableRows.Add(i);
        }

        // Rows are drawn without repeats by removing each pick from availableRows, and the loop
        // stops early when they run out. Example: gridHeight 6 and val1 8 pick all 6.
        for (int i = 0; i < val1 && availableRows.Count > 0; i++)
        {
            int randomIndex = LORNETIARandom.GetRandomIndex(availableRows.Count);
            int rowIndex = availableRows[randomIndex];
            selectedRows.Add(rowIndex);
            availableRows.RemoveAt(randomIndex);
            for (int j = 0; j < board.gridWidth; j++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(j, rowIndex);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        // The cells with blocks in the chosen rows get the stamp; the row indexes drive the
        // shuffle.
        WPGame.Instance.StartCoroutine(ShuffleRowsCoroutine(selectedGridCells, selectedRows));
    }

    /// <summary>
    /// Stamps the given cells, clears the stamps, then shuffles the given rows; the choose version
    /// reuses it.
    /// </summary>
    static IEnumerator ShuffleRowsCoroutine(List<PZGameGridCell> selectedGridCells, List<int> rows)
    {
        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGameBoard board = PZGameBoard.Instance;
        List<Coroutine> enumerators = new List<Coroutine>();
        // One shuffle coroutine per row is started before any is awaited, so the rows shuffle at
        // the same time.
        for (int i = 0; i < rows.Count; i++)
        {
            int rowIndex = rows[i];
            enumerators.Add(BattleHudAbilityEffectsController.Instance.StartCoroutine(board.ShuffleCoroutine(null, 0, rowIndex, -1, 1, false, false, false)));
        }

        // Yielding on each Coroutine in turn waits until all have finished before blocks drop.
        for (int i = 0; i < enumerators.Count; i++)
        {
            if (enumerators[i] != null)
            {
                yield return enumerators[i];
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Column counterpart of RandomShuffleRow: val1 distinct random columns are shuffled.
    /// </summary>
    public static void RandomShuffleColumn(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> selectedColumns = new List<int>();
        List<int> availableColumns = new List<int>();
        PZGameBoard board = PZGameBoard.Instance;

        for (int i = 0; i < board.gridWidth; i++)
        {
            availableColumns.Add(i);
        }

        // Columns are drawn without repeats, stopping early when none remain. Example: gridWidth 7
        // and val1 2 pick two different columns.
        for (int i = 0; i < val1 && availableColumns.Count > 0; i++)
        {
            int randomIndex = LORNETIARandom.GetRandomIndex(availableColumns.Count);
            int columnIndex = availableColumns[randomIndex];
            selectedColumns.Add(columnIndex);
            availableColumns.RemoveAt(randomIndex);
            for (int j = 0; j < board.gridHeight; j++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(columnIndex, j);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        WPGame.Instance.StartCoroutine(ShuffleColumnsCoroutine(selectedGridCells, selectedColumns));
    }

    /// <summary>
    /// Column counterpart of ShuffleRowsCoroutine, also reused by the choose version.
    /// </summary>
    static IEnumerator ShuffleColumnsCoroutine(List<PZGameGridCell> selectedGridCells, List<int> columns)
    {
        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGameBoard board = PZGameBoard.Instance;
        List<Coroutine> enumerators = new List<Coroutine>();
        // All column shuffles start before any is awaited, then each is waited on before blocks
        // drop.
        for (int i = 0; i < columns.Count; i++)
        {
            int columnIndex = columns[i];
            enumerators.Add(BattleHudAbilityEffectsController.Instance.StartCoroutine(board.ShuffleCoroutine(null, columnIndex, 0, 1, -1, false, false, false)));
        }

        for (int i = 0; i < enumerators.Count; i++)
        {
            if (enumerators[i] != null)
            {
                yield return enumerators[i];
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Lets the owner pick rows to shuffle; no boost step is applied to the count.
    /// </summary>
    public static void ChooseShuffleRow(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        // Both TriggerMinVal1 and TriggerMaxVal1 must be ints for val1 to be the row count, else
        // one row.
        int numRows = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val1.ToString()];

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, numRows, ChooseShuffleRow_ConfirmedCallback, false, true, false);
        }
        else
        {
            AbilityHelp.Instance.SetupForAI(numRows);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(numRows, ChooseShuffleRow_SelectGridCellCallback);
    }

    /// <summary>
    /// Lets the owner pick columns to shuffle; no boost step is applied.
    /// </summary>
    public static void ChooseShuffleColumn(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        int numColumns = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val1.ToString()];

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, numColumns, ChooseShuffleColumn_ConfirmedCallback, true, false, false);
        }
        else
        {
            AbilityHelp.Instance.SetupForAI(numColumns);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(numColumns, ChooseShuffleColumn_SelectGridCellCallback);
    }

    /// <summary>
    /// Picks val1 distinct random rows and swaps their contents.
    /// </summary>
    public static void RandomSwapRow(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> selectedRows = new List<int>();
        List<int> availableRows = new List<int>();
        PZGameBoard board = PZGameBoard.Instance;

        for (int i = 0; i < board.gridHeight; i++)
        {
            availableRows.Add(i);
        }

        // Rows are drawn without repeats, stopping early when none remain.
        for (int i = 0; i < val1 && availableRows.Count > 0; i++)
        {
            int randomIndex = LORNETIARandom.GetRandomIndex(availableRows.Count);
            int rowIndex = availableRows[randomIndex];
            selectedRows.Add(rowIndex);
            availableRows.RemoveAt(randomIndex);
            for (int j = 0; j < board.gridWidth; j++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(j, rowIndex);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        WPGame.Instance.StartCoroutine(SwapRowsCoroutine(selectedGridCells, selectedRows));
    }

    /// <summary>
    /// Stamps the given cells, clears the stamps, swaps rows pairwise, waits for movement to end,
    /// then drops blocks.
    /// </summary>
    static IEnumerator SwapRowsCoroutine(List<PZGameGridCell> selectedGridCells, List<int> rows)
    {
        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGameBoard board = PZGameBoard.Instance;
        // Rows are swapped in adjacent pairs in pick order, so n rows give n - 1 swaps and a
        // single row swaps nothing. Example: rows 4, 1, 6 swap 4 with 1 and then 1 with 6.
        for (int i = 0; i < rows.Count - 1; i++)
        {
            int rowA = rows[i];
            int rowB = rows[i + 1];
            for (int col = 0; col < board.gridWidth; col++)
            {
                PZGameGridCell cellA = board.GetGridCell(col, rowA);
                PZGameGridCell cellB = board.GetGridCell(col, rowB);
                board.SwapBlocks(cellA, cellB, false);
            }
        }

        // Polls once per frame until the board reports its blocks have stopped moving.
        while (board.IsDoneMovingBlocks() == false)
        {
            yield return null;
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Column counterpart of RandomSwapRow.
    /// </summary>
    public static void RandomSwapColumn(Dictionary<string, System.Object> values)
    {
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> selectedColumns = new List<int>();
        List<int> availableColumns = new List<int>();
        PZGameBoard board = PZGameBoard.Instance;

        for (int i = 0; i < board.gridWidth; i++)
        {
            availableColumns.Add(i);
        }

        // Columns are drawn without repeats, stopping early when none remain.
        for (int i = 0; i < val1 && availableColumns.Count > 0; i++)
        {
            int randomIndex = LORNETIARandom.GetRandomIndex(availableColumns.Count);
            int columnIndex = availableColumns[randomIndex];
            selectedColumns.Add(columnIndex);
            availableColumns.RemoveAt(randomIndex);
            for (int j = 0; j < board.gridHeight; j++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(columnIndex, j);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        WPGame.Instance.StartCoroutine(SwapColumnsCoroutine(selectedGridCells, selectedColumns));
    }

    /// <summary>
    /// Column counterpart of SwapRowsCoroutine, also used by ChooseSwapColumn.
    /// </summary>
    static IEnumerator SwapColumnsCoroutine(List<PZGameGridCell> selectedGridCells, List<int> columns)
    {
        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGameBoard board = PZGameBoard.Instance;
        // Columns are swapped in adjacent pairs in pick order, giving n - 1 swaps for n columns.
        for (int i = 0; i < columns.Count - 1; i++)
        {
            int columnA = columns[i];
            int columnB = columns[i + 1];
            for (int row = 0; row < board.gridHeight; row++)
            {
                PZGameGridCell cellA = board.GetGridCell(columnA, row);
                PZGameGridCell cellB = board.GetGridCell(columnB, row);
                board.SwapBlocks(cellA, cellB, false);
            }
        }

        // Blocks drop only once the board reports no more movement.
        while (board.IsDoneMovingBlocks() == false)
        {
            yield return null;
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Lets the owner pick rows whose contents are then swapped pairwise.
    /// </summary>
    public static void ChooseSwapRow(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        int numRows = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val1.ToString()];

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, numRows, ChooseSwapRow_ConfirmedCallback, false, true, false);
        }
        else
        {
            AbilityHelp.Instance.SetupForAI(numRows);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(numRows, ChooseSwapRow_SelectGridCellCallback);
    }

    /// <summary>
    /// Lets the owner pick columns whose contents are then swapped pairwise.
    /// </summary>
    public static void ChooseSwapColumn(Dictionary<string, System.Object> values)
    {
        string abilityName = (string)values[AbilityScriptArgsKey.AbilityName.ToString()];
        string instructionsText = (string)values[AbilityScriptArgsKey.Instructions.ToString()];
        int numColumns = ((values[AbilityScriptArgsKey.TriggerMinVal1.ToString()].GetType() != typeof(int)) ||
            (values[AbilityScriptArgsKey.TriggerMaxVal1.ToString()].GetType() != typeof(int))) ? 1 : (int)values[AbilityScriptArgsKey.val1.ToString()];

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.ShowAbilityHelp(abilityName, instructionsText, numColumns, ChooseSwapColumn_ConfirmedCallback, true, false, false);
        }
        else
        {
            AbilityHelp.Instance.SetupForAI(numColumns);
        }

        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Play);
        SelectGridCell(numColumns, ChooseSwapColumn_SelectGridCellCallback);
    }

    /// <summary>
    /// Gives a timed damage boost for the TriggerMinVal1 color.
    /// </summary>
    public static void ChangeGemDamageByColor(Dictionary<string, System.Object> values)
    {
        GemType color = (GemType)values[AbilityScriptArgsKey.TriggerMinVal1.ToString()];
        int boostAmount = (int)values[AbilityScriptArgsKey.val2.ToString()];
        int boostTurns = (int)values[AbilityScriptArgsKey.val3.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // A positive boost goes to the owner and a negative one to the other player, both lasting
        // boostTurns turns; a zero boost does nothing.
        if (boostAmount > 0)
        {
            int playerIndex = (WPGame.Instance.currentAbilityOwner.Type != PlayerType.Opponent) ? 0 : 1;
            PlayerState player = WPGame.Instance.Players[playerIndex];
            player.AddDamageBoost(color, boostAmount, boostTurns);
        }
        else if (boostAmount < 0)
        {
            int playerIndex = (WPGame.Instance.currentAbilityOwner.Type == PlayerType.Opponent) ? 0 : 1;
            PlayerState player = WPGame.Instance.Players[playerIndex];
            player.AddDamageBoost(color, boostAmount, boostTurns);
        }

        if (ShouldChangeGameState(triggerType) == true)
        {
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
        }
    }

    /// <summary>
    /// Ends a pin or submission on the owner, then recolors val1 random gems.
    /// </summary>
    public static void KickoutAndSwapRandomGems(Dictionary<string, System.Object> values)
    {
        WPGame.Instance.ScheduleClearPinGemCount();
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true)
        {
            AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            // This boost runs for any trigger type and is keyed on the ability's color.
            val1 = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
        }

        GemType toColor = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];

        // Pin handling needs the pin meter and no ladder UI.
        if (WPGame.Instance.IsUsingLadderUI() == false && WPGame.Instance.IsUsingPinMeter() == true)
        {
            if (WPGame.Instance.currentAbilityOwner.pinned)
            {
                WPGame.Instance.BreakPin(WPGame.Instance.currentAbilityOwner);
            }
            else if (WPGame.Instance.currentAbilityOwner.inSubmission)
            {
                WPGame.Instance.currentAbilityOwner.inSubmission = false;
                PinMeter.Instance.Center(true);
            }
        }

        // Recolors val1 random gems to TriggerMinVal2 with GemType.None as the source color,
        // whether or not a pin was broken; no puzzle state change is made here.
        PZGameBoard.Instance.SwapColorsRandomGems(WPGame.Instance.currentAbilityOwner.Type.IntValue, val1, GemType.None, toColor, true, null);
    }

    /// <summary>
    /// Same as KickoutAndSwapRandomGems, but only gems of the TriggerMinVal2 color change, to the
    /// TriggerMaxVal2 color, and the boost is limited to Ability triggers.
    /// </summary>
    public static void KickoutAndSwapRandomGemsByColor(Dictionary<string, System.Object> values)
    {
        WPGame.Instance.ScheduleClearPinGemCount();
        int val1 = (int)values[AbilityScriptArgsKey.val1.ToString()];
        ScriptTriggerType triggerType = (ScriptTriggerType)values[AbilityScriptArgsKey.TriggerType.ToString()];

        // Dev Trainer
        if (UIManager.Instance.DevTrainer_Active == true && triggerType == ScriptTriggerType.Ability)
        {
            AbilityState abilityState = values[AbilityScriptArgsKey.AbilityState.ToString()] as AbilityState;
            bool IsSecondary = (bool)values[AbilityScriptArgsKey.Secondly.ToString()];
            val1 = BoostController.Instance.ApplyModGemCount(WPGame.Instance.currentAbilityOwner.Type, val1, IsSecondary, abilityState.Item.Form.CType, GemModifier.None);
        }

        GemType fromColor = (GemType)values[AbilityScriptArgsKey.TriggerMinVal2.ToString()];
        GemType toColor = (GemType)values[AbilityScriptArgsKey.TriggerMaxVal2.ToString()];

        if (WPGame.Instance.IsUsingLadderUI() == false && WPGame.Instance.IsUsingPinMeter() == true)
        {
            if (WPGame.Instance.currentAbilityOwner.pinned)
            {
                WPGame.Instance.BreakPin(WPGame.Instance.currentAbilityOwner);
            }
            else if (WPGame.Instance.currentAbilityOwner.inSubmission)
            {
                WPGame.Instance.currentAbilityOwner.inSubmission = false;
                PinMeter.Instance.Center(true);
            }
        }

        // The source color now limits which gems change.
        PZGameBoard.Instance.SwapColorsRandomGems(WPGame.Instance.currentAbilityOwner.Type.IntValue, val1, fromColor, toColor, true, null);
    }

    /// <summary>
    /// Starts or resumes a cell selection for the current ability owner.
    /// </summary>
    static void SelectGridCell(int count, Action<PZGameGridCell> callback, Action updateCallback = null, GemType matchGemType = GemType.None)
    {
        // Index 0 unless the owner is the Opponent, which gives 1.
        int playerIndex = 0;
        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.Opponent)
        {
            playerIndex = 1;
        }

        // CPU owners get their picks from RunSelectGridCellAI, which receives the count, both
        // callbacks and the color limit; the human path uses only the callbacks.
        if (WPGame.Instance.IsCPU(playerIndex) == true)
        {
            WPGame.Instance.RunSelectGridCellAI(playerIndex, count, callback, updateCallback, matchGemType);
        }
        else
        {
            // Index 1 enters OpponentSelectGridCell and any other index UserSelectGridCell, before
            // PZGame waits for the next tap.
            WPGame.Instance.SetGameState((playerIndex != 1) ? GameState.UserSelectGridCell : GameState.OpponentSelectGridCell);
            PZGame.Instance.SelectGridCell(callback, updateCallback);
        }
    }

    /// <summary>
    /// Each tap goes through GridCellSelected in row mode, passing this method back so the next tap
    /// is routed here again.
    /// </summary>
    static void ChooseRowAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseRowAndDestroy_SelectGridCellCallback, ChooseRowAndDestroy_ConfirmedCallback, true);
    }

    /// <summary>
    /// Destroys the selected rows in one board call and hides the panel for the user.
    /// </summary>
    static void ChooseRowAndDestroy_ConfirmedCallback()
    {
        // Each entry in SelectedRows is a cell standing for its row; only its gridRow is kept.
        List<PZGameGridCell> selectedRowList = AbilityHelp.Instance.SelectedRows;
        int[] rows = new int[selectedRowList.Count];
        for (int i = 0; i < selectedRowList.Count; i++)
        {
            rows[i] = selectedRowList[i].gridRow;
        }

        // This path has no stamp effect and makes no WaitAndDropBlocks call of its own.
        PZGameBoard.Instance.DestroyGemsInRows(rows);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }
    }

    /// <summary>
    /// Single-cell mode, routed back here for each tap.
    /// </summary>
    static void ChooseGemsAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseGemsAndDestroy_SelectGridCellCallback, ChooseGemsAndDestroy_ConfirmedCallback);
    }

    /// <summary>
    /// The destruction runs in a coroutine so the stamp can finish first.
    /// </summary>
    static void ChooseGemsAndDestroy_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseGemsAndDestroy_ConfirmedCoroutine());
    }

    /// <summary>
    /// Stamps the chosen cells, destroys each gem as its own match, then drops blocks.
    /// </summary>
    static IEnumerator ChooseGemsAndDestroy_ConfirmedCoroutine()
    {
        // The selection is copied first; StartCoroutine runs the body up to its first yield at
        // once, so the copy exists before GridCellSelected clears AbilityHelp after confirming.
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        // Each gem becomes a one-cell GemMatch: the shared MatchList is cleared and holds just
        // that match while its effect and destruction run.
        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                WPGame.Instance.MatchList.Clear();
                GemMatch gemMatch = new GemMatch(false);
                gemMatch.Add(gc);
                WPGame.Instance.MatchList.Add(gemMatch);

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);

                BattleHudController.Instance.TriggerMatchEffect(gemMatch, false, PZGameBlock.DestroyType.Ability);

                PZGame.Instance.DestroyBlock(gc.block, gemMatch, null, PZGameBlock.DestroyType.Ability, 0f, 0f, false, -1, false);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Reshuffles once the board has no blocks left and destruction has finished.
    /// </summary>
    static void ChooseGemsAndDestroy_UpdateCallback()
    {
        if (PZGameBoard.Instance.GetBlockCount() <= 0 && PZGame.Instance.IsDoneDestroyingBlocks() == true)
        {
            PZGame.Instance.Reshuffle();
        }
    }

    /// <summary>
    /// Single-cell mode for the modify flow.
    /// </summary>
    static void ChooseGemsAndModify_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseGemsAndModify_SelectGridCellCallback, ChooseGemsAndModify_ConfirmedCallback);
    }

    /// <summary>
    /// Shared tap handler for all choose flows: updates the selection in the mode given, then
    /// either waits for the next tap or, for an AI owner, confirms.
    /// </summary>
    static void GridCellSelected(PZGameGridCell gc, Action<PZGameGridCell> selectedCallback, Action confirmCallback, bool row = false, bool col = false, bool area = false, int xSize = 0, int ySize = 0)
    {
        // A tap on a selected cell deselects: area mode clears the whole selection, row and column
        // modes drop that line, and single mode removes just the cell. A tap on an unselected cell
        // adds in the matching mode. Cells without a block change nothing.
        if (gc != null && gc.block != null)
        {
            if (AbilityHelp.Instance.IsGridCellSelected(gc) == true)
            {
                if (area == true)
                {
                    AbilityHelp.Instance.ClearSelectedGridCells();
                }
                else if (row == true)
                {
                    AbilityHelp.Instance.RemoveSelectedRow(gc);
                }
                else if (col == true)
                {
                    AbilityHelp.Instance.RemoveSelectedColumn(gc);
                }
                else
                {
                    AbilityHelp.Instance.RemoveSelectedGridCell(gc, true);
                }
            }
            else if (area == true)
            {
                AbilityHelp.Instance.AddSelectedArea(gc, xSize, ySize);
            }
            else if (row == true)
            {
                AbilityHelp.Instance.AddSelectedRow(gc);
            }
            else if (col == true)
            {
                AbilityHelp.Instance.AddSelectedColumn(gc);
            }
            else
            {
                AbilityHelp.Instance.AddSelectedGridCell(gc, true, -1, false);
            }
        }

        // A human owner is re-armed with count -1 for the next tap; confirmation then comes from
        // the help panel's confirmed callback.
        if (WPGame.Instance.IsHuman(WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
        {
            SelectGridCell(-1, selectedCallback);
        }
        else if (gc == null)
        {
            // For an AI owner a null cell marks the end of its picks: the confirm callback runs
            // first, then the selection is cleared.
            if (confirmCallback != null)
            {
                confirmCallback();
            }
            AbilityHelp.Instance.ClearSelectedGridCells();
        }
    }

    /// <summary>
    /// The modify step runs in a coroutine so the stamp can finish first.
    /// </summary>
    static void ChooseGemsAndModify_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseGemsAndModify_ConfirmedCoroutine());
    }

    /// <summary>
    /// Stamps the chosen cells when the modifier is visible, then applies the stored modifier one
    /// cell at a time.
    /// </summary>
    static IEnumerator ChooseGemsAndModify_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
        {
            yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
                BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                    selectedGridCells,
                    forceDestroy: false,
                    forceDisable: false,
                    isShuffle: false
                )
            );
        }

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                if (PZGameBoard.Instance.SetGemModifier(WPGame.Instance.currentAbilityOwner.Type.IntValue, gc, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState) == false &&
                    GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
                {
                    BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                }

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);

                // A 0.1 second pause follows each modified gem, so n gems take about n × 0.1 s
                // before blocks drop.
                yield return new WaitForSeconds(0.1f);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// A null cell passes through to end an AI round. A cell whose block already has the target
    /// color, or has no block, is refused and selection is re-armed, so only gems of other colors
    /// are picked.
    /// </summary>
    static void ChooseGemsAndSwapColor_SelectGridCellCallback(PZGameGridCell gc)
    {
        if (gc == null || (gc.block != null && gc.block.gemType != gemType))
        {
            GridCellSelected(gc, ChooseGemsAndSwapColor_SelectGridCellCallback, ChooseGemsAndSwapColor_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, ChooseGemsAndSwapColor_SelectGridCellCallback);
        }
    }

    /// <summary>
    /// The recolor runs in a coroutine so the stamp can finish first.
    /// </summary>
    static void ChooseGemsAndSwapColor_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseGemsAndSwapColor_ConfirmedCoroutine());
    }

    /// <summary>
    /// Stamps the chosen cells, then recolors each to the stored gemType with FX.
    /// </summary>
    static IEnumerator ChooseGemsAndSwapColor_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                // The stamp has finished before any color changes.
                gc.block.ChangeGemType(gemType);

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);

                BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Screens taps for a chosen submission.
    /// </summary>
    static void GenericSubmission_SelectGridCellCallback(PZGameGridCell gc)
    {
        // Accepts a null cell, or a block not already carrying Submission whose color matches
        // replacedGemType; GemType.None accepts any color. Anything else is refused and selection
        // is re-armed.
        if (gc == null || (gc.block != null && gc.block.GetGemModifier() != GemModifier.Submission &&
            (replacedGemType == GemType.None || replacedGemType == gc.block.gemType)))
        {
            GridCellSelected(gc, GenericSubmission_SelectGridCellCallback, GenericSubmission_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, GenericSubmission_SelectGridCellCallback);
        }
    }

    /// <summary>
    /// The marking runs in a coroutine so the stamp can finish first.
    /// </summary>
    static void GenericSubmission_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(GenericSubmission_ConfirmedCoroutine());
    }

    /// <summary>
    /// Marks the chosen gems as submission gems, then starts the submission.
    /// </summary>
    static IEnumerator GenericSubmission_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        // The stamp plays only when the Submission modifier is visible to the owner.
        if (GemModifierDataManager.IsGemModifierVisible(GemModifier.Submission, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
        {
            yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
                BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                    selectedGridCells,
                    forceDestroy: false,
                    forceDisable: false,
                    isShuffle: false
                )
            );
        }

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                // GemType.None leaves the gem's color unchanged.
                if (gemType != GemType.None)
                {
                    gc.block.ChangeGemType(gemType);
                }

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);

                // The modifier is set on the block directly, with the countdown as its first
                // parameter and the owner's index, rather than through PZGameBoard.SetGemModifier.
                gc.block.SetGemModifier(GemModifier.Submission, submissionGemCountdown, null, gemModifierAbilityState, WPGame.Instance.currentAbilityOwner.Type.IntValue, true);

                if (GemModifierDataManager.IsGemModifierVisible(GemModifier.Submission, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
                {
                    BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                }
            }
        }

        // Once every chosen gem is marked, the same finishing step as the random path runs.
        GenericSubmission_Start();
    }

    /// <summary>
    /// Row mode for the modify flow.
    /// </summary>
    static void ChooseRowAndModify_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseRowAndModify_SelectGridCellCallback, ChooseRowAndModify_ConfirmedCallback, true);
    }

    /// <summary>
    /// The modify step runs in a coroutine so the stamp can finish first.
    /// </summary>
    static void ChooseRowAndModify_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseRowAndModify_ConfirmedCoroutine());
    }

    /// <summary>
    /// Applies the stored modifier to the selected row cells, copied from AbilityHelp before the
    /// selection is cleared.
    /// </summary>
    static IEnumerator ChooseRowAndModify_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
        {
            yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
                BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                    selectedGridCells,
                    forceDestroy: false,
                    forceDisable: false,
                    isShuffle: false
                )
            );
        }

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                // A false result from SetGemModifier with a visible modifier brings the match FX;
                // stamps are removed either way.
                if (PZGameBoard.Instance.SetGemModifier(WPGame.Instance.currentAbilityOwner.Type.IntValue, gc, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState) == false &&
                    GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
                {
                    BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                }

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Column mode for the modify flow.
    /// </summary>
    static void ChooseColumnAndModify_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseColumnAndModify_SelectGridCellCallback, ChooseColumnAndModify_ConfirmedCallback, false, true);
    }

    static void ChooseColumnAndModify_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseColumnAndModify_ConfirmedCoroutine());
    }

    /// <summary>
    /// Applies the stored modifier to the selected column cells, with no pause between cells.
    /// </summary>
    static IEnumerator ChooseColumnAndModify_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
        {
            yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
                BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                    selectedGridCells,
                    forceDestroy: false,
                    forceDisable: false,
                    isShuffle: false
                )
            );
        }

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                if (PZGameBoard.Instance.SetGemModifier(WPGame.Instance.currentAbilityOwner.Type.IntValue, gc, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState) == false &&
                    GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
                {
                    BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                }

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// A null cell passes through; a block without a modifier, or a cell without a block, is
    /// refused and selection is re-armed.
    /// </summary>
    static void ChooseModifiedGemAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        if (gc == null || (gc.block != null && gc.block.gemModifier != GemModifier.None))
        {
            GridCellSelected(gc, ChooseModifiedGemAndDestroy_SelectGridCellCallback, ChooseModifiedGemAndDestroy_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, ChooseModifiedGemAndDestroy_SelectGridCellCallback);
        }
    }

    static void ChooseModifiedGemAndDestroy_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseModifiedGemAndDestroy_ConfirmedCoroutine());
    }

    /// <summary>
    /// Stamps the chosen modified gems, then destroys each as its own one-cell match.
    /// </summary>
    static IEnumerator ChooseModifiedGemAndDestroy_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                // The shared MatchList holds only the current one-cell match while it is
                // destroyed.
                WPGame.Instance.MatchList.Clear();
                GemMatch gemMatch = new GemMatch(false);
                gemMatch.Add(gc);
                WPGame.Instance.MatchList.Add(gemMatch);

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);

                BattleHudController.Instance.TriggerMatchEffect(gemMatch, false, PZGameBlock.DestroyType.Ability);

                PZGame.Instance.DestroyBlock(gc.block, gemMatch, null, PZGameBlock.DestroyType.Ability, 0f, 0f, false, -1, false);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Column mode for the destroy flow.
    /// </summary>
    static void ChooseColumnAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseColumnAndDestroy_SelectGridCellCallback, ChooseColumnAndDestroy_ConfirmedCallback, false, true);
    }

    /// <summary>
    /// Destroys the selected columns in one board call and hides the panel for the user.
    /// </summary>
    static void ChooseColumnAndDestroy_ConfirmedCallback()
    {
        // Each entry in SelectedColumns stands for a column; only its gridColumn is kept.
        List<PZGameGridCell> selectedColumnList = AbilityHelp.Instance.SelectedColumns;
        int[] columns = new int[selectedColumnList.Count];
        for (int i = 0; i < selectedColumnList.Count; i++)
        {
            columns[i] = selectedColumnList[i].gridColumn;
        }

        PZGameBoard.Instance.DestroyGemsInColumns(columns);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }
    }

    /// <summary>
    /// Screens taps for a chosen steal.
    /// </summary>
    static void StealGems_SelectGridCellCallback(PZGameGridCell gc)
    {
        int ownerPlayerIndex = WPGame.Instance.currentAbilityOwner.Type.IntValue;
        // A cell qualifies when its block has an owner other than the ability owner, matches the
        // stored modifier (or, with no modifier, the stored color or any color), and is not being
        // destroyed.
        if (gc == null ||
            (gc.block != null && gc.block.HasOwnership() && gc.block.ownerPlayerIndex != ownerPlayerIndex &&
             ((gemModifier != GemModifier.None && gc.block.gemModifier == gemModifier) || (gemModifier == GemModifier.None && (gemType == GemType.None || gc.block.gemType == gemType))) &&
             gc.block.isBeingDestroyed == false))
        {
            GridCellSelected(gc, StealGems_SelectGridCellCallback, StealGems_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, StealGems_SelectGridCellCallback);
        }
    }

    static void StealGems_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(StealGems_ConfirmedCoroutine());
    }

    /// <summary>
    /// Stamps the chosen cells, then moves ownership of each still-qualifying gem to the ability
    /// owner.
    /// </summary>
    static IEnumerator StealGems_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        int ownerPlayerIndex = WPGame.Instance.currentAbilityOwner.Type.IntValue;
        foreach (PZGameGridCell gc in selectedGridCells)
        {
            // The same conditions are checked again after the stamp, since a block can change
            // between its selection and this point.
            if (gc != null && gc.block != null && gc.block.HasOwnership() && gc.block.ownerPlayerIndex != ownerPlayerIndex)
            {
                if ((gemModifier != GemModifier.None && gc.block.gemModifier == gemModifier) ||
                    (gemModifier == GemModifier.None && (gemType == GemType.None || gc.block.gemType == gemType)))
                {
                    if (gc.block.isBeingDestroyed == false)
                    {
                        // Ownership moves to the ability owner; blocks that no longer qualify are
                        // left as they are.
                        gc.block.SetGemOwner(ownerPlayerIndex);
                        BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);

                        BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                    }
                }
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Decides whether an effect moves the puzzle to DestroyExistingMatches afterward.
    /// </summary>
    public static bool ShouldChangeGameState(ScriptTriggerType triggerType)
    {
        switch (triggerType)
        {
            // Trap and Countdown triggers return false; every other trigger type returns true.
            case ScriptTriggerType.Trap:
            case ScriptTriggerType.Countdown:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Area mode for the modify flow, passing the stored sizes to AddSelectedArea.
    /// </summary>
    static void ChooseAreaAndModify_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseAreaAndModify_SelectGridCellCallback, ChooseAreaAndModify_ConfirmedCallback, area: true, xSize: areaXSize, ySize: areaYSize);
    }

    static void ChooseAreaAndModify_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseAreaAndModify_ConfirmedCoroutine());
    }

    /// <summary>
    /// Applies the stored modifier to every cell in the chosen area, stamping first when the
    /// modifier is visible.
    /// </summary>
    static IEnumerator ChooseAreaAndModify_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
        {
            yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
                BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                    selectedGridCells,
                    forceDestroy: false,
                    forceDisable: false,
                    isShuffle: false
                )
            );
        }

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                if (PZGameBoard.Instance.SetGemModifier(WPGame.Instance.currentAbilityOwner.Type.IntValue, gc, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState) == false &&
                    GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
                {
                    BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                }

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Area mode for the destroy flow.
    /// </summary>
    static void ChooseAreaAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseAreaAndDestroy_SelectGridCellCallback, ChooseAreaAndDestroy_ConfirmedCallback, area: true, xSize: areaXSize, ySize: areaYSize);
    }

    static void ChooseAreaAndDestroy_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseAreaAndDestroy_ConfirmedCoroutine());
    }

    /// <summary>
    /// Stamps the chosen area, then destroys each gem in it as its own one-cell match.
    /// </summary>
    static IEnumerator ChooseAreaAndDestroy_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                WPGame.Instance.MatchList.Clear();
                GemMatch gemMatch = new GemMatch(false);
                gemMatch.Add(gc);
                WPGame.Instance.MatchList.Add(gemMatch);

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);

                BattleHudController.Instance.TriggerMatchEffect(gemMatch, false, PZGameBlock.DestroyType.Ability);

                PZGame.Instance.DestroyBlock(gc.block, gemMatch, null, PZGameBlock.DestroyType.Ability, 0f, 0f, false, -1, false);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Area mode for the recolor flow.
    /// </summary>
    static void ChooseAreaAndSwapColor_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseAreaAndSwapColor_SelectGridCellCallback, ChooseAreaAndSwapColor_ConfirmedCallback, area: true, xSize: areaXSize, ySize: areaYSize);
    }

    static void ChooseAreaAndSwapColor_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseAreaAndSwapColor_ConfirmedCoroutine());
    }

    /// <summary>
    /// Stamps the chosen area, then recolors each gem to the stored gemType with FX.
    /// </summary>
    static IEnumerator ChooseAreaAndSwapColor_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                gc.block.ChangeGemType(gemType);

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);

                BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Area mode for the shuffle flow.
    /// </summary>
    static void ChooseAreaAndShuffle_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseAreaAndShuffle_SelectGridCellCallback, ChooseAreaAndShuffle_ConfirmedCallback, area: true, xSize: areaXSize, ySize: areaYSize);
    }

    static void ChooseAreaAndShuffle_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseAreaAndShuffle_ConfirmedCoroutine());
    }

    /// <summary>
    /// Stamps the chosen area, clears the stamps, then shuffles the box covering the cells that
    /// still hold blocks.
    /// </summary>
    static IEnumerator ChooseAreaAndShuffle_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        // Builds the bounding box of the selected cells with blocks, with -1 meaning no cell seen
        // yet. Example: cells in columns 2–4 and rows 1–2 give a shuffle at (2, 1) with width 3
        // and height 2.
        int minX = -1, minY = -1, maxX = -1, maxY = -1;
        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);
                if (minX < 0 || gc.gridColumn < minX) { minX = gc.gridColumn; }
                if (minY < 0 || gc.gridRow < minY) { minY = gc.gridRow; }
                if (maxX < 0 || gc.gridColumn > maxX) { maxX = gc.gridColumn; }
                if (maxY < 0 || gc.gridRow > maxY) { maxY = gc.gridRow; }
            }
        }

        // A shuffle runs only if at least one cell with a block was found; blocks drop in either
        // case.
        if (minX >= 0 && minY >= 0 && (maxX - minX) >= 0 && (maxY - minY) >= 0)
        {
            yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
                PZGameBoard.Instance.ShuffleCoroutine(null, minX, minY, (maxX - minX) + 1, (maxY - minY) + 1)
            );
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// A null cell passes through; a block whose color matches the stored gemType under MatchAll is
    /// accepted, and anything else re-arms selection.
    /// </summary>
    static void ChooseGemsByColorAndDestroy_SelectGridCellCallback(PZGameGridCell gc)
    {
        if (gc == null || (gc.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gemType, PZGameBlock.BlockColorMatchType.MatchAll) == true))
        {
            GridCellSelected(gc, ChooseGemsByColorAndDestroy_SelectGridCellCallback, ChooseGemsByColorAndDestroy_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, ChooseGemsByColorAndDestroy_SelectGridCellCallback);
        }
    }

    static void ChooseGemsByColorAndDestroy_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseGemsByColorAndDestroy_ConfirmedCoroutine());
    }

    /// <summary>
    /// Stamps the chosen gems, then destroys each as its own one-cell match.
    /// </summary>
    static IEnumerator ChooseGemsByColorAndDestroy_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                WPGame.Instance.MatchList.Clear();
                GemMatch gemMatch = new GemMatch(false);
                gemMatch.Add(gc);
                WPGame.Instance.MatchList.Add(gemMatch);

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);

                BattleHudController.Instance.TriggerMatchEffect(gemMatch, false, PZGameBlock.DestroyType.Ability);

                PZGame.Instance.DestroyBlock(gc.block, gemMatch, null, PZGameBlock.DestroyType.Ability, 0f, 0f, false, -1, false);
            }

        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Reshuffles once the board is empty and destruction has finished; the by-color modify and
    /// swap flows reuse it.
    /// </summary>
    static void ChooseGemsByColorAndDestroy_UpdateCallback()
    {
        if (PZGameBoard.Instance.GetBlockCount() <= 0 && PZGame.Instance.IsDoneDestroyingBlocks() == true)
        {
            PZGame.Instance.Reshuffle();
        }
    }

    /// <summary>
    /// Accepts only blocks matching the stored color under MatchAll, plus the null end marker.
    /// </summary>
    static void ChooseGemsByColorAndModify_SelectGridCellCallback(PZGameGridCell gc)
    {
        if (gc == null || (gc.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gemType, PZGameBlock.BlockColorMatchType.MatchAll) == true))
        {
            GridCellSelected(gc, ChooseGemsByColorAndModify_SelectGridCellCallback, ChooseGemsByColorAndModify_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, ChooseGemsByColorAndModify_SelectGridCellCallback);
        }
    }

    static void ChooseGemsByColorAndModify_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseGemsByColorAndModify_ConfirmedCoroutine());
    }

    /// <summary>
    /// Applies the stored modifier to the chosen gems of the filter color, stamping first when the
    /// modifier is visible.
    /// </summary>
    static IEnumerator ChooseGemsByColorAndModify_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        if (GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
        {
            yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
                BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                    selectedGridCells,
                    forceDestroy: false,
                    forceDisable: false,
                    isShuffle: false
                )
            );
        }

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                if (PZGameBoard.Instance.SetGemModifier(WPGame.Instance.currentAbilityOwner.Type.IntValue, gc, gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState) == false &&
                    GemModifierDataManager.IsGemModifierVisible(gemModifier, WPGame.Instance.currentAbilityOwner.Type.IntValue) == true)
                {
                    BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
                }

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Accepts only blocks matching the stored color under MatchAll, plus the null end marker.
    /// </summary>
    static void ChooseGemsByColorAndSwapColor_SelectGridCellCallback(PZGameGridCell gc)
    {
        if (gc == null || (gc.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gemType, PZGameBlock.BlockColorMatchType.MatchAll) == true))
        {
            GridCellSelected(gc, ChooseGemsByColorAndSwapColor_SelectGridCellCallback, ChooseGemsByColorAndSwapColor_ConfirmedCallback);
        }
        else
        {
            SelectGridCell(-1, ChooseGemsByColorAndSwapColor_SelectGridCellCallback);
        }
    }

    static void ChooseGemsByColorAndSwapColor_ConfirmedCallback()
    {
        WPGame.Instance.StartCoroutine(ChooseGemsByColorAndSwapColor_ConfirmedCoroutine());
    }

    /// <summary>
    /// Stamps the chosen gems, then changes each to gemType2; gemType stayed the selection filter.
    /// </summary>
    static IEnumerator ChooseGemsByColorAndSwapColor_ConfirmedCoroutine()
    {
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>(AbilityHelp.Instance.SelectedGridCells);

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        yield return BattleHudAbilityEffectsController.Instance.StartCoroutine(
            BattleHudAbilityEffectsController.Instance.StampEffectSequenceCo(
                selectedGridCells,
                forceDestroy: false,
                forceDisable: false,
                isShuffle: false
            )
        );

        for (int gcIdx = 0; gcIdx < selectedGridCells.Count; gcIdx++)
        {
            PZGameGridCell gc = selectedGridCells[gcIdx];
            if (gc != null && gc.block != null)
            {
                // The target is gemType2, not the filter color gemType.
                gc.block.ChangeGemType(gemType2);

                BattleHudAbilityEffectsController.Instance.DestroyStampsOnBoard(gc.block);

                BattleHudController.Instance.InstantiateGemMatchFX(gc, PZGameBlock.DestroyType.Ability);
            }
        }

        PZGame.Instance.WaitAndDropBlocks();
    }

    /// <summary>
    /// Row mode for the chosen shuffle.
    /// </summary>
    static void ChooseShuffleRow_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseShuffleRow_SelectGridCellCallback, ChooseShuffleRow_ConfirmedCallback, true);
    }

    /// <summary>
    /// Turns the selected rows into row indexes and block cells, hides the panel for the user, then
    /// reuses ShuffleRowsCoroutine from the random version.
    /// </summary>
    static void ChooseShuffleRow_ConfirmedCallback()
    {
        PZGameBoard board = PZGameBoard.Instance;
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> selectedRows = new List<int>();

        List<PZGameGridCell> selectedRowList = AbilityHelp.Instance.SelectedRows;
        for (int i = 0; i < selectedRowList.Count; i++)
        {
            int rowIndex = selectedRowList[i].gridRow;
            selectedRows.Add(rowIndex);
            for (int j = 0; j < board.gridWidth; j++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(j, rowIndex);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        WPGame.Instance.StartCoroutine(ShuffleRowsCoroutine(selectedGridCells, selectedRows));
    }

    /// <summary>
    /// Column mode for the chosen shuffle.
    /// </summary>
    static void ChooseShuffleColumn_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseShuffleColumn_SelectGridCellCallback, ChooseShuffleColumn_ConfirmedCallback, false, true);
    }

    /// <summary>
    /// Turns the selected columns into indexes and block cells, hides the panel for the user, then
    /// reuses ShuffleColumnsCoroutine.
    /// </summary>
    static void ChooseShuffleColumn_ConfirmedCallback()
    {
        PZGameBoard board = PZGameBoard.Instance;
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> selectedColumns = new List<int>();

        List<PZGameGridCell> selectedColumnList = AbilityHelp.Instance.SelectedColumns;
        for (int i = 0; i < selectedColumnList.Count; i++)
        {
            int columnIndex = selectedColumnList[i].gridColumn;
            selectedColumns.Add(columnIndex);
            for (int j = 0; j < board.gridHeight; j++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(columnIndex, j);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        WPGame.Instance.StartCoroutine(ShuffleColumnsCoroutine(selectedGridCells, selectedColumns));
    }

    /// <summary>
    /// Row mode for the chosen swap.
    /// </summary>
    static void ChooseSwapRow_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseSwapRow_SelectGridCellCallback, ChooseSwapRow_ConfirmedCallback, true);
    }

    /// <summary>
    /// Turns the selected rows into indexes and cells, hides the panel for the user, then reuses
    /// SwapRowsCoroutine, which swaps rows in selection order.
    /// </summary>
    static void ChooseSwapRow_ConfirmedCallback()
    {
        PZGameBoard board = PZGameBoard.Instance;
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> selectedRows = new List<int>();

        List<PZGameGridCell> selectedRowList = AbilityHelp.Instance.SelectedRows;
        for (int i = 0; i < selectedRowList.Count; i++)
        {
            int rowIndex = selectedRowList[i].gridRow;
            selectedRows.Add(rowIndex);
            for (int j = 0; j < board.gridWidth; j++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(j, rowIndex);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        WPGame.Instance.StartCoroutine(SwapRowsCoroutine(selectedGridCells, selectedRows));
    }

    /// <summary>
    /// Column mode for the chosen swap.
    /// </summary>
    static void ChooseSwapColumn_SelectGridCellCallback(PZGameGridCell gc)
    {
        GridCellSelected(gc, ChooseSwapColumn_SelectGridCellCallback, ChooseSwapColumn_ConfirmedCallback, false, true);
    }

    /// <summary>
    /// Turns the selected columns into indexes and cells, hides the panel for the user, then reuses
    /// SwapColumnsCoroutine.
    /// </summary>
    static void ChooseSwapColumn_ConfirmedCallback()
    {
        PZGameBoard board = PZGameBoard.Instance;
        List<PZGameGridCell> selectedGridCells = new List<PZGameGridCell>();
        List<int> selectedColumns = new List<int>();

        List<PZGameGridCell> selectedColumnList = AbilityHelp.Instance.SelectedColumns;
        for (int i = 0; i < selectedColumnList.Count; i++)
        {
            int columnIndex = selectedColumnList[i].gridColumn;
            selectedColumns.Add(columnIndex);
            for (int j = 0; j < board.gridHeight; j++)
            {
                PZGameGridCell gc = PZGameBoard.Instance.GetGridCell(columnIndex, j);
                if (gc != null && gc.block != null)
                {
                    selectedGridCells.Add(gc);
                }
            }
        }

        if (WPGame.Instance.currentAbilityOwner.Type == PlayerType.User)
        {
            BattleHudController.Instance.HideAbilityHelp();
        }

        WPGame.Instance.StartCoroutine(SwapColumnsCoroutine(selectedGridCells, selectedColumns));
    }
}
