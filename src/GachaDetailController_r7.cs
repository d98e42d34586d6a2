using System.Collections;

/// <summary>
/// The details screen of one gacha (frontEnd_gacha_details), opened from a gacha tile, from a
/// poster's "go to loot" banner or from an item's "get more". It keeps the gacha it shows, which
/// the title bar names.
/// </summary>
public class GachaDetailController_r7 : UIScreen
{
	private GachaEventStatus mSelectedGacha;

	/// <summary>
	/// Takes the gacha to show from "eventStatus"; a push without one keeps the gacha shown
	/// before.
	/// </summary>
	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		if (info != null && info.KeyExists("eventStatus"))
		{
			mSelectedGacha = info.TryGet<GachaEventStatus>("eventStatus");
		}
		return base.PushRoutine(info);
	}

	/// <summary>
	/// The gacha shown, or null when none was given.
	/// </summary>
	public GachaEventStatus GetSelectedGacha()
	{
		return mSelectedGacha;
	}
}
