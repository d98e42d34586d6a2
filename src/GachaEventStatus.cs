/// <summary>
/// A gacha event as it stands for the player now: the event row, whether it can be opened, and
/// whether it is a limited-time event rather than a permanent one.
/// </summary>
public class GachaEventStatus
{
	public GachaEventData Event;

	public bool Active;

	public bool LimitedTimeGacha;
}
