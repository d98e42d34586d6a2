using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

/// <summary>
/// The logged-in player as the server knows it: its id and whether the server made it for this
/// login. Made from the login's reply; kept on the device in persistentDataPath/player.json.
/// </summary>
public class Player
{
	private const string LOCAL_FILE = "player.json";

	public string playerId;

	/// <summary>
	/// The server made this player at this login (a new device).
	/// </summary>
	public bool isNew;

	/// <summary>
	/// Sends the login for the device; its reply is filed with the session's async replies under
	/// key, where Session.Authorizing picks it up.
	/// </summary>
	public static void LoadFromNetwork(string key, Session session, string deviceId, string aliasId)
	{
		session.Server.UserLogin(deviceId, aliasId, session.Auth.PlatformName, session.AsyncResponder(key));
	}

	/// <summary>
	/// The player in a login reply: "user_id" and "is_new", inside "data" or at the top.
	/// </summary>
	public static Player LoadFromDataDict(Dictionary<string, object> dict)
	{
		Dictionary<string, object> data = TFUtils.TryLoadDict(dict, "data") ?? dict;
		Player player = new Player();
		player.playerId = TFUtils.TryLoadString(data, "user_id") ?? string.Empty;
		player.isNew = TFUtils.LoadBool(data, "is_new", false);
		return player;
	}

	public void SaveLocally()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["user_id"] = playerId;
		dict["is_new"] = isNew;
		try
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(Path.Combine(Application.persistentDataPath, LOCAL_FILE), Json.Serialize(dict));
		}
		catch (IOException e)
		{
			TFUtils.ErrorLog("Player: could not keep the player locally: " + e.Message);
		}
	}
}
