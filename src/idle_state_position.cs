/// <summary>
/// The idle pose a wrestler state leaves its animator in (WrestlerAnimSmb writes it to Idle_Type
/// and Idle_Type_Position). The values are the animator's pose numbers: 0 standing on player 1's
/// side, 1 standing on player 2's side; None writes nothing.
/// </summary>
public enum idle_state_position
{
	None = -1,
	standing = 0,
	standing_b = 1
}
