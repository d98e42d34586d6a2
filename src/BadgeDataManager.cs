/*
 * Gives shared access to the badge table through one manager, which Instance creates on its first
 * read and returns on every later read.
 */
using UnityEngine;

using System.IO;

/// <summary>
/// The badge table, Blueprints/db_Badge.json.
/// </summary>
public class BadgeDataManager : DataManager<BadgeData>
{
	private static BadgeDataManager _instance;

	public BadgeDataManager(string path)
	{
		FilePath = path;
	}

	public static BadgeDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new BadgeDataManager(Path.Combine("Blueprints", "db_Badge.json"));
			}
			return _instance;
		}
	}
}
