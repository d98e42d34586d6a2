/// <summary>
/// A gacha event as it stands for the player now: the event row, whether it can be opened, and
/// whether it is a limited-time event rather than a permanent one.
/// </summary>
public class GachaEventStatus
{
	public GachaEventData Event;

	public bool Active;

	public bool LimitedTimeGacha;

	private GachaEventData mMachine;

	/// <summary>
	/// The row of the machine the event runs on, whose unlock chapter orders the gacha list. A
	/// limited-time event may run on a permanent machine's row; when none was set it is the
	/// event's own row.
	/// </summary>
	public GachaEventData Machine
	{
		get { return mMachine ?? Event; }
		set { mMachine = value; }
	}
}
