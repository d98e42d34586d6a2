using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Loads the pages of a chat channel's older (or newer) messages for the chat client of version 2
/// (see PubNubManagerManager). A page is read from the game server's chat/history route and each
/// of its chat messages is handed to the handler the channel listens with on PubNubManager,
/// wrapped as {"message": the published text, "timetoken": its time token}, so the channel files it
/// in time order (a server message list among them, such as a faction help request, is handed on
/// the same way). Other messages are left out of pages. One page per channel is loaded at a time.
/// </summary>
public class PubNubManager_v2 : Singleton<PubNubManager_v2>
{
	private const string HISTORY_ROUTE = "chat/history/";

	/// <summary>
	/// Time tokens count 1/10000 of a millisecond.
	/// </summary>
	private const long TIME_TOKENS_PER_MS = 10000L;

	private TFServer m_Server;

	private Dictionary<string, Action<bool, int, int>> m_InitialMessagesDoneCallbacks = new Dictionary<string, Action<bool, int, int>>();

	private HashSet<string> m_LoadingChannels = new HashSet<string>();

	/// <summary>
	/// Sets what runs when a channel's first page (the newest messages, asked for with no time
	/// token) has loaded: it gets whether the page came, -1 when the page reached the channel's
	/// first message (0 when older ones are left), and the number of messages in the page.
	/// </summary>
	public void SetLoadInitialMessagesDoneCallback(string channel, Action<bool, int, int> callback)
	{
		if (string.IsNullOrEmpty(channel))
		{
			return;
		}
		if (callback == null)
		{
			m_InitialMessagesDoneCallbacks.Remove(channel);
		}
		else
		{
			m_InitialMessagesDoneCallbacks[channel] = callback;
		}
	}

	/// <summary>
	/// Loads up to count messages of the channel: with direction -1 those before timeToken (the
	/// newest ones when timeToken is negative), with direction 1 those after it. The messages go to
	/// the channel's handler, then callback gets whether the page came, the direction and the number
	/// of messages handed over. Returns false, and loads nothing, when no page can be asked for (no
	/// channel, no direction or count, no server, a page of the channel already loading).
	/// </summary>
	public bool LoadMoreChatMessages(string channel, int direction, long timeToken, int count, Action<bool, int, int> callback)
	{
		if (string.IsNullOrEmpty(channel) || direction == 0 || count <= 0 || (direction > 0 && timeToken < 0))
		{
			return false;
		}
		if (string.IsNullOrEmpty(SQSettings.SERVER_URL) || m_LoadingChannels.Contains(channel))
		{
			return false;
		}
		if (m_Server == null)
		{
			m_Server = new TFServer(null);
		}

		m_LoadingChannels.Add(channel);
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["channel"] = channel;
		parameters["since"] = direction > 0 ? timeToken : 0L;
		m_Server.PostToJSON(SQSettings.SERVER_URL + HISTORY_ROUTE, parameters, delegate(Dictionary<string, object> reply, HttpStatusCode status)
		{
			m_LoadingChannels.Remove(channel);
			OnPageReceived(channel, direction, timeToken, count, reply, callback);
		});
		return true;
	}

	private void OnPageReceived(string channel, int direction, long timeToken, int count, Dictionary<string, object> reply, Action<bool, int, int> callback)
	{
		bool initial = direction < 0 && timeToken < 0;
		PubNubManager.MessageHandler handler = FindChannelHandler(channel);
		List<object> messages = reply != null && TFUtils.LoadBool(reply, "success", false) ? TFUtils.LoadList<object>(reply, "messages") : null;
		if (messages == null || handler == null)
		{
			Answer(initial, channel, callback, false, direction, false, 0);
			return;
		}

		List<Dictionary<string, object>> candidates = new List<Dictionary<string, object>>();
		foreach (object item in messages)
		{
			Dictionary<string, object> entry = item as Dictionary<string, object>;
			if (entry == null)
			{
				continue;
			}
			long entryToken = TFUtils.LoadLong(entry, "timetoken", 0L);
			bool inRange = direction < 0 ? (timeToken < 0 || entryToken < timeToken) : entryToken > timeToken;
			if (inRange && IsChatEntry(entry))
			{
				candidates.Add(entry);
			}
		}

		// The server lists messages oldest first: older pages take the last ones before the token
		// and hand them on newest first (each goes in above the ones before it, and the channel
		// stops at the player's own joining), newer pages the first ones after it, oldest first.
		int first = direction < 0 ? Mathf.Max(0, candidates.Count - count) : 0;
		int last = direction < 0 ? candidates.Count : Mathf.Min(count, candidates.Count);
		int delivered = 0;
		for (int n = first; n < last; n++)
		{
			int i = direction < 0 ? first + last - 1 - n : n;
			long entryToken = TFUtils.LoadLong(candidates[i], "timetoken", 0L);
			Dictionary<string, object> wrapped = new Dictionary<string, object>();
			wrapped["message"] = candidates[i]["message"];
			wrapped["timetoken"] = entryToken;
			try
			{
				handler(Json.Serialize(wrapped), TFUtils.ServerTimestamp(entryToken / TIME_TOKENS_PER_MS));
				delivered++;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		bool reachedStart = direction < 0 && candidates.Count <= count;
		Answer(initial, channel, callback, true, direction, reachedStart, delivered);
	}

	/// <summary>
	/// Tells the first-page callback (for a first page: -1 as its direction when the start of the
	/// channel was reached, else 0), then the page's own callback (the direction asked for).
	/// </summary>
	private void Answer(bool initial, string channel, Action<bool, int, int> callback, bool success, int direction, bool reachedStart, int messageCount)
	{
		if (initial)
		{
			Action<bool, int, int> initialDone;
			if (m_InitialMessagesDoneCallbacks.TryGetValue(channel, out initialDone) && initialDone != null)
			{
				initialDone(success, reachedStart ? -1 : 0, messageCount);
			}
		}
		if (callback != null)
		{
			callback(success, direction, messageCount);
		}
	}

	/// <summary>
	/// A chat entry is published as the text of a JSON object; the faction chat's help requests
	/// as the text of a server message list.
	/// </summary>
	private static bool IsChatEntry(Dictionary<string, object> entry)
	{
		object message;
		if (!entry.TryGetValue("message", out message) || message == null)
		{
			return false;
		}
		string text = message as string;
		object content = text != null ? Json.Deserialize(text) : message;
		return content is Dictionary<string, object> || content is List<object>;
	}

	/// <summary>
	/// The handler the channel listens with on PubNubManager; null when the channel is not
	/// subscribed. PubNubManager keeps its subscriptions to itself, so its table is read here.
	/// </summary>
	private static PubNubManager.MessageHandler FindChannelHandler(string channel)
	{
		if (!Singleton<PubNubManager>.HasInstance)
		{
			return null;
		}
		FieldInfo tableField = typeof(PubNubManager).GetField("m_Subscriptions", BindingFlags.Instance | BindingFlags.NonPublic);
		IDictionary table = tableField != null ? tableField.GetValue(PubNubManager.Instance) as IDictionary : null;
		if (table == null || !table.Contains(channel))
		{
			return null;
		}
		object subscription = table[channel];
		FieldInfo handlerField = subscription != null ? subscription.GetType().GetField("handler") : null;
		return handlerField != null ? handlerField.GetValue(subscription) as PubNubManager.MessageHandler : null;
	}
}
