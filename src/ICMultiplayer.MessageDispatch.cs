using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using MiniJSON;

/// <summary>
/// How a server message reaches its handler. A message is a list [type, errorCode, payload...],
/// from an operation's reply (queued by AddMultiplayerCallback, run in Update) or from a pushed
/// channel. UpdateMessagesHandler files the message's response (GetMessageResponse) and gives the
/// payload to the handler set for its type (SetMessageHandler) or else to the [CommMessageHandler]
/// method found for it. Also the session token, the screen block's ending and retries.
/// </summary>
public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	/// <summary>
	/// Whether the player's own channel has been joined.
	/// </summary>
	public enum States
	{
		NotConnected,
		Connected
	}

	public enum LeaderboardType
	{
		Global,
		User,
		Faction,
		FeudFaction,
		FeudMember
	}

	/// <summary>
	/// A pinned server certificate: its public key and the public key of the authority that signs it.
	/// </summary>
	public class CertificateInfo
	{
		public readonly string PublicKey;
		public readonly string CAPublicKey;

		public CertificateInfo(string publicKey, string caPublicKey)
		{
			PublicKey = publicKey;
			CAPublicKey = caPublicKey;
		}
	}

	/// <summary>
	/// The block an EndBlockCoroutine is ending, so a second coroutine for the same block stands down.
	/// </summary>
	private class EndBlockInfo
	{
		public readonly ICMPMessageType message;
		public readonly TFServerOp op;

		public EndBlockInfo(ICMPMessageType message, TFServerOp op)
		{
			this.message = message;
			this.op = op;
		}
	}

	/// <summary>
	/// The token the login issued; every request after the login carries it.
	/// </summary>
	public static string sessionToken = string.Empty;

	/// <summary>
	/// When the token was issued (the server's milliseconds since 1970).
	/// </summary>
	public static long sessionTokenTime;

	private static Queue<MultiplayerCallback> mHandlers = new Queue<MultiplayerCallback>();
	private static Queue<ResponseCallback> mResponseCallbacks = new Queue<ResponseCallback>();

	// Backing fields of the handlers' events.
	private Action bbs;
	private Action<bool> bbt;
	private Action<WrestlerItem> bbu;
	private Action bbv;
	private Action bbw;
	private Action<bool> bbx;
	private Action<ICMultiplayer.AllianceProcessResult> bca;
	private Action<AllianceUserData, string> bcd;
	private Action<AllianceUserData> bci;
	private Action<List<AllianceData>> bcl;
	private Action<List<AllianceData>> bcm;
	private Action<string> bce;
	private Action<string, string> bcf;
	private Action<string> bcg;
	private Action<string, string> bch;
	private Action<string, string, bool> bcj;
	private Action<string, string> bck;

	public static ICMultiplayer INST
	{
		get { return Instance; }
	}

	/// <summary>
	/// The response of the last message of this type (an error code below 0 is a refusal); a type
	/// that has not come yet reads as error code 0 with no payload.
	/// </summary>
	public ICMessageResponse GetMessageResponse(ICMPMessageType messageType)
	{
		ICMessageResponse response;
		if (messageResponses.TryGetValue(messageType, out response))
		{
			return response;
		}
		return new ICMessageResponse(0, false);
	}

	/// <summary>
	/// Sets the handler that takes this message type before the built-in one; null removes it.
	/// </summary>
	public void SetMessageHandler(ICMPMessageType messageType, OnMessageReceived handler)
	{
		if (handler == null)
		{
			messageHandlers.Remove(messageType);
		}
		else
		{
			messageHandlers[messageType] = handler;
		}
	}

	/// <summary>
	/// Handles one message whose enumerator stands on its error code: files the response, steps to
	/// the payload and runs the handler set for the type, or else its [CommMessageHandler] method.
	/// </summary>
	public void UpdateMessagesHandler(ICMPMessageType messageType, List<object>.Enumerator dataEnumerator, object extraData)
	{
		int errorCode = dataEnumerator.Current == null ? 0 : Convert.ToInt32(dataEnumerator.Current);
		bool hasPayload = dataEnumerator.MoveNext();
		messageResponses[messageType] = new ICMessageResponse(errorCode, hasPayload, extraData);

		OnMessageReceived handler;
		if (messageHandlers.TryGetValue(messageType, out handler) && handler != null && handler(messageType, dataEnumerator))
		{
			return;
		}

		MethodInfo method;
		if (mCommMessageHandlers == null || !mCommMessageHandlers.TryGetValue(messageType, out method))
		{
			TFUtils.DebugLog("ICMultiplayer: no handler for " + messageType + " (error code " + errorCode + ")");
			return;
		}
		try
		{
			method.Invoke(this, new object[] { messageType, dataEnumerator });
		}
		catch (TargetInvocationException e)
		{
			Debug.LogException(e.InnerException ?? e);
		}
	}

	/// <summary>
	/// A message pushed on a channel: the JSON text of one message or of a list of them.
	/// </summary>
	public bool UpdateMessagesHandler(string message, DateTime timestamp)
	{
		UpdateMessagesHandler(Json.Deserialize(message), timestamp);
		return true;
	}

	/// <summary>
	/// A pushed message already read from JSON: one message list, or a list of them.
	/// </summary>
	public void UpdateMessagesHandler(object message, DateTime timestamp)
	{
		List<object> list = message as List<object>;
		if (list == null || list.Count == 0)
		{
			return;
		}
		if (!(list[0] is List<object>))
		{
			DispatchPushedMessage(list, timestamp);
			return;
		}
		foreach (object item in list)
		{
			DispatchPushedMessage(item as List<object>, timestamp);
		}
	}

	private void DispatchPushedMessage(List<object> message, DateTime timestamp)
	{
		if (message == null || message.Count == 0)
		{
			return;
		}
		List<object>.Enumerator messageItr = message.GetEnumerator();
		messageItr.MoveNext();
		ICMPMessageType messageType = (ICMPMessageType)Convert.ToInt32(messageItr.Current);
		messageItr.MoveNext();
		UpdateMessagesHandler(messageType, messageItr, timestamp);
	}

	/// <summary>
	/// Takes this singleton away with its object.
	/// </summary>
	public void Destroy()
	{
		messageResponses.Clear();
		messageHandlers.Clear();
		Destroy(gameObject);
	}

	/// <summary>
	/// Ends the block on message after delaySecs, unless another coroutine is already ending it or
	/// another block has taken its place. The block's callback, unless ignored, decides whether the
	/// screen unblocks now; when it says not yet, the block stays and is asked again later.
	/// </summary>
	private IEnumerator EndBlockCoroutine(ICMPMessageType message, TFServerOp op, bool ignoreBlockedCallback, float delaySecs)
	{
		if (lastEndingBlockInfo != null && lastEndingBlockInfo.message == message && lastEndingBlockInfo.op == op)
		{
			yield break;
		}
		EndBlockInfo info = new EndBlockInfo(message, op);
		lastEndingBlockInfo = info;

		if (delaySecs > 0)
		{
			yield return new WaitForSeconds(delaySecs);
		}
		if (lastEndingBlockInfo == info)
		{
			lastEndingBlockInfo = null;
		}
		if (blockedTillMessage != message || blockedOp != op)
		{
			yield break;
		}

		if (!ignoreBlockedCallback && blockedCallback != null && !blockedCallback(message))
		{
			yield break;
		}
		if (blockedTillMessage == message && blockedOp == op)
		{
			ClearBlock();
		}
	}

	/// <summary>
	/// Sends a blocking op again after delaySecs, if the screen still waits on it.
	/// </summary>
	private IEnumerator AutoRetryCoroutine(TFServerOp op, float delaySecs)
	{
		yield return new WaitForSeconds(delaySecs);
		if (blockedOp == op)
		{
			op.Execute();
		}
	}
}
