/// <summary>
/// Which seat of a match a logged AI-vs-AI turn belongs to: PLAYER_ONE is index 0 (the user's side),
/// PLAYER_TWO index 1 (the opponent's side), so (int)PlayerIndex.PLAYER_TWO compares with a player index.
/// </summary>
public enum PlayerIndex
{
	PLAYER_ONE,
	PLAYER_TWO
}
