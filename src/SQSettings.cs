using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MiniJSON;
using UnityEngine;

/// <summary>
/// The game server's settings. Init reads StreamingAssets/server_settings.json, whose
/// "server_url" is the server's base address; the environment variable GAME_SERVER_URL, when set,
/// overrides it (so a test or the host can point the game at a server on another port).
/// SERVER_URL always ends with "/", so a route is simply appended to it.
/// </summary>
public static class SQSettings
{
	public const string SETTINGS_FILE = "server_settings.json";
	public const string SERVER_URL_VARIABLE = "GAME_SERVER_URL";

	/// <summary>
	/// How long getJsonPath waits for a file it reads through a URL.
	/// </summary>
	private const int URL_READ_TIMEOUT_MS = 10000;

	public static string SERVER_URL = string.Empty;

	public static void Init()
	{
		string url = Environment.GetEnvironmentVariable(SERVER_URL_VARIABLE);
		if (string.IsNullOrEmpty(url))
		{
			url = ReadServerUrl();
		}
		if (string.IsNullOrEmpty(url))
		{
			TFUtils.ErrorLog("SQSettings: no server_url in " + SETTINGS_FILE + " and no " + SERVER_URL_VARIABLE + "; the game has no server.");
			SERVER_URL = string.Empty;
			return;
		}
		SERVER_URL = url.EndsWith("/") ? url : url + "/";
	}

	/// <summary>
	/// The text of a JSON file reached through a URL (a packed streaming asset), or of a plain
	/// file. Waits for the download; returns null when it fails.
	/// </summary>
	public static string getJsonPath(string path)
	{
		if (!path.Contains("://"))
		{
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		using (WWW www = new WWW(path))
		{
			int waited = 0;
			while (!www.isDone && waited < URL_READ_TIMEOUT_MS)
			{
				Thread.Sleep(5);
				waited += 5;
			}
			if (!www.isDone || !string.IsNullOrEmpty(www.error))
			{
				TFUtils.ErrorLog("SQSettings: could not read " + path + ": " + (www.isDone ? www.error : "timed out"));
				return null;
			}
			return www.text;
		}
	}

	private static string ReadServerUrl()
	{
		string path = TFUtils.GetStreamingAssetsFile(SETTINGS_FILE);
		string json = getJsonPath(path);
		Dictionary<string, object> settings = string.IsNullOrEmpty(json) ? null : Json.Deserialize(json) as Dictionary<string, object>;
		return settings == null ? null : TFUtils.TryLoadString(settings, "server_url");
	}
}
