using System.Collections.Generic;
using System.Net;
using System.Text;
using MiniJSON;
using Multiplayer;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One operation on the game's server: a POST of its parameters (a JSON object) to its route,
/// made by Execute and observed done from the frame loop. The reply {"success": true, "data":
/// [message...]}, each message [type, errorCode, payload...], goes to ICMultiplayer, which runs the
/// messages' handlers and then the op's callback. An op that a screen block waits on
/// (SetBlocking) leaves its failures to the block, which retries it by itself after a network
/// error (ShouldAutoRetry) or offers a retry; its callback runs once it succeeds. Any other op
/// calls back with false when it fails.
/// </summary>
public class TFServerOp : IResult
{
	/// <summary>
	/// Network failures in a row after which a blocking op stops retrying by itself.
	/// </summary>
	public const int MAX_AUTO_RETRIES = 2;

	private readonly Session m_Session;
	private readonly Dictionary<string, object> m_Parameters;
	private readonly MessageCallback m_Callback;
	private ResponseFlag m_Result = ResponseFlag.None;
	private bool m_Completed;
	private bool m_Running;
	private bool m_Blocking;
	private int m_NetworkFailures;

	public TFServerOp(Session session, string route, Dictionary<string, object> parameters, MessageCallback callback)
	{
		m_Session = session;
		Route = route;
		m_Parameters = parameters ?? new Dictionary<string, object>();
		m_Callback = callback;
	}

	/// <summary>
	/// The route, relative to SQSettings.SERVER_URL (one of ICUrls).
	/// </summary>
	public string Route { get; private set; }

	/// <summary>
	/// How the last run ended (None while it runs or before the first).
	/// </summary>
	public ResponseFlag Result
	{
		get { return m_Result; }
	}

	/// <summary>
	/// Sends the operation; a second Execute while it runs does nothing.
	/// </summary>
	public void Execute()
	{
		if (m_Running)
		{
			return;
		}
		m_Running = true;
		m_Completed = false;
		m_Result = ResponseFlag.None;

		string url = SQSettings.SERVER_URL + Route;
		byte[] body = Encoding.UTF8.GetBytes(Json.Serialize(m_Parameters));
		UnityWebRequest request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
		request.timeout = TFServer.REQUEST_TIMEOUT;
		request.SetRequestHeader("Content-Type", "application/json");
		if (m_Session != null && m_Session.ThePlayer != null && !string.IsNullOrEmpty(m_Session.ThePlayer.playerId))
		{
			request.SetRequestHeader("X-User-Id", m_Session.ThePlayer.playerId);
		}
		if (!string.IsNullOrEmpty(ICMultiplayer.sessionToken))
		{
			request.SetRequestHeader("X-Session-Token", ICMultiplayer.sessionToken);
		}

		if (string.IsNullOrEmpty(SQSettings.SERVER_URL))
		{
			request.Dispose();
			Finish(ResponseFlag.NetworkError, null, 0, "no server URL");
			return;
		}

		request.SendWebRequest().completed += delegate(AsyncOperation operation)
		{
			if (request.isNetworkError)
			{
				string error = request.error;
				request.Dispose();
				Finish(ResponseFlag.NetworkError, null, 0, error);
				return;
			}
			int status = (int)request.responseCode;
			Dictionary<string, object> reply = Json.Deserialize(request.downloadHandler.text) as Dictionary<string, object>;
			request.Dispose();

			bool success = status == 200 && reply != null && TFUtils.LoadBool(reply, "success", true);
			List<object> messages = reply == null ? null : TFUtils.LoadList<object>(reply, "data");
			string reason = reply == null ? null : TFUtils.TryLoadString(reply, "error");
			Finish(success ? ResponseFlag.Success : ResponseFlag.Error, messages ?? new List<object>(), status, reason);
		};
	}

	public bool Completed()
	{
		return m_Completed;
	}

	public bool Succeeded()
	{
		return m_Completed && m_Result == ResponseFlag.Success;
	}

	/// <summary>
	/// A blocking op that got no reply retries by itself, up to MAX_AUTO_RETRIES times in a row.
	/// </summary>
	public bool ShouldAutoRetry()
	{
		return m_Blocking && m_Completed && m_Result == ResponseFlag.NetworkError && m_NetworkFailures <= MAX_AUTO_RETRIES;
	}

	/// <summary>
	/// Marks the op as not done (a retry of it is on its way).
	/// </summary>
	public void SetNotCompleted()
	{
		m_Completed = false;
	}

	/// <summary>
	/// A screen block waits on this op: its failures are the block's to handle.
	/// </summary>
	public void SetBlocking()
	{
		m_Blocking = true;
	}

	private void Finish(ResponseFlag result, List<object> messages, int status, string reason)
	{
		m_Running = false;
		m_Result = result;
		m_Completed = true;
		LORNETIAHttpHealthMonitor.UpdateStatus((HttpStatusCode)status);

		if (result == ResponseFlag.NetworkError)
		{
			m_NetworkFailures++;
		}
		else
		{
			m_NetworkFailures = 0;
		}

		if (result != ResponseFlag.Success)
		{
			TFUtils.DebugLog("TFServerOp " + Route + " failed (" + result + ", " + status + "): " + reason);
			if (m_Blocking)
			{
				return;
			}
		}
		// The singleton runs the queued replies in its Update; it is made here if no screen made it.
		Singleton<ICMultiplayer>.GetInstance();
		ICMultiplayer.AddMultiplayerCallback(m_Callback, result == ResponseFlag.Success ? messages : null, result == ResponseFlag.Success);
	}
}
