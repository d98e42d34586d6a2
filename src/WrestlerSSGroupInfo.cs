/// <summary>
/// What the front end shows around a wrestler of a superstar group: the roster backdrop of the
/// group's era. The group rows (SSGroupData) fill it from their table.
/// </summary>
public class WrestlerSSGroupInfo
{
	/// <summary>
	/// Name of the roster environment shown behind the group's wrestlers; null or empty for the
	/// locker room.
	/// </summary>
	public string RosterBG { get; protected set; }
}
