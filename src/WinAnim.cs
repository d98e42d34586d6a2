/// <summary>
/// The pose the winner plays after a match won with a move (an ability row's win_animation):
/// the same poses as WinAnimationTrigger, under the name the XML rows use. A row without one
/// keeps VictoryPose_1.
/// </summary>
public enum WinAnim
{
	VictoryPose_1,
	VictoryPose_2,
	VictoryPose_3,
	VictoryPose_4,
	VictoryPose_5,
}
