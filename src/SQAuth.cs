using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How this device signs in: its platform's name (sent with the login), and the calls that link a
/// social account to the logged-in player, move a link from another player to it, or drop it. The
/// server's checkAuth then finds the player by that account.
/// </summary>
public class SQAuth
{
	private const string AUTH_FACEBOOK_ROUTE = "account/authFacebook/";
	private const string REMAP_AUTH_FACEBOOK_ROUTE = "account/remapAuthFacebook/";
	private const string DISCONNECT_AUTH_FACEBOOK_ROUTE = "account/disconnectAuthFacebook/";

	private readonly RuntimePlatform m_Platform;

	public SQAuth(RuntimePlatform platform)
	{
		m_Platform = platform;
	}

	/// <summary>
	/// "android", "ios" or "standalone" (desktop players and editors).
	/// </summary>
	public string PlatformName
	{
		get
		{
			switch (m_Platform)
			{
				case RuntimePlatform.Android:
					return "android";
				case RuntimePlatform.IPhonePlayer:
					return "ios";
				default:
					return "standalone";
			}
		}
	}

	/// <summary>
	/// Links the social account to the logged-in player.
	/// </summary>
	public void AuthFacebook(Session session, string connectId, TFServer.JsonResponseHandler callback)
	{
		PostConnectId(session, AUTH_FACEBOOK_ROUTE, connectId, callback);
	}

	/// <summary>
	/// Moves the social account's link from the player it belongs to onto the logged-in player.
	/// </summary>
	public void RemapAuthFacebook(Session session, string connectId, TFServer.JsonResponseHandler callback)
	{
		PostConnectId(session, REMAP_AUTH_FACEBOOK_ROUTE, connectId, callback);
	}

	/// <summary>
	/// Drops the social account's link to the logged-in player.
	/// </summary>
	public void DisconnectAuthFacebook(Session session, string connectId, TFServer.JsonResponseHandler callback)
	{
		PostConnectId(session, DISCONNECT_AUTH_FACEBOOK_ROUTE, connectId, callback);
	}

	private void PostConnectId(Session session, string route, string connectId, TFServer.JsonResponseHandler callback)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["connect_id"] = connectId;
		parameters["type"] = (int)SQServer.LoginType.FACEBOOK;
		session.Server.PostToJSON(SQSettings.SERVER_URL + route, parameters, callback);
	}
}
