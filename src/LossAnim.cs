/// <summary>
/// The animation the loser plays after a match lost to a move (an ability row's loss_animation).
/// </summary>
public enum LossAnim
{
	None,
	LayingDown,
	Struggle,
}
