/// <summary>
/// The part of a player's progress that any mode keeps: the quest played last, so the front end
/// can open where the player left off.
/// </summary>
public class UserProgressionData
{
	/// <summary>
	/// ID of the quest last started; empty before the first.
	/// </summary>
	public string LastActiveQuest = string.Empty;
}
