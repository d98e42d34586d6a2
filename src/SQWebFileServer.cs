using System.Net;
using UnityEngine.Networking;

/// <summary>
/// The game server's files for the logged-in player: the save ("gamedata/", kept with its ETag per
/// player), the message list and messages, the user info and the server version. Requests carry the
/// player's id and session token (headers X-User-Id and X-Session-Token) once SetPlayerInfo has
/// named the player.
/// </summary>
public class SQWebFileServer : TFWebFileServer
{
	private const string GAME_DATA_ROUTE = "gamedata/";
	private const string MESSAGES_LIST_ROUTE = "messages/list/";
	private const string MESSAGE_ROUTE = "messages/get/";
	private const string USER_INFO_ROUTE = "account/userInfo/";
	private const string SERVER_VERSION_ROUTE = "account/serverVersion/";

	private string m_PlayerId;

	public SQWebFileServer(CookieContainer cookies) : base(cookies)
	{
	}

	/// <summary>
	/// The name the kept save is filed under; the player's id unless set otherwise.
	/// </summary>
	public string Username { get; set; }

	public void SetPlayerInfo(Player player)
	{
		m_PlayerId = player == null ? null : player.playerId;
		if (string.IsNullOrEmpty(Username))
		{
			Username = m_PlayerId;
		}
	}

	/// <summary>
	/// The save: 200 with {"version", "data": {"client_data"}} (the kept copy when the server says
	/// it is unchanged).
	/// </summary>
	public void GetGameData(FileCallbackHandler callback)
	{
		GetFile(SQSettings.SERVER_URL + GAME_DATA_ROUTE, callback, true);
	}

	public void DeleteGameData(FileCallbackHandler callback)
	{
		DeleteETagFile();
		DeleteFile(SQSettings.SERVER_URL + GAME_DATA_ROUTE, callback);
	}

	/// <summary>
	/// The ids of the player's messages: {"messages": [id...]}.
	/// </summary>
	public void GetMessagesList(FileCallbackHandler callback)
	{
		GetFile(SQSettings.SERVER_URL + MESSAGES_LIST_ROUTE, callback, false);
	}

	public void GetMessage(string id, FileCallbackHandler callback)
	{
		GetFile(SQSettings.SERVER_URL + MESSAGE_ROUTE + "?id=" + WebUtility.UrlEncode(id), callback, false);
	}

	public void GetUserInfo(FileCallbackHandler callback)
	{
		GetFile(SQSettings.SERVER_URL + USER_INFO_ROUTE, callback, false);
	}

	/// <summary>
	/// The server's version: {"version", "android_version", "amazon_version", ...}.
	/// </summary>
	public void GetServerVersion(FileCallbackHandler callback)
	{
		GetFile(SQSettings.SERVER_URL + SERVER_VERSION_ROUTE, callback, false);
	}

	protected override string CacheName
	{
		get { return "gamedata_" + (string.IsNullOrEmpty(Username) ? "player" : Username); }
	}

	protected override void AddHeaders(UnityWebRequest request)
	{
		if (!string.IsNullOrEmpty(m_PlayerId))
		{
			request.SetRequestHeader("X-User-Id", m_PlayerId);
		}
		if (!string.IsNullOrEmpty(ICMultiplayer.sessionToken))
		{
			request.SetRequestHeader("X-Session-Token", ICMultiplayer.sessionToken);
		}
	}
}
