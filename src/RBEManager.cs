using System.Collections.Generic;

/// <summary>
/// The rules-based events the server runs now: keeps the event list of the last
/// GET_RULES_BASED_EVENTS reply (a list of event objects, see RBEEventData) and counts the events
/// for the sidebar button's badge; keeps the player's progress in each (GET_RULES_BASED_EVENTS_PROGRESS,
/// a list of RBEUser objects) and the last event leaderboard (GET_RULES_BASED_EVENT_LEADERBOARD).
/// </summary>
public class RBEManager : Singleton<RBEManager>
{
	/// <summary>
	/// The events of the last reply; empty until one came. A refused reply keeps the list.
	/// </summary>
	public List<RBEEventData> lastRBEEvents = new List<RBEEventData>();

	/// <summary>
	/// The player's progress in each event, from the last progress reply.
	/// </summary>
	public List<RBEUser> lastRBEUsers = new List<RBEUser>();

	/// <summary>
	/// The event leaderboard of the last leaderboard reply; null until one came.
	/// </summary>
	public RBELeaderboard lastRBELeaderboard;

	/// <summary>
	/// Debug switch: event leaderboards are filled up to 20 rows with made-up players and scores.
	/// </summary>
	public bool UseDebugLeaderboard;

	protected override void Awake()
	{
		base.Awake();
		Singleton<ICMultiplayer>.Instance.SetMessageHandler(ICMPMessageType.GET_RULES_BASED_EVENTS, OnRBEEventsReceived);
		Singleton<ICMultiplayer>.Instance.SetMessageHandler(ICMPMessageType.GET_RULES_BASED_EVENTS_PROGRESS, OnRBEProgressReceived);
		Singleton<ICMultiplayer>.Instance.SetMessageHandler(ICMPMessageType.GET_RULES_BASED_EVENT_LEADERBOARD, OnRBELeaderboardReceived);
	}

	protected override void OnDestroy()
	{
		if (Singleton<ICMultiplayer>.HasInstance)
		{
			Singleton<ICMultiplayer>.Instance.SetMessageHandler(ICMPMessageType.GET_RULES_BASED_EVENTS, null);
			Singleton<ICMultiplayer>.Instance.SetMessageHandler(ICMPMessageType.GET_RULES_BASED_EVENTS_PROGRESS, null);
			Singleton<ICMultiplayer>.Instance.SetMessageHandler(ICMPMessageType.GET_RULES_BASED_EVENT_LEADERBOARD, null);
		}
		base.OnDestroy();
	}

	/// <summary>
	/// The number shown on the sidebar event button: the events running now.
	/// </summary>
	public int GetCurrentRBEStackCount()
	{
		int count = 0;
		foreach (RBEEventData rbeEvent in lastRBEEvents)
		{
			if (rbeEvent != null && rbeEvent.IsActive)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// The player's progress in the event; null when none came.
	/// </summary>
	public RBEUser GetUser(string eventID)
	{
		return lastRBEUsers.Find(user => user.EventID == eventID);
	}

	private bool OnRBEProgressReceived(ICMPMessageType messageType, List<object>.Enumerator dataEnumerator)
	{
		if (Singleton<ICMultiplayer>.Instance.GetMessageResponse(messageType).errorCode >= 0)
		{
			List<RBEUser> users = new List<RBEUser>();
			foreach (object item in dataEnumerator.Current as List<object> ?? new List<object>())
			{
				users.Add(new RBEUser((Dictionary<string, object>)item));
			}
			lastRBEUsers = users;
		}
		return true;
	}

	private bool OnRBELeaderboardReceived(ICMPMessageType messageType, List<object>.Enumerator dataEnumerator)
	{
		if (Singleton<ICMultiplayer>.Instance.GetMessageResponse(messageType).errorCode >= 0)
		{
			lastRBELeaderboard = new RBELeaderboard((Dictionary<string, object>)dataEnumerator.Current);
		}
		return true;
	}

	private bool OnRBEEventsReceived(ICMPMessageType messageType, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(messageType);
		if (response.errorCode < 0)
		{
			TFUtils.DebugLog("RBEManager: event list refused, error " + response.errorCode);
			return true;
		}

		List<RBEEventData> events = new List<RBEEventData>();
		List<object> list = dataEnumerator.Current as List<object>;
		if (list != null)
		{
			foreach (object item in list)
			{
				Dictionary<string, object> dict = item as Dictionary<string, object>;
				if (dict != null)
				{
					RBEEventData rbeEvent = new RBEEventData();
					rbeEvent.Populate(dict);
					events.Add(rbeEvent);
				}
			}
		}
		lastRBEEvents = events;
		return true;
	}
}
