using System;
using System.Collections.Generic;
using System.Net;
using MiniJSON;
using UnityEngine;

/// <summary>
/// The chat and push client: the channels the game listens on (the player's own "user_" channel
/// where the server pushes messages, the alliance and chat channels) and the messages it sends.
/// It talks to the game server's chat routes: chat/publish sends a message, chat/history gives a
/// channel's messages after a time token (in 1/10000 ms since 1970, as the server stamps them).
/// Each subscribed channel is asked for its new messages every pollInterval seconds; each new
/// message is handed, as it was published, to the channel's handler with the time it was sent.
/// A channel starts from the moment it was subscribed (older messages are the history pages the
/// chat loads itself), and its connect callback runs once the server first answers for it.
/// </summary>
public class PubNubManager : Singleton<PubNubManager>
{
	/// <summary>
	/// Takes one message of a channel (its published text) and the time it was sent; returns
	/// whether the message was used.
	/// </summary>
	public delegate bool MessageHandler(string message, DateTime dateTime);

	private const string PUBLISH_ROUTE = "chat/publish/";
	private const string HISTORY_ROUTE = "chat/history/";
	private const string HERE_NOW_ROUTE = "chat/hereNow/";

	/// <summary>
	/// Time tokens count 1/10000 of a millisecond.
	/// </summary>
	private const long TIME_TOKENS_PER_MS = 10000L;

	/// <summary>
	/// Seconds between two asks for a channel's new messages.
	/// </summary>
	[SerializeField] private float pollInterval = 1f;

	/// <summary>
	/// One channel listened on: its handlers, the time token of the last message taken, and
	/// whether the server has answered for it yet.
	/// </summary>
	private class Subscription
	{
		public string channel;
		public MessageHandler handler;
		public Action<string> connectCallback;
		public Action unsubscribeCallback;
		public double messageThreshold;
		public long timeToken;
		public bool connected;
		public bool polling;
	}

	private Dictionary<string, Subscription> m_Subscriptions = new Dictionary<string, Subscription>();
	private TFServer m_Server;
	private string m_UUID = string.Empty;
	private float m_NextPollTime;

	/// <summary>
	/// True once the client knows the server to talk to (InitPubNub).
	/// </summary>
	public bool Initialized { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		if (KeepOnlyFirst())
		{
			InitPubNub();
		}
	}

	/// <summary>
	/// Gets the client ready once the game's server address is known; until then Initialized stays
	/// false and it is tried again every frame. Does nothing when ready.
	/// </summary>
	public void InitPubNub()
	{
		if (Initialized || string.IsNullOrEmpty(SQSettings.SERVER_URL))
		{
			return;
		}
		m_Server = new TFServer(null);
		Initialized = true;
	}

	/// <summary>
	/// The ID this client is known by on the channels (the player's ID).
	/// </summary>
	public void ChangeUUID(string uuid)
	{
		m_UUID = uuid ?? string.Empty;
	}

	/// <summary>
	/// Listens on a channel: handler gets each new message. connectCallback runs once the server
	/// has answered for the channel; messages sent before messageThreshold (seconds since 1970; 0
	/// for none) are skipped; unsubscribeCallback runs when the channel is left. Subscribing again
	/// to a channel replaces its handlers and keeps its place.
	/// </summary>
	public void Subscribe(string channel, MessageHandler handler, Action<string> connectCallback = null, double messageThreshold = 0.0, Action unsubscribeCallback = null)
	{
		if (string.IsNullOrEmpty(channel))
		{
			return;
		}
		Subscription subscription;
		if (!m_Subscriptions.TryGetValue(channel, out subscription))
		{
			subscription = new Subscription();
			subscription.channel = channel;
			subscription.timeToken = ToTimeToken(TFUtils.ServerTimeUtc);
			m_Subscriptions.Add(channel, subscription);
		}
		subscription.handler = handler;
		subscription.connectCallback = connectCallback;
		subscription.unsubscribeCallback = unsubscribeCallback;
		subscription.messageThreshold = messageThreshold;
		if (subscription.connected && connectCallback != null)
		{
			connectCallback(ConnectedMessage(channel));
		}
		m_NextPollTime = 0f;
	}

	/// <summary>
	/// Stops listening on a channel and runs its unsubscribe callback.
	/// </summary>
	public void Unsubscribe(string channel)
	{
		Subscription subscription;
		if (string.IsNullOrEmpty(channel) || !m_Subscriptions.TryGetValue(channel, out subscription))
		{
			return;
		}
		m_Subscriptions.Remove(channel);
		if (subscription.unsubscribeCallback != null)
		{
			subscription.unsubscribeCallback();
		}
	}

	/// <summary>
	/// Sends a message (its text) on a channel.
	/// </summary>
	public void Publish(string channel, string message)
	{
		if (!Initialized || string.IsNullOrEmpty(channel))
		{
			Debug.LogWarning("PubNubManager: cannot publish on '" + channel + "' (" + (Initialized ? "no channel" : "not initialized") + ")");
			return;
		}
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["channel"] = channel;
		parameters["message"] = message;
		parameters["uuid"] = m_UUID;
		m_Server.PostToJSON(SQSettings.SERVER_URL + PUBLISH_ROUTE, parameters, delegate(Dictionary<string, object> reply, HttpStatusCode status)
		{
			if (!IsSuccess(reply))
			{
				DisplayConnectStatusMessage("publish on " + channel + " failed: " + TFUtils.LoadString(reply, "error", status.ToString()));
			}
		});
	}

	/// <summary>
	/// Writes a channel's connection status to the log.
	/// </summary>
	public void DisplayConnectStatusMessage(string message)
	{
		Debug.Log("PubNubManager: " + message);
	}

	/// <summary>
	/// Asks who is on a channel (chat/hereNow); callback gets {"channel", "uuids", "occupancy"} as
	/// JSON text. When the server cannot tell, the answer holds this client alone (when it listens
	/// on the channel).
	/// </summary>
	public void GetCurrentUsers(string channel, Action<string> callback)
	{
		if (callback == null)
		{
			return;
		}
		if (!Initialized || string.IsNullOrEmpty(channel))
		{
			callback(LocalUsersReply(channel));
			return;
		}
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["channel"] = channel;
		m_Server.PostToJSON(SQSettings.SERVER_URL + HERE_NOW_ROUTE, parameters, delegate(Dictionary<string, object> reply, HttpStatusCode status)
		{
			List<object> uuids = IsSuccess(reply) ? TFUtils.LoadList<object>(reply, "uuids") : null;
			if (uuids == null)
			{
				callback(LocalUsersReply(channel));
				return;
			}
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["channel"] = channel;
			answer["uuids"] = uuids;
			answer["occupancy"] = TFUtils.LoadInt(reply, "occupancy", uuids.Count);
			callback(Json.Serialize(answer));
		});
	}

	/// <summary>
	/// The channels this client listens on: callback gets {"uuid", "channels"} as JSON text.
	/// </summary>
	public void GetUserChatRooms(Action<string> callback)
	{
		if (callback == null)
		{
			return;
		}
		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["uuid"] = m_UUID;
		answer["channels"] = new List<object>(m_Subscriptions.Keys);
		callback(Json.Serialize(answer));
	}

	private void Update()
	{
		if (!Initialized)
		{
			InitPubNub();
			if (!Initialized)
			{
				return;
			}
		}
		if (m_Subscriptions.Count == 0 || Time.unscaledTime < m_NextPollTime)
		{
			return;
		}
		m_NextPollTime = Time.unscaledTime + pollInterval;
		foreach (Subscription subscription in new List<Subscription>(m_Subscriptions.Values))
		{
			if (!subscription.polling)
			{
				Poll(subscription);
			}
		}
	}

	/// <summary>
	/// Asks the server for the channel's messages after the last one taken and hands them on in
	/// order. An answer for a channel left (or subscribed anew) meanwhile is dropped.
	/// </summary>
	private void Poll(Subscription subscription)
	{
		subscription.polling = true;
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["channel"] = subscription.channel;
		parameters["since"] = subscription.timeToken;
		parameters["uuid"] = m_UUID;
		m_Server.PostToJSON(SQSettings.SERVER_URL + HISTORY_ROUTE, parameters, delegate(Dictionary<string, object> reply, HttpStatusCode status)
		{
			subscription.polling = false;
			Subscription current;
			if (!m_Subscriptions.TryGetValue(subscription.channel, out current) || current != subscription)
			{
				return;
			}
			if (!IsSuccess(reply))
			{
				return;
			}
			if (!subscription.connected)
			{
				subscription.connected = true;
				if (subscription.connectCallback != null)
				{
					subscription.connectCallback(ConnectedMessage(subscription.channel));
				}
			}
			List<object> messages = TFUtils.LoadList<object>(reply, "messages");
			if (messages == null)
			{
				return;
			}
			foreach (object item in messages)
			{
				Dictionary<string, object> entry = item as Dictionary<string, object>;
				if (entry == null)
				{
					continue;
				}
				long timeToken = TFUtils.LoadLong(entry, "timetoken", 0L);
				if (timeToken <= subscription.timeToken)
				{
					continue;
				}
				subscription.timeToken = timeToken;
				Deliver(subscription, entry, timeToken);
				if (!m_Subscriptions.ContainsKey(subscription.channel))
				{
					return;
				}
			}
		});
	}

	private void Deliver(Subscription subscription, Dictionary<string, object> entry, long timeToken)
	{
		DateTime sent = TFUtils.ServerTimestamp(timeToken / TIME_TOKENS_PER_MS);
		if (subscription.messageThreshold > 0.0 && (timeToken / TIME_TOKENS_PER_MS) / 1000.0 < subscription.messageThreshold)
		{
			return;
		}
		object message;
		entry.TryGetValue("message", out message);
		string text = message as string;
		if (text == null)
		{
			text = message != null ? Json.Serialize(message) : string.Empty;
		}
		if (subscription.handler == null)
		{
			return;
		}
		try
		{
			subscription.handler(text, sent);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private string LocalUsersReply(string channel)
	{
		List<object> uuids = new List<object>();
		if (!string.IsNullOrEmpty(channel) && m_Subscriptions.ContainsKey(channel) && !string.IsNullOrEmpty(m_UUID))
		{
			uuids.Add(m_UUID);
		}
		Dictionary<string, object> answer = new Dictionary<string, object>();
		answer["channel"] = channel ?? string.Empty;
		answer["uuids"] = uuids;
		answer["occupancy"] = uuids.Count;
		return Json.Serialize(answer);
	}

	private static string ConnectedMessage(string channel)
	{
		return "connected to " + channel;
	}

	private static bool IsSuccess(Dictionary<string, object> reply)
	{
		return reply != null && TFUtils.LoadBool(reply, "success", false);
	}

	private static long ToTimeToken(DateTime utc)
	{
		return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds * TIME_TOKENS_PER_MS;
	}
}
