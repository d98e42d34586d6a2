/*
 * Enums for the match state machine, each player's camera layer, and the upgrade sequence modes.
 */
using UnityEngine;

/// <summary>
/// Turn phases appear once for each side, P1 first and then P2, in matching order.
/// </summary>
public enum GameState
{
	LoadingData,
	LoadingLevel,
	WaitForLevelLoad,
	Intro,
	WrestlerEntrance,
	WrestlerEntranceWaiting,
	WaitForIntro,
	Waiting,
	Idle,
	P1Cooldown,
	P1TurnBanner,
	P1TurnStart,
	P1Reshuffling,
	P1RandomColorGems,
	P1CountdownGems,
	P1AI,
	P1Turn,
	P1TurnContinue,
	P1TurnLose,
	P1PlayingMove,
	P1InvalidMove_Wait,
	P1InvalidMove,
	P1Ability,
	P1AbilityUserInput,
	P2Cooldown,
	P2TurnBanner,
	P2TurnStart,
	P2Reshuffling,
	P2RandomColorGems,
	P2CountdownGems,
	P2AI,
	P2Turn,
	P2TurnContinue,
	P2TurnLose,
	P2PlayingMove,
	P2InvalidMove_Wait,
	P2InvalidMove,
	P2Ability,
	P2AbilityUserInput,
	P1Defeated,
	P1Defeated_WaitFor3Count,
	P2Defeated,
	P2Defeated_WaitFor3Count,
	HealthCountdown,
	HealthCountdown_WaitForIcons,
	HealthCountdown_LootGems,
	HealthCountdown_LootCascade,
	P1Victory,
	P2Victory,
	WaitForRetry,
	GauntletNextOpponent,
	P1TagSwitch,
	P2TagSwitch,
	P1PinSave,
	P2PinSave,
	UpdateStatusDisplay,
	P1ForceTag,
	P2ForceTag,
	UserSelectGridCell,
	OpponentSelectGridCell,
	P1PartnerSave,
	P2PartnerSave,
	// The end of a pin or ladder count, from player 1's side: the other side is defeated, or
	// player 1 is.
	P1SubmissionSuccess = P2Defeated,
	/// <summary>
	/// These aliases share values with the defeat states, so a switch cannot list both names, and
	/// ToString on such a value may return either name.
	/// </summary>
	P1SubmissionFailure = P1Defeated,
}

public enum CameraPlayerLayerIndex
{
	player1,
	player2,
}

public enum EvoSequenceMode
{
	Enhance,
	Evo,
	Fuse,
	LevelUp,
	None,
	Evolution,
	Awakening,
}
