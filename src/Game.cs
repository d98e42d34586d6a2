using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The session's game data on the server: its file requests (the save, the messages, the user
/// info, the server version) and what they brought back. Each request's reply is filed with the
/// session under its key and handled by Session.ProcessAsyncResponse on the game loop; AccessDone
/// is false while one is outstanding.
/// </summary>
public class Game
{
	private const string LOCAL_FILE_PREFIX = "game_";

	private Player m_Player;

	public Game()
	{
		AccessDone = true;
		MyServerVersion = new Version(0, 0);
		MyMessages = new List<string>();
		MyMessagesList = new List<string>();
	}

	/// <summary>
	/// False from a request until its reply has been handled on the game loop.
	/// </summary>
	public bool AccessDone { get; set; }

	public Version MyServerVersion { get; set; }

	/// <summary>
	/// The user info reply's text (or an error object's).
	/// </summary>
	public string MyUserInfo { get; set; }

	/// <summary>
	/// The messages fetched so far, in list order.
	/// </summary>
	public List<string> MyMessages { get; private set; }

	/// <summary>
	/// The ids of the messages still to fetch; the session takes them from the front.
	/// </summary>
	public List<string> MyMessagesList { get; private set; }

	public void SetPlayer(Player player)
	{
		m_Player = player;
	}

	public void LoadFromNetwork(string key, Session session)
	{
		AccessDone = false;
		session.WebFileServer.GetGameData(session.AsyncFileResponder(key));
	}

	public void DeleteFromNetwork(string key, Session session)
	{
		AccessDone = false;
		session.WebFileServer.DeleteGameData(session.AsyncFileResponder(key));
	}

	/// <summary>
	/// Fetches the message ids ({"messages": [id...]}) into MyMessagesList, then asks the session
	/// for the first message; the session fetches the rest one by one.
	/// </summary>
	public void GetMessagesList(string key, Session session)
	{
		session.WebFileServer.GetMessagesList(delegate(TFWebFileResponse response)
		{
			LORNETIAHttpHealthMonitor.UpdateStatus(response.StatusCode);
			MyMessagesList.Clear();
			Dictionary<string, object> dict = (int)response.StatusCode == 200 ? response.GetAsJSONDict() : null;
			List<object> ids = dict == null ? null : TFUtils.LoadList<object>(dict, "messages");
			if (ids != null)
			{
				foreach (object id in ids)
				{
					MyMessagesList.Add(Convert.ToString(id));
				}
			}
			else
			{
				TFUtils.DebugLog("Game: no message list (" + key + "): status " + response.StatusCode);
			}
			if (MyMessagesList.Count > 0)
			{
				session.GetMessage(MyMessagesList[0]);
			}
		});
	}

	public void GetMessage(string key, string id, Session session)
	{
		AccessDone = false;
		session.WebFileServer.GetMessage(id, session.AsyncFileResponder(key));
	}

	public void GetUserInfo(string key, Session session)
	{
		AccessDone = false;
		session.WebFileServer.GetUserInfo(session.AsyncFileResponder(key));
	}

	public void GetServerVersion(string key, Session session)
	{
		AccessDone = false;
		session.WebFileServer.GetServerVersion(session.AsyncFileResponder(key));
	}

	/// <summary>
	/// Keeps the game data (the server's save reply) on the device, one file per player.
	/// </summary>
	public void SaveLocally(string data)
	{
		string name = LOCAL_FILE_PREFIX + (m_Player == null || string.IsNullOrEmpty(m_Player.playerId) ? "player" : m_Player.playerId) + ".json";
		try
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(Path.Combine(Application.persistentDataPath, name), data ?? string.Empty);
		}
		catch (IOException e)
		{
			TFUtils.ErrorLog("Game: could not keep the game data locally: " + e.Message);
		}
	}
}
