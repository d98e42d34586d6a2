using System.Collections;
using UnityEngine.UI;

/// <summary>
/// The details screen of a rules-based event (frontEnd_rbe_event_details). It shows the event
/// given as "event" in its screen info, or else the first event the server listed.
/// </summary>
public class RBEEventDetailsController : UIScreen
{
	public Text EventNameText;

	public Image EventIcon;

	/// <summary>
	/// The event shown; null when none was given and the server listed none.
	/// </summary>
	public RBEEventData SelectedEvent { get; private set; }

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		SelectedEvent = info != null ? info.TryGet<RBEEventData>("event") : null;
		if (SelectedEvent == null && Singleton<RBEManager>.Instance.lastRBEEvents.Count > 0)
		{
			SelectedEvent = Singleton<RBEManager>.Instance.lastRBEEvents[0];
		}

		if (SelectedEvent != null)
		{
			if (EventNameText != null)
			{
				EventNameText.text = SelectedEvent.EventName;
			}
			if (EventIcon != null && !string.IsNullOrEmpty(SelectedEvent.EventSidebarIcon))
			{
				LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(SelectedEvent.EventSidebarIcon, EventIcon);
			}
		}

		yield return base.PushRoutine(info);
	}
}
