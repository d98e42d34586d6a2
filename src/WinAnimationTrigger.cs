/// <summary>
/// The animator triggers of a wrestler's victory poses; a character picks one at random from its
/// list when it enters a match (see CharacterData.RandomWinAnimationTrigger), VictoryPose_1 being
/// the default.
/// </summary>
public enum WinAnimationTrigger
{
	VictoryPose_1,
	VictoryPose_2,
	VictoryPose_3,
	VictoryPose_4,
	VictoryPose_5,
}
