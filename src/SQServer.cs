using System.Collections.Generic;
using System.Net;
using UnityEngine.Networking;

/// <summary>
/// The game server's account calls: the login, social-account checks, server time and settings,
/// feature gates and chat access. Routes are relative to SQSettings.SERVER_URL; calls after the
/// login carry the session token (header X-Session-Token).
/// </summary>
public class SQServer : TFServer
{
	/// <summary>
	/// The kind of account a login or an account check is for; its number is the "type" the
	/// server takes.
	/// </summary>
	public enum LoginType
	{
		DEVICE = 0,
		FACEBOOK = 1,
		GOOGLE = 2,
		GAMECENTER = 3
	}

	private const string LOGIN_ROUTE = "account/userLogin/";
	private const string CHECK_AUTH_ROUTE = "account/checkAuth/";
	private const string FEATURE_GATES_ROUTE = "account/featureGates/";
	private const string TIME_ROUTE = "account/serverTime/";
	private const string SETTINGS_ROUTE = "account/serverSettings/";
	private const string UPDATE_CHAT_ROUTE = "chat/updateChat/";

	public SQServer(CookieContainer cookies) : base(cookies)
	{
	}

	/// <summary>
	/// Logs the device in. The reply's "data" holds "user_id", "is_new", "session_token",
	/// "session_token_time" and "auth_method".
	/// </summary>
	public void UserLogin(string deviceId, string aliasId, string platform, JsonResponseHandler callback)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["device_id"] = deviceId;
		parameters["alias_id"] = aliasId;
		parameters["platform"] = platform;
		PostToJSON(SQSettings.SERVER_URL + LOGIN_ROUTE, parameters, callback);
	}

	/// <summary>
	/// Asks whether a social account already belongs to a player: "data" holds "is_new" and
	/// "user_id".
	/// </summary>
	public void CheckAuth(string connectId, LoginType type, JsonResponseHandler callback)
	{
		GetToJSON(SQSettings.SERVER_URL + CHECK_AUTH_ROUTE + "?connect_id=" + WebUtility.UrlEncode(connectId) + "&type=" + (int)type, callback);
	}

	public void PostFeatureGateUpdate(string featureGates, JsonResponseHandler callback)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["feature_gates"] = featureGates;
		PostToJSON(SQSettings.SERVER_URL + FEATURE_GATES_ROUTE, parameters, callback);
	}

	/// <summary>
	/// The server's clock: "data" holds "server_time".
	/// </summary>
	public void GetTime(JsonResponseHandler callback)
	{
		GetToJSON(SQSettings.SERVER_URL + TIME_ROUTE, callback);
	}

	/// <summary>
	/// The server's settings, as the "data" object.
	/// </summary>
	public void GetSettings(JsonResponseHandler callback)
	{
		GetToJSON(SQSettings.SERVER_URL + SETTINGS_ROUTE, callback);
	}

	/// <summary>
	/// Asks for access to a chat channel before it is joined.
	/// </summary>
	public void UpdateChat(string channelName, JsonResponseHandler callback)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["channel"] = channelName;
		PostToJSON(SQSettings.SERVER_URL + UPDATE_CHAT_ROUTE, parameters, callback);
	}

	protected override void AddHeaders(UnityWebRequest request)
	{
		if (!string.IsNullOrEmpty(ICMultiplayer.sessionToken))
		{
			request.SetRequestHeader("X-Session-Token", ICMultiplayer.sessionToken);
		}
	}
}
