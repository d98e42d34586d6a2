using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public partial class WPGame : Singleton<WPGame>
{
	#region Types

	/// <summary>
	/// What LoadWrestlerCoroutine hands back: the wrestler model it loaded, or null when the
	/// prefab did not load.
	/// </summary>
	public class LoadWrestlerResult
	{
		public WrestlerModel wrestler;
	}

	/// <summary>
	/// Lets the resource loader's callback write the loaded object where the loading coroutine
	/// reads it.
	/// </summary>
	private class LoadResourceCallbackParam
	{
		public object loadedResource;
	}

	/// <summary>
	/// A choice ranked by CompareSortItems.
	/// </summary>
	private class SortItem
	{
		public int priority;
	}

	#endregion

	#region Feature versions

	/// <summary>
	/// Turn-start move point charge (MiscParams AutoAbilityChargeUp*): on from version 1.
	/// </summary>
	public const int Feature_AutoAbilityChargeUp_Version = 1;

	/// <summary>
	/// The post-win countdown of the user's health into loot gems: on from version 1. Off, because
	/// the shipped MiscParams table has no HealthCountdown* rows, and with HealthCountdownPercentage
	/// 0 no health bar takes part, so the countdown would never end.
	/// </summary>
	public const int Feature_HealthCountdown_Version = 0;

	/// <summary>
	/// The stable type advantage (RPS) damage bonus: on from version 1.
	/// </summary>
	public const int Feature_RockPaperScissors_Version = 1;

	#endregion

	/// <summary>
	/// The pin meter's notch count for each PinMeterNotchCountType, in the enum's order.
	/// </summary>
	public static readonly int[] pinMeterNotchCountArray = { 9, 11, 21, 23, 25, 27, 29, 31, 41, 51 };

	private const string TutorialQuestPrefix = "Q_FTUE_";

	private const float AISelectGridCellDelay = 0.25f;

	/// <summary>
	/// While set (by a tutorial step), the battle state machine and the computer's turn hold.
	/// </summary>
	public bool tutorialPause;

	/// <summary>
	/// The level each move was raised or lowered by for its next use, undone when its owner's move
	/// of that colour ends.
	/// </summary>
	private Dictionary<AbilityState, int> increasedAbilityLevels = new Dictionary<AbilityState, int>();

	#region Scene

	/// <summary>
	/// The battle texture stands in for the 3D scene on low-end Android devices; it starts hidden,
	/// with the scene shown.
	/// </summary>
	private void SetupBattleTexture()
	{
		pause_check = false;
		if (BattleTextureObject != null)
		{
			BattleTextureObject.SetActive(false);
		}
	}

	/// <summary>
	/// On low-end Android devices with a battle texture, shows the 3D scene (fight camera on,
	/// texture hidden) or freezes it behind the texture. Showing it lets CheckPause hide it again
	/// the next time the wrestlers idle. Elsewhere the scene always shows.
	/// </summary>
	public void Show3DScene(bool show)
	{
		if (BattleTextureObject == null || !KFFLODManager.IsLowEndDevice() || !KFFLODManager.IsAndroidDevice())
		{
			return;
		}
		if (show)
		{
			pause_check = false;
		}
		BattleTextureObject.SetActive(!show);
		if (Singleton<WrestlerFightCamera>.HasInstance && Singleton<WrestlerFightCamera>.Instance.FightCam != null)
		{
			Singleton<WrestlerFightCamera>.Instance.FightCam.enabled = show;
		}
	}

	#endregion

	#region Input

	/// <summary>
	/// Whether a human may act now: never while input is disabled, the match is over or a tutorial
	/// holds the battle. Unless ignored, it must also be a human's turn (P1Turn or P2Turn), the
	/// board in play, and no HUD animation, move or submission sequence running. usingAbility is
	/// not read: a forced tag hands the turn on without ending the move's sequence, so it stays set.
	/// </summary>
	public bool CanAcceptUserInput(bool ignoreGameState, bool ignorePuzzleState, bool ignoreAnimations)
	{
		if (disableUserInput || isMatchOver || tutorialPause)
		{
			return false;
		}
		if (!ignoreGameState)
		{
			bool humanTurn = (mGameState == GameState.P1Turn && IsHuman((int)PlayerType.User))
				|| (mGameState == GameState.P2Turn && IsHuman((int)PlayerType.Opponent));
			if (!humanTurn)
			{
				return false;
			}
		}
		if (!ignorePuzzleState && PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
		{
			return false;
		}
		if (!ignoreAnimations)
		{
			BattleHudController hud = Singleton<BattleHudController>.Instance;
			if (hud.IsPlayingAnimation || hud.IsInAbilitySequence() || hud.IsInSubmissionSequence())
			{
				return false;
			}
		}
		return true;
	}

	#endregion

	#region Resurrection

	/// <summary>
	/// The user gives up the defeated wrestler (declines or fails the revive, or quits): the loss
	/// goes ahead. A wrestler held in a submission taps out first, and that defeat then ends the
	/// match; otherwise the loss banner shows at once. trigger, unless none, is recorded as what
	/// ended the match.
	/// </summary>
	public void DontResurrect(OutcomeTrigger trigger)
	{
		if (trigger != OutcomeTrigger.none)
		{
			outcomeTrigger = trigger;
		}
		matchOverPauseLock = true;
		SetGameState(GameState.Idle);

		PlayerState player = Players[(int)PlayerType.User];
		if (player.inSubmission)
		{
			Singleton<BattleHudController>.Instance.TapSubmission(player.Type, SetP1Defeated);
			return;
		}

		// The benched opponents are shown again for the defeat scene, as on a loss without revive.
		List<WrestlerModel> opponents = Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.Opponent];
		for (int i = 0; i < OpponentPlayers.Length && i < opponents.Count; ++i)
		{
			if (i != currentOpponentIndex && opponents[i] != null)
			{
				EnableWrestlerRenderers(opponents[i], true);
			}
		}
		Singleton<BattleHudController>.Instance.OnMatchOver(false);
		Singleton<BattleHudController>.Instance.ShowYouLoseBanner(new EventDelegate.Callback(SetP2Victory));
	}

	/// <summary>
	/// The server accepted the revive: the user's active wrestler returns at full health, free of
	/// any pin or submission, and the user's turn begins. The revive is counted for its price.
	/// </summary>
	public void Resurrect()
	{
		Teams[(int)PlayerType.User].resurrectCount++;
		matchOverPauseLock = false;
		// The blow that defeated the wrestler no longer ends the match.
		outcomeTrigger = OutcomeTrigger.none;
		if (TEMP_gameOverPopup != null)
		{
			TEMP_gameOverPopup.SetActive(false);
		}

		PlayerState player = Players[(int)PlayerType.User];
		player.HP = player.MaxHP;
		BattleHudController hud = Singleton<BattleHudController>.Instance;
		hud.UpdateHealthBar((int)PlayerType.User, -1, -1, true, true);
		// Nor does the finisher that played it hold the user's turn.
		hud.IsPlayingAnimation = false;
		SetGameState(GameState.Idle);

		if (player.pinned)
		{
			BreakPin(player);
			hud.BreakPinned(player.Type, SetP1TurnBanner);
		}
		else if (player.inSubmission)
		{
			player.inSubmission = false;
			player.pinnedGemCount = 0;
			hud.BreakSubmission(player.Type, SetP1TurnBanner);
		}
		else
		{
			SetP1TurnBanner();
		}
	}

	#endregion

	#region Tutorial

	/// <summary>
	/// True while the active quest is a tutorial fight; with tutorialFight 1 to 4, only that
	/// fight's quest (Q_FTUE_000 for fight 1 up to Q_FTUE_003 for fight 4).
	/// </summary>
	public static bool IsInTutorialQuest(int tutorialFight = 0)
	{
		QuestData quest = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
		if (quest == null || string.IsNullOrEmpty(quest.ID) || !quest.ID.StartsWith(TutorialQuestPrefix, StringComparison.Ordinal))
		{
			return false;
		}
		return tutorialFight <= 0 || quest.ID == TutorialQuestPrefix + (tutorialFight - 1).ToString("000");
	}

	#endregion

	#region Tag and turns

	/// <summary>
	/// The tile switches a wrestler must wait before tagging out: TagCooldown less its link and
	/// boost reductions, never below 0.
	/// </summary>
	public int GetTagCooldown(PlayerState player)
	{
		int cooldown = TagCooldown;
		if (player != null && player.Wrestler != null)
		{
			cooldown -= Singleton<BoostController>.Instance.GetTagCounterReduce(TagCooldown, player, player.Type == PlayerType.Opponent);
		}
		return Mathf.Max(0, cooldown);
	}

	/// <summary>
	/// The tag (switch) counter of a side: 0 the user's, any other the opponent's.
	/// </summary>
	public int GetSwitchCounter(int playerIndex)
	{
		return (playerIndex == (int)PlayerType.User) ? playerSwitchCounter : opponentSwitchCounter;
	}

	/// <summary>
	/// Moves a side's tag counter by amount, kept between 0 (tag ready) and its wrestler's tag
	/// cooldown, and shows the new count.
	/// </summary>
	public void AddSwitchCounter(int playerIndex, int amount)
	{
		if (playerIndex == (int)PlayerType.User)
		{
			playerSwitchCounter = Mathf.Clamp(playerSwitchCounter + amount, 0, GetTagCooldown(Players[(int)PlayerType.User]));
			Singleton<BattleHudController>.Instance.UpdatePlayerSwitchCounter();
		}
		else
		{
			opponentSwitchCounter = Mathf.Clamp(opponentSwitchCounter + amount, 0, GetTagCooldown(Players[(int)PlayerType.Opponent]));
			Singleton<BattleHudController>.Instance.UpdateOpponentSwitchCounter();
		}
	}

	/// <summary>
	/// Banks one extra turn for the side playing now.
	/// </summary>
	private void IncrementExtraTurnCount()
	{
		extraTurnCount++;
		if (enableAIvsAILogging && currentPlayer != null)
		{
			AIvsAIWrestlerStats stats = GetAIvsAIWrestlerStats(currentPlayer);
			if (stats != null)
			{
				stats.extraTurnsAwarded++;
			}
		}
	}

	/// <summary>
	/// Spends a banked extra turn; the turn it starts counts as an extra turn until the next turn
	/// begins.
	/// </summary>
	private void DecrementExtraTurnCount()
	{
		if (extraTurnCount <= 0)
		{
			return;
		}
		extraTurnCount--;
		takingExtraTurn = true;
		if (enableAIvsAILogging && currentPlayer != null)
		{
			AIvsAIWrestlerStats stats = GetAIvsAIWrestlerStats(currentPlayer);
			if (stats != null)
			{
				stats.extraTurnsTaken++;
			}
		}
	}

	/// <summary>
	/// True when the side at playerIndex has a turn-skipping effect left on it and is neither
	/// pinned nor in a submission. The effect counts down at the other side's turn start.
	/// </summary>
	private bool ShouldSkipTurn(int playerIndex)
	{
		PlayerState player = Players[playerIndex];
		if (player == null || player.pinned || player.inSubmission)
		{
			return false;
		}
		return player.recurringEffectList.Exists(e => e != null && e.endsTurn && e.turnsLeft > 0);
	}

	/// <summary>
	/// The combos counted in the current turn's matches.
	/// </summary>
	public int GetComboCount()
	{
		return mTEMPComboCount;
	}

	/// <summary>
	/// Shows the statuses of the side whose turn starts, one banner after another; the turn start
	/// waits on updatingStatusDisplay, which is cleared at the end even if the display fails.
	/// </summary>
	private IEnumerator UpdateStatusDisplayCoroutine()
	{
		updatingStatusDisplay = true;
		if (Singleton<StatusDisplayController>.HasInstance)
		{
			IEnumerator stack = Singleton<StatusDisplayController>.Instance.ShowStatusStack();
			while (true)
			{
				bool more;
				try
				{
					more = stack.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogError("WPGame: status display failed: " + e);
					more = false;
				}
				if (!more)
				{
					break;
				}
				yield return stack.Current;
			}
		}
		updatingStatusDisplay = false;
	}

	/// <summary>
	/// Sets the submission help text for the side whose turn starts while it is held: the escape
	/// hint for a human, the plain call for the computer.
	/// </summary>
	private void UpdateSubmissionMessage(PlayerState player)
	{
		Text label = Singleton<BattleHudController>.Instance.SubmissionMessageText;
		if (label == null || player == null || !player.inSubmission)
		{
			return;
		}
		label.text = IsHuman(player.Type.IntValue) ? PlayerSubmissionMessage : AISubmissionMessage;
	}

	#endregion

	#region Move effects

	/// <summary>
	/// Raises (or, with a negative amount, lowers) the level of the side's moves of that colour by
	/// amount, never below 1, until its next move of that colour ends.
	/// </summary>
	public void IncreaseAbilityLevel(int playerIndex, GemType color, int amount)
	{
		if (playerIndex < 0 || playerIndex >= Players.Length || Players[playerIndex] == null)
		{
			return;
		}
		foreach (AbilityState ability in Players[playerIndex].AbilitySet)
		{
			if (!IsAbilityOfColor(ability, color))
			{
				continue;
			}
			int before = ability.Item.AbilityLevel;
			int after = Mathf.Max(1, before + amount);
			ability.Item.AbilityLevel = after;

			int total;
			increasedAbilityLevels.TryGetValue(ability, out total);
			increasedAbilityLevels[ability] = total + (after - before);
		}
	}

	/// <summary>
	/// Undoes every level change IncreaseAbilityLevel made to the side's moves of that colour.
	/// </summary>
	private void ClearIncreasedAbilityLevel(int playerIndex, GemType color)
	{
		if (playerIndex < 0 || playerIndex >= Players.Length || Players[playerIndex] == null)
		{
			return;
		}
		foreach (AbilityState ability in Players[playerIndex].AbilitySet)
		{
			int change;
			if (IsAbilityOfColor(ability, color) && increasedAbilityLevels.TryGetValue(ability, out change))
			{
				ability.Item.AbilityLevel = Mathf.Max(1, ability.Item.AbilityLevel - change);
				increasedAbilityLevels.Remove(ability);
			}
		}
	}

	/// <summary>
	/// Level changes still pending when the battle goes away are undone, so they never reach the
	/// player's saved moves.
	/// </summary>
	protected override void OnDestroy()
	{
		foreach (KeyValuePair<AbilityState, int> pair in increasedAbilityLevels)
		{
			if (pair.Key != null && pair.Key.Item != null)
			{
				pair.Key.Item.AbilityLevel = Mathf.Max(1, pair.Key.Item.AbilityLevel - pair.Value);
			}
		}
		increasedAbilityLevels.Clear();
		base.OnDestroy();
	}

	private static bool IsAbilityOfColor(AbilityState ability, GemType color)
	{
		return ability != null && ability.Item != null && ability.Item.Form != null && ability.Item.Form.CType == color;
	}

	/// <summary>
	/// The side at playerIndex deals percent more damage while it is pinned, until the pin breaks.
	/// </summary>
	public void IncreaseDamageWhilePinned(int playerIndex, int percent)
	{
		if (playerIndex < 0 || playerIndex >= Players.Length || Players[playerIndex] == null)
		{
			return;
		}
		Players[playerIndex].IncreaseDamageWhilePinned(percent);
	}

	#endregion

	#region Health countdown

	/// <summary>
	/// The loot gems the whole health countdown can give (MiscParams.HealthCountdownMaxLootGems).
	/// </summary>
	public static int GetHealthCountdownMaxLootGemCount()
	{
		return MiscParams.HealthCountdownMaxLootGems;
	}

	/// <summary>
	/// The countdown notches along one health bar: one for each loot gem of the whole countdown,
	/// which is also the unit the countdown's progress moves in.
	/// </summary>
	public static int GetHealthCountdownNotchesPerHealthBar()
	{
		return GetHealthCountdownMaxLootGemCount();
	}

	#endregion

	#region AI

	/// <summary>
	/// The computer's rating of using a ready move now, from the move script's CalcPriorityFor
	/// method in AbilityTriggerScriptPriorities. A move whose script has no rating gets the base
	/// priority; one whose rating fails gets 0 (not worth using).
	/// </summary>
	private int CalcAIAbilityPriority(PlayerState player, AbilityState ability)
	{
		if (ability == null || ability.Item == null || ability.Item.Form == null)
		{
			return 0;
		}
		string scriptName = ability.Item.Form.TriggerScript;
		MethodInfo method = string.IsNullOrEmpty(scriptName) ? null : typeof(AbilityTriggerScriptPriorities).GetMethod("CalcPriorityFor" + scriptName, BindingFlags.Public | BindingFlags.Static);
		if ((object)method == null)
		{
			return AbilityTriggerScriptPriorities.BASE_PRIORITY;
		}

		Dictionary<string, object> values = ability.ScriptValues(ScriptTriggerType.Ability);
		values["TriggerScriptData"] = null;
		try
		{
			object result = method.Invoke(null, new object[] { values });
			return (result is int) ? (int)result : 0;
		}
		catch (TargetInvocationException e)
		{
			Debug.LogWarning("WPGame: no AI rating for " + scriptName + " of " + (player != null ? player.Type.ToString() : "?") + ": " + e.InnerException);
			return 0;
		}
	}

	/// <summary>
	/// The computer picks the cells a move asks for: selectionCount cells, a short pause before
	/// each, each a random cell with a gem that is not already chosen (of matchGemType unless
	/// None). It stops early when no cell fits, then confirms with a null cell.
	/// </summary>
	private IEnumerator PlayerAI_SelectGridCell(int playerIndex, int selectionCount, Action<PZGameGridCell> callback, Action updateCallback, GemType matchGemType)
	{
		for (int picked = 0; picked < selectionCount; picked++)
		{
			yield return new WaitForSeconds(AISelectGridCellDelay);
			while (tutorialPause)
			{
				yield return null;
			}

			PZGameGridCell cell = ChooseAISelectGridCell(matchGemType);
			if (cell == null)
			{
				break;
			}
			callback(cell);
			if (updateCallback != null)
			{
				updateCallback();
			}
		}

		yield return new WaitForSeconds(AISelectGridCellDelay);
		callback(null);
	}

	private PZGameGridCell ChooseAISelectGridCell(GemType matchGemType)
	{
		PZGameBoard board = PZGameBoard.Instance;
		List<PZGameGridCell> candidates = new List<PZGameGridCell>();
		for (int y = 0; y < board.gridHeight; y++)
		{
			for (int x = 0; x < board.gridWidth; x++)
			{
				PZGameGridCell cell = board.GetGridCell(x, y);
				if (cell == null || cell.block == null || cell.block.isBeingDestroyed || AbilityHelp.Instance.IsGridCellSelected(cell))
				{
					continue;
				}
				if (matchGemType != GemType.None && !PZGameBlock.DoBlockColorsMatch(cell.block.gemType, matchGemType, PZGameBlock.BlockColorMatchType.MatchAll))
				{
					continue;
				}
				candidates.Add(cell);
			}
		}
		return (candidates.Count > 0) ? candidates[LORNETIARandom.GetRandomIndex(candidates.Count)] : null;
	}

	#endregion

	#region AI vs AI log

	/// <summary>
	/// Appends the finished AI-vs-AI match as one row to AIvsAILog_&lt;match type&gt;.csv in the
	/// persistent data folder, writing the column headings first when the file is new: the match,
	/// then each wrestler's stats and each of its moves' stats.
	/// </summary>
	private void SaveAIvsAILogFile()
	{
		AIvsAILogInfo log = aivsaiLogInfo;
		if (log == null)
		{
			return;
		}

		List<string> headings = new List<string> { "MatchId", "MatchType", "MatchIndex", "MatchRunCount", "GameTime", "RealTime" };
		List<string> values = new List<string>
		{
			log.matchId,
			log.matchType.ToString(),
			log.currentMatchIndex.ToString(),
			log.currentMatchCount.ToString(),
			(log.gameEndTime_gametime - log.gameStartTime_gametime).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
			(log.gameEndTime_realtime - log.gameStartTime_realtime).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
		};

		string[] statNames = { "ID", "Win", "Level", "MaxHP", "StartingHP", "TurnCount", "TotalDamageDealt", "DestroyedGemCount", "ExtraTurnsAwarded", "ExtraTurnsTaken", "PinnedCount", "PinnedKickoutCount", "SubmissionCount", "SubmissionBreakCount", "CascadeCount", "FourMatchCount" };
		for (int i = 0; i < AllPlayers.Length; i++)
		{
			string prefix = "Wrestler" + (i + 1) + "_";
			foreach (string statName in statNames)
			{
				headings.Add(prefix + statName);
			}

			AIvsAIWrestlerStats stats = (i < log.wrestlerStats.Count) ? log.wrestlerStats[i] : null;
			if (stats != null)
			{
				values.Add(stats.ID.ToString());
				values.Add(stats.win ? "1" : "0");
				values.Add(stats.level.ToString());
				values.Add(stats.maxHP.ToString());
				values.Add(stats.startingHP.ToString());
				values.Add(stats.turnCount.ToString());
				values.Add(stats.totalDamageDealt.ToString());
				values.Add(stats.destroyedGemCount.ToString());
				values.Add(stats.extraTurnsAwarded.ToString());
				values.Add(stats.extraTurnsTaken.ToString());
				values.Add(stats.pinnedCount.ToString());
				values.Add(stats.pinnedKickoutCount.ToString());
				values.Add(stats.submissionCount.ToString());
				values.Add(stats.submissionBreakCount.ToString());
				values.Add(stats.cascadeCount.ToString());
				values.Add(stats.fourMatchCount.ToString());
			}
			else
			{
				for (int s = 0; s < statNames.Length; s++)
				{
					values.Add(string.Empty);
				}
			}

			int abilityCount = (AllPlayers[i] != null) ? AllPlayers[i].AbilitySet.Count : 0;
			for (int j = 0; j < abilityCount; j++)
			{
				headings.Add(GetAbilityColumnHeadings(i, j));
				values.Add(GetAbilityColumnValues(i, j));
			}
		}

		string path = Path.Combine(Application.persistentDataPath, "AIvsAILog_" + log.matchType + ".csv");
		StringBuilder text = new StringBuilder();
		if (!File.Exists(path))
		{
			text.AppendLine(string.Join(",", headings.ToArray()));
		}
		text.AppendLine(string.Join(",", values.ToArray()));
		try
		{
			File.AppendAllText(path, text.ToString());
		}
		catch (IOException e)
		{
			Debug.LogError("WPGame: could not write the AI-vs-AI log " + path + ": " + e.Message);
		}
	}

	#endregion
}
