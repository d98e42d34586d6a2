/*
 * Prepares a new match: it resets per-match flags, reads the game mode and active quest from
 * PlayerInfoScript, and may replace that quest. It then builds the player arrays and team
 * groupings for the quest's MatchType, gives each player a wrestler and sets that mode's counters,
 * and finally fills consumables and the battle HUD. Setup has to run its two MatchType switches in
 * order, because the first creates the PlayerState objects that the second initializes. Players
 * always holds the two active combatants, user side at index 0 and opponent side at index 1, while
 * AllPlayers holds every participant. ScheduleClearPinGemCount sets a flag that
 * ClearPinStateAfterKickedoutByMove later uses and then resets.
 */
using System;
using System.Linq;
using UnityEngine;

public partial class WPGame : Singleton<WPGame> {

    /// <summary>
    /// Runs from top to bottom with no early return and sets doneSetupMatch only at the very end.
    /// The steps are ordered so that quest-dependent data, then players, then wrestlers, then the
    /// HUD are each ready before the next step reads them.
    /// </summary>
    public void Setup() {
		SetupBattleTexture();

        // These flags are reset so that calling Setup again on the same singleton does not carry
        // match-over, pause-lock or ability state over from the previous match.
        isMatchOver = false;
        isInHealthCountdown = false;
        matchOverPauseLock = false;
        usingAbility = false;
        usingAbilityState = null;
		outcomeTrigger = OutcomeTrigger.none;

		//Disable toasts
		if (Singleton<ToastController>.HasInstance) {
			Singleton<ToastController>.Instance.block = true;
		}

		// The three quest-specific data lookups below use the quest ID and the saved difficulty.
		// They read questData as it stands when Setup is entered, before the AI-vs-AI, faction
		// feud or tutorial overrides below can replace it, and each is null when no quest is
		// active.
		fightCardMode = Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard;
        factionFeudMode = Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud;
		QuestData questData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
		CurrentMatchSurvivalMatchData = questData != null ? SurvivalMatchDataManager.Instance.GetDataWithDifficulty(questData.ID,Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty()) : null;
		CurrentMatchAlternateGemRateData = questData != null ? AlternateGemWeightDataManager.Instance.GetDataWithDifficulty(questData.ID,Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty()) : null;
		CurrentMatchGemModSpawnData = questData != null ? GemModSpawnDataManager.Instance.GetDataWithDifficulty(questData.ID,Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty()) : null;

		// The sub-match flags come from the currently active quest's ListSubMatchType. When there
		// is no quest, or its list is null, all three flags are false.
		if (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest != null && Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ListSubMatchType != null) {
			hasAlterGemWeightMode = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ListSubMatchType.Contains(SpecialSubMatchType.AlternateGemRate);
			hasGenModSpawnMode = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ListSubMatchType.Contains(SpecialSubMatchType.GemModSpawn);
			isSurvivalMatch = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ListSubMatchType.Contains(SpecialSubMatchType.Survival);
		} else {
			hasAlterGemWeightMode = false;
			hasGenModSpawnMode = false;
			isSurvivalMatch = false;
		}

		// This assumes CurrentMatchSurvivalMatchData was found for the quest. A survival quest
		// with no survival data for this difficulty would reach this line with a null reference.
		if (isSurvivalMatch) {
			survivalTurnsLeft = CurrentMatchSurvivalMatchData.TurnCount;
		}

		// "auto" is the default match id. It is replaced only when the AIvsAISettings resource
		// loads, has matches, and currentAIvsAIMatchIndex is in range. For example, with three
		// matches and index 3, nothing here changes.
		matchIdForAIvsAI = "auto";
		if (useAIvsAISettings) {
			var aiSettings = (AIvsAISettings)Resources.Load("AIvsAISettings", typeof(AIvsAISettings));
			if (aiSettings != null && aiSettings.matches != null && aiSettings.matches.Length > 0 && currentAIvsAIMatchIndex >= 0 && currentAIvsAIMatchIndex < aiSettings.matches.Length) {
				// If a quest with that match type is found, it becomes both questData and the
				// active quest. If none is found, the quest from entry is kept, but the configured
				// matchId is still recorded.
				var questName = FindQuestNameForSpecialMatchType(aiSettings.matches[currentAIvsAIMatchIndex].matchType);
				if (questName != null) {
					questData = QuestDataManager.Instance.GetDataWithDifficulty(questName,Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
					Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(questData, questData.League);
				}
				matchIdForAIvsAI = aiSettings.matches[currentAIvsAIMatchIndex].matchId;
			}
		}

		//Set currentQuest to be FF nxt chapter
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud) {
			// Faction feud replaces whatever quest was chosen above, including one picked from
			// AI-vs-AI settings.
			questData = QuestDataManager.Instance.GetDataWithDifficulty("Q_NXT_001",Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
			Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(questData, questData.League);
		}

		bool beatTutorialFight1 = Singleton<TutorialController>.Instance.IsBlockComplete("Fight1");

		//Set currentQuest in case we are launching from m.s.e.
        if (questData == null || (!beatTutorialFight1 && !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)) {
			// Runs when no quest was resolved, or when the Fight1 tutorial block is incomplete
			// outside PVP. In that second case it overrides even an active quest. For example, an
			// unfinished Fight1 in a non-PVP match gives "Q_FTUE_000", and faction feud still
			// takes precedence over both fallback names.
			string questName = beatTutorialFight1 ? "Prototype2" : "Q_FTUE_000";
			if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
				questName = "Q_NXT_001";
			questData = QuestDataManager.Instance.GetDataWithDifficulty(questName,Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
			Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(questData, questData.League);
        }

        //Setup hud
		Singleton<BattleHudController>.Instance.Init();

		// Custom matches
		switch (questData.MatchType) {
			// This first switch only allocates PlayerState objects and groups them by side;
			// wrestlers are assigned in the second switch. Each side's first member goes into
			// Players, so GetPlayer((PlayerType)0) and GetPlayer((PlayerType)1) return the active
			// user and the active opponent.
			case SpecialMatchType.TagTeam: {
				AllPlayers = new PlayerState[4];
				AllPlayers[0] = PlayerState.Create(PlayerType.User, 0);
				AllPlayers[1] = PlayerState.Create(PlayerType.User, 1);
				AllPlayers[2] = PlayerState.Create(PlayerType.Opponent, 2);
				AllPlayers[3] = PlayerState.Create(PlayerType.Opponent, 3);
				// In tag team, AllPlayers holds both users first and then both opponents, so the
				// active opponent is AllPlayers[2], not AllPlayers[1].
				Players = new PlayerState[2] { AllPlayers[0], AllPlayers[2] };
				UserPlayers = new PlayerState[2] { AllPlayers[0], AllPlayers[1] };
				OpponentPlayers = new PlayerState[2] { AllPlayers[2], AllPlayers[3] };
			} break;

			case SpecialMatchType.TripleThreat: {
				AllPlayers = new PlayerState[3];
				AllPlayers[0] = PlayerState.Create(PlayerType.User, 0);
				AllPlayers[1] = PlayerState.Create(PlayerType.Opponent, 1);
				AllPlayers[2] = PlayerState.Create(PlayerType.Opponent, 2);
				Players = new PlayerState[2] { AllPlayers[0], AllPlayers[1] };
				UserPlayers = new PlayerState[1] { AllPlayers[0] };
				OpponentPlayers = new PlayerState[2] { AllPlayers[1], AllPlayers[2] };
			} break;

			case SpecialMatchType.FatalFourWay: {
				AllPlayers = new PlayerState[4];
				AllPlayers[0] = PlayerState.Create(PlayerType.User, 0);
				AllPlayers[1] = PlayerState.Create(PlayerType.Opponent, 1);
				AllPlayers[2] = PlayerState.Create(PlayerType.Opponent, 2);
				AllPlayers[3] = PlayerState.Create(PlayerType.Opponent, 3);
				Players = new PlayerState[2] { AllPlayers[0], AllPlayers[1] };
				UserPlayers = new PlayerState[1] { AllPlayers[0] };
				OpponentPlayers = new PlayerState[3] { AllPlayers[1], AllPlayers[2], AllPlayers[3] };
			} break;

			case SpecialMatchType.SixMenTagMatch: {
				AllPlayers = new PlayerState[6];
				AllPlayers[0] = PlayerState.Create(PlayerType.User, 0);
				AllPlayers[1] = PlayerState.Create(PlayerType.User, 1);
				AllPlayers[2] = PlayerState.Create(PlayerType.User, 2);
				AllPlayers[3] = PlayerState.Create(PlayerType.Opponent, 3);
				AllPlayers[4] = PlayerState.Create(PlayerType.Opponent, 4);
				AllPlayers[5] = PlayerState.Create(PlayerType.Opponent, 5);
				Players = new PlayerState[2] { AllPlayers[0], AllPlayers[3] };
				UserPlayers = new PlayerState[3] { AllPlayers[0], AllPlayers[1], AllPlayers[2] };
				OpponentPlayers = new PlayerState[3] { AllPlayers[3], AllPlayers[4], AllPlayers[5] };
			} break;

			// The array size follows the quest's opponent wrestler count. For example, a count of
			// 3 gives AllPlayers of length 4, OpponentPlayers {1,2,3} and Players {0,1}, so the
			// first opponent starts as the active one.
			case SpecialMatchType.Gauntlet: {
				int opponentCount = questData.GetOpponentWrestlerCount();
				AllPlayers = new PlayerState[opponentCount + 1];
				AllPlayers[0] = PlayerState.Create(PlayerType.User, 0);
				OpponentPlayers = new PlayerState[opponentCount];
				for (int i = 0; i < opponentCount; i++) {
					AllPlayers[i + 1] = PlayerState.Create(PlayerType.Opponent, i + 1);
					OpponentPlayers[i] = AllPlayers[i + 1];
				}
				Players = new PlayerState[2] { AllPlayers[0], AllPlayers[1] };
				UserPlayers = new PlayerState[1] { AllPlayers[0] };
			} break;

			// Every type without its own case, including Single, Ladder, IronMan, CageMatch and
			// Hardcore, uses the plain one-against-one layout.
			default: {
				AllPlayers = new PlayerState[2];
				AllPlayers[0] = PlayerState.Create(PlayerType.User, 0);
				AllPlayers[1] = PlayerState.Create(PlayerType.Opponent, 1);
				Players = new PlayerState[2] { AllPlayers[0], AllPlayers[1] };
				UserPlayers = new PlayerState[1] { AllPlayers[0] };
				OpponentPlayers = new PlayerState[1] { AllPlayers[1] };
			} break;
		}

        // Teams[0] is the user side and Teams[1] the opponent side. Each holds the same array
        // objects as UserPlayers and OpponentPlayers, not copies of them.
        Teams = new TeamInfo[2] { new TeamInfo(), new TeamInfo() };
        Teams[0].players = UserPlayers;
        Teams[1].players = OpponentPlayers;

		// The user wrestler comes from state slot 0 and otherwise from the save's current
		// wrestler. The opponent falls back to a new wrestler built from the quest's SetLoadout.
		// Both are reused as the first wrestler of each side in most cases below.
		WrestlerItem userWrestler = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0];
		if (userWrestler == null) {
			userWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
		}

		WrestlerItem opponentWrestler = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[0];
		if (opponentWrestler == null) {
			opponentWrestler = new WrestlerItem(questData.SetLoadout);
		}

		Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight3_Init");

		// Each case below sets these portrait arrays before PopulateHeroHUD reads them at the end
		// of Setup.
		userPortraitIndices = null;
		opponentPortraitIndices = null;

		// Setup match specific data
		switch (questData.MatchType) {
			// The default label here also catches any match type that has no case of its own in
			// this switch.
			case SpecialMatchType.Single:
			default: {
				AllPlayers[0].Init(PlayerType.User, userWrestler);
				AllPlayers[1].Init(PlayerType.Opponent, opponentWrestler);
				userPortraitIndices = new int[] { 0 };
				opponentPortraitIndices = new int[] { 1 };
			} break;

			// Each extra wrestler is chosen in this order: state slot, then save data, then a
			// debug override, which wins whenever GetDebugWrestler returns non-null. The second
			// user wrestler falls back to a random wrestler only if all of those are null.
			case SpecialMatchType.TagTeam: {
				userWrestler = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0];
				if (userWrestler == null) {
					userWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
				}
				if (GetDebugWrestler(0, 0) != null)
					userWrestler = GetDebugWrestler(0, 0);
				WrestlerItem userWrestler2 = null;
				if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers != null && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length > 1) {
					userWrestler2 = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[1];
				}
				if (userWrestler2 == null) {
					userWrestler2 = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetSecondWrestler();
				}
				if (GetDebugWrestler(0, 1) != null)
					userWrestler2 = GetDebugWrestler(0, 1);
				if (userWrestler2 == null) {
					userWrestler2 = GetRandomWrestler();
				}

				WrestlerItem opponentWrestler2 = null;
				if (Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers != null && Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length > 1) {
					opponentWrestler2 = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[1];
				}
				if (opponentWrestler2 == null) {
					// A missing second opponent is built from SetLoadouts[1], so a tag team quest
					// needs at least two loadouts in that list.
					opponentWrestler2 = new WrestlerItem(questData.SetLoadouts[1]);
				}
				if (GetDebugWrestler(1, 1) != null)
					opponentWrestler2 = GetDebugWrestler(1, 1);

				AllPlayers[0].Init(PlayerType.User, userWrestler);
				AllPlayers[1].Init(PlayerType.User, userWrestler2);
				AllPlayers[2].Init(PlayerType.Opponent, opponentWrestler);
				AllPlayers[3].Init(PlayerType.Opponent, opponentWrestler2);
				userPortraitIndices = new int[] { 0, 2 };
				opponentPortraitIndices = new int[] { 1, 3 };

				// The switch counters start from GetTagCooldown of each side's active player. All
				// overcharge counters start at zero for both sides.
				currentOpponentIndex = 0;
				opponentSwitchCounter = GetTagCooldown(Players[1]);
				currentPlayerIndex = 0;
				playerSwitchCounter = GetTagCooldown(Players[0]);
				playerTagOverchargeInactive = 0;
				playerTagOverchargeActive = 0;
				playerTagOverchargeTurnsLeft = 0;
				opponentTagOverchargeInactive = 0;
				opponentTagOverchargeActive = 0;
				opponentTagOverchargeTurnsLeft = 0;

				// The final picks, including any debug or random wrestler, are written back to the
				// state slots so that later reads of PlayerWrestlers see the wrestlers actually
				// used.
				Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0] = AllPlayers[0].Wrestler;
				Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[1] = AllPlayers[1].Wrestler;
			} break;

			// The user and the first opponent are the wrestlers resolved before the switch. Only
			// the extra opponent needs its own lookup, which uses the same state, loadout and
			// debug precedence as in tag team.
			case SpecialMatchType.TripleThreat: {
				WrestlerItem oppWrestler2 = null;
				if (Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers != null && Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length > 1) {
					oppWrestler2 = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[1];
				}
				if (oppWrestler2 == null) {
					oppWrestler2 = new WrestlerItem(questData.SetLoadouts[1]);
				}
				if (GetDebugWrestler(1, 1) != null)
					oppWrestler2 = GetDebugWrestler(1, 1);

				AllPlayers[0].Init(PlayerType.User, userWrestler);
				AllPlayers[1].Init(PlayerType.Opponent, opponentWrestler);
				AllPlayers[2].Init(PlayerType.Opponent, oppWrestler2);
				userPortraitIndices = new int[] { 0 };
				opponentPortraitIndices = new int[] { 1, 3 };

				currentOpponentIndex = 0;
                // This match type uses a fixed switch count instead of GetTagCooldown, and it does
                // not set currentPlayerIndex because the user side has only one wrestler.
                opponentSwitchCounter = 5;
			} break;

			case SpecialMatchType.FatalFourWay: {
				WrestlerItem oppWrestler2 = null;
				if (Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers != null && Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length > 1) {
					oppWrestler2 = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[1];
				}
				if (oppWrestler2 == null) {
					oppWrestler2 = new WrestlerItem(questData.SetLoadouts[1]);
				}
				if (GetDebugWrestler(1, 1) != null)
					oppWrestler2 = GetDebugWrestler(1, 1);

				// The third opponent reads state slot 2 and SetLoadouts[2], so a four-way quest
				// needs three loadouts when the state slots are empty.
				WrestlerItem oppWrestler3 = null;
				if (Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers != null && Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length > 2) {
					oppWrestler3 = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[2];
				}
				if (oppWrestler3 == null) {
					oppWrestler3 = new WrestlerItem(questData.SetLoadouts[2]);
				}
				if (GetDebugWrestler(1, 2) != null)
					oppWrestler3 = GetDebugWrestler(1, 2);

				AllPlayers[0].Init(PlayerType.User, userWrestler);
				AllPlayers[1].Init(PlayerType.Opponent, opponentWrestler);
				AllPlayers[2].Init(PlayerType.Opponent, oppWrestler2);
				AllPlayers[3].Init(PlayerType.Opponent, oppWrestler3);
				userPortraitIndices = new int[] { 0 };
				opponentPortraitIndices = new int[] { 1, 3, 5 };

				currentOpponentIndex = 0;
                // Like triple threat, this uses a fixed switch count instead of a cooldown lookup.
                opponentSwitchCounter = 3;
			} break;

			case SpecialMatchType.SixMenTagMatch: {
				userWrestler = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0];
				if (userWrestler == null) {
					userWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
				}
				if (GetDebugWrestler(0, 0) != null)
					userWrestler = GetDebugWrestler(0, 0);

				WrestlerItem userWrestler2 = null;
				if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers != null && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length > 1) {
					userWrestler2 = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[1];
				}
				if (userWrestler2 == null) {
					userWrestler2 = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetSecondWrestler();
				}
				if (GetDebugWrestler(0, 1) != null)
					userWrestler2 = GetDebugWrestler(0, 1);

				WrestlerItem userWrestler3 = null;
				if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers != null && Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers.Length > 2) {
					userWrestler3 = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[2];
				}
				if (userWrestler3 == null) {
					// The third user wrestler is looked up from save data using the second
					// wrestler's Form ID. If the second wrestler is still null at this point, the
					// third is null unless a debug override supplies one.
					userWrestler3 = userWrestler2 != null ? Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetThirdWrestler(userWrestler2.Form.ID) : null;
				}
				if (GetDebugWrestler(0, 2) != null)
					userWrestler3 = GetDebugWrestler(0, 2);

				WrestlerItem opponentWrestler2 = null;
				if (Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers != null && Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length > 1) {
					opponentWrestler2 = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[1];
				}
				if (opponentWrestler2 == null) {
					opponentWrestler2 = new WrestlerItem(questData.SetLoadouts[1]);
				}
				if (GetDebugWrestler(1, 1) != null)
					opponentWrestler2 = GetDebugWrestler(1, 1);

				WrestlerItem opponentWrestler3 = null;
				if (Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers != null && Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length > 2) {
					opponentWrestler3 = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[2];
				}
				if (opponentWrestler3 == null) {
					opponentWrestler3 = new WrestlerItem(questData.SetLoadouts[2]);
				}
				if (GetDebugWrestler(1, 2) != null)
					opponentWrestler3 = GetDebugWrestler(1, 2);

				AllPlayers[0].Init(PlayerType.User, userWrestler);
				AllPlayers[1].Init(PlayerType.User, userWrestler2);
				AllPlayers[2].Init(PlayerType.User, userWrestler3);
				AllPlayers[3].Init(PlayerType.Opponent, opponentWrestler);
				AllPlayers[4].Init(PlayerType.Opponent, opponentWrestler2);
				AllPlayers[5].Init(PlayerType.Opponent, opponentWrestler3);
				userPortraitIndices = new int[] { 0, 2, 4 };
				opponentPortraitIndices = new int[] { 1, 3, 5 };

				currentOpponentIndex = 0;
				opponentSwitchCounter = GetTagCooldown(Players[1]);
				currentPlayerIndex = 0;
				playerSwitchCounter = GetTagCooldown(Players[0]);
				playerTagOverchargeInactive = 0;
				playerTagOverchargeActive = 0;
				playerTagOverchargeTurnsLeft = 0;
				opponentTagOverchargeInactive = 0;
				opponentTagOverchargeActive = 0;
				opponentTagOverchargeTurnsLeft = 0;
			} break;

			case SpecialMatchType.Ladder: {
				AllPlayers[0].Init(PlayerType.User, userWrestler);
				AllPlayers[1].Init(PlayerType.Opponent, opponentWrestler);
				userPortraitIndices = new int[] { 0 };
				opponentPortraitIndices = new int[] { 1 };

				// The ladder flags start false so that a ladder state from an earlier match does
				// not end this one.
				inLadderState = false;
				ladderWin = false;
			} break;

			case SpecialMatchType.IronMan: {
				AllPlayers[0].Init(PlayerType.User, userWrestler);
				AllPlayers[1].Init(PlayerType.Opponent, opponentWrestler);
				userPortraitIndices = new int[] { 0 };
				opponentPortraitIndices = new int[] { 1 };

				// The turn budget is copied from IronManMatchLength, and both side scores start at
				// zero with sudden death off.
				ironManTurnsLeft = IronManMatchLength;
                ironManScores = new int[] { 0, 0 };
                ironManSuddenDeath = false;
                ironManMatchOver = false;
			} break;

			// Gauntlet
			case SpecialMatchType.Gauntlet: {
				AllPlayers[0].Init(PlayerType.User, userWrestler);
				AllPlayers[1].Init(PlayerType.Opponent, opponentWrestler);
				// The later opponents are set up too, since the wrestler load and the intro use
				// every player; each is set up again when its turn in the gauntlet comes.
				for (int i = 1; i < OpponentPlayers.Length; i++) {
					// Opponent i in this loop takes SetLoadouts[i]. For example, with three
					// opponents, indices 1 and 2 use loadouts 1 and 2, while index 0 keeps the
					// opponent wrestler resolved earlier.
					OpponentPlayers[i].Init(PlayerType.Opponent, new WrestlerItem(questData.SetLoadouts[i]));
				}
				userPortraitIndices = new int[] { 0 };
				opponentPortraitIndices = new int[] { 1 };

				currentOpponentIndex = 0;
				// The gauntlet HUD is refreshed after currentOpponentIndex is reset, so the
				// portrait shown as active is the first opponent's.
				Singleton<BattleHudController>.Instance.UpdateGauntletHUD();
                Singleton<BattleHudController>.Instance.ShowActiveGauntletPortrait(currentOpponentIndex);
			} break;

			case SpecialMatchType.CageMatch: {
				AllPlayers[0].Init(PlayerType.User, userWrestler);
				AllPlayers[1].Init(PlayerType.Opponent, opponentWrestler);
				userPortraitIndices = new int[] { 0 };
				opponentPortraitIndices = new int[] { 1 };

				// The cage state and both sides' win counts start at zero before the cage HUD is
				// drawn.
				cageMatchState = 0;
				cageMatchWins = new int[] { 0, 0 };

				Singleton<BattleHudController>.Instance.UpdateCageMatchHUD();
			} break;

			case SpecialMatchType.Hardcore: {
				AllPlayers[0].Init(PlayerType.User, userWrestler);
				AllPlayers[1].Init(PlayerType.Opponent, opponentWrestler);
				userPortraitIndices = new int[] { 0 };
				opponentPortraitIndices = new int[] { 1 };
				// This is called after both players have wrestlers, since it runs once Init has
				// been done for this match.
				SwitchHardcoreWeapons();
			} break;
		}

		//This should only be used by the dev trainer, otherwise no boosts will be applied
        if (useAIvsAISettings && Singleton<UIManager>.Instance.DevTrainer_Active) {
            // Builds arrays of the wrestlers on each side for the boost preview. The third
            // argument is true in fight card or faction feud mode.
            Singleton<BoostController>.Instance.UpdatePreviewBoosts(
				UserPlayers.ToList().ConvertAll(p => p.Wrestler).ToArray(), 
				OpponentPlayers.ToList().ConvertAll(p => p.Wrestler).ToArray(), 
				fightCardMode || factionFeudMode);
        }

        // Must come after Teams is created, because it fills Teams[0].Consumables.
        SetupConsumables();

        //Misc
        Singleton<BattleHudController>.Instance.PopulateConsumableSlotsOnHud();
		// Players always has two entries, so this populates move tiles for PlayerType 0 and
		// PlayerType 1 only.
		for (int i = 0; i < Players.Length; i++) {
			Singleton<BattleHudController>.Instance.PopulateMoveTiles((PlayerType)i);
		}
		Singleton<BattleHudController>.Instance.PopulateHeroHUD(userPortraitIndices, opponentPortraitIndices);
		// The ladder UI is initialized for every match type, not only for ladder matches.
		LadderUIController.Instance.Init();
		inPinEvent = false;
		// This marks setup as finished, which happens only after the HUD has been populated.
		doneSetupMatch = true;
    }

    /// <summary>
    /// Fills the user team's consumable slots from the selected consumable IDs. When the
    /// Consumable_r11_Active flag is off, it returns before clearing, so any existing list is left
    /// as it is. In PVP the list is cleared and stays empty.
    /// </summary>
    public void SetupConsumables() {
        if (!Singleton<UIManager>.Instance.Consumable_r11_Active) {
            return;
        }

        var playerInfo = Singleton<PlayerInfoScript>.Instance;
        Teams[0].Consumables.Clear();

        if (playerInfo.StateData.IsPVP)
            return;

        // The per-type use limit comes from MiscParams, unless a faction feud is running, in which
        // case that feud's consumableLimit replaces it.
        int maxUses = MiscParams.ConsumableUsageLimitPerType;
        if (playerInfo.StateData.IsFactionFeud && Singleton<FactionFeudManager>.Instance.curFactionFeud != null) {
            maxUses = Singleton<FactionFeudManager>.Instance.curFactionFeud.consumableLimit;
        }

        for (int i = 0; i < playerInfo.SaveData.PlayerData.SelectedConsumableIDs.Count; i++) {
            string consumableItemID = playerInfo.SaveData.PlayerData.SelectedConsumableIDs[i];
            // Entries with no data or no ConsumableAbility are skipped without adding a slot.
            ConsumableData consumableData = ConsumableDataManager.Instance.GetData(consumableItemID, true);

            if (consumableData != null && consumableData.ConsumableAbility != null) {
                //Create AbilityItem from Consumable
                AbilityItem forcedAbility = new AbilityItem(consumableData.ConsumableAbility, false, true);
                // Each consumable's ability is wrapped in a user-side AbilityState that is stored
                // with its slot.
                AbilityState ai = AbilityState.Create(PlayerType.User, forcedAbility, true, null);

                //We check if the player has them in their inventory
                int inventoryCount = playerInfo.SaveData.ResourcesData.GetCurrencyAmount(consumableData.ConsumableCurrency.ID);

                //If they have them, add to the team's usable consumables
                int usageCount = Math.Min(maxUses, inventoryCount);

                // Uses are capped by both the limit and the stock. For example, a limit of 3 with
                // 1 owned gives 1 use, and 0 owned still adds a slot with 0 uses.
                Teams[0].Consumables.Add(new TeamInfo.ConsumableInfo(consumableItemID, usageCount, ai));
            }
        }
    }

    /// <summary>
    /// Returns the ID of the first quest, in data order, that has the given match type and a
    /// SetLoadout. Quests with ContainsDumbAI are only accepted on the second pass. For example, if
    /// the only candidate contains dumb AI, it is returned on pass 1. The method returns null when
    /// no quest qualifies.
    /// </summary>
    private string FindQuestNameForSpecialMatchType(SpecialMatchType matchType) {
		var qdm = QuestDataManager.Instance;
		var count = qdm.GetDataCount();

		//Two passes, the first pass only takes quests without dumb AI
		for (int pass = 0; pass < 2; pass++) {
			for (int i = 0; i < count; i++)
			{
				var q = qdm.GetData(i);
				if (q.MatchType == matchType && q.SetLoadout != null) {
					if (pass > 0 || !q.ContainsDumbAI()) {
						return q.ID;
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Indexes the two-entry Players array by side, so it returns the currently active combatant of
	/// that side.
	/// </summary>
	public PlayerState GetPlayer(PlayerType player) {
		return Players[(int)player];
	}
	/// <summary>
	/// Indexes AllPlayers, which covers every participant, including inactive tag partners and
	/// gauntlet opponents.
	/// </summary>
	public PlayerState GetPlayer(int allPlayersIndex) {
		return AllPlayers[allPlayersIndex];
	}

	public GameState GetCurrentGameState() {
		return mGameState;
	}


    /// <summary>
    /// Only sets the flag; the pin state itself is cleared later by
    /// ClearPinStateAfterKickedoutByMove.
    /// </summary>
    public void ScheduleClearPinGemCount() {
        ClearPinnedGemCountWhenTurnStart = true;
    }


    public void ClearPinStateAfterKickedoutByMove() {
        // When kicked out of pin by a move, need to clear the pin state at the start of the animation,
        // not at the start of the resolve timer like AI can, so that the player can't abuse the hacked kickout count.
        if (ClearPinnedGemCountWhenTurnStart) {
            // When the clear was scheduled, this resets the pinned gem count and pinned flag on
            // both active players, skipping null slots.
            for (int i = 0; i < Players.Length; i++ ) {
                if (Players[i] != null) {
                    Players[i].pinnedGemCount = 0;
                    Players[i].pinned = false;
                }
            }
        }
        // The flag is reset whether or not a clear was scheduled, so each scheduled clear is used
        // at most once.
        ClearPinnedGemCountWhenTurnStart = false;
    }
}
