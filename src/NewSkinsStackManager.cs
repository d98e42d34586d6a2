using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stack of newly unlocked skins: each waits until its unlock presentation has played and the
/// player wears it. Both lists are kept in the player's preferences, so they last across starts.
/// </summary>
public class NewSkinsStackManager : Singleton<NewSkinsStackManager>
{
	private const string STACK_PREF_KEY = "NewSkinsStack";

	private const string PLAYED_PREF_KEY = "NewSkinsStack_PresentationPlayed";

	private List<string> m_Stack;

	private List<string> m_PresentationPlayed;

	/// <summary>
	/// Notes that the unlock presentation of the skin has played, so it is not played again.
	/// </summary>
	public void SetUnlockPresentationPlayed(string skinID)
	{
		Load();
		if (string.IsNullOrEmpty(skinID) || m_PresentationPlayed.Contains(skinID))
		{
			return;
		}
		m_PresentationPlayed.Add(skinID);
		Save();
	}

	/// <summary>
	/// Takes the skin off the stack (and its presentation note with it): it is no longer new.
	/// </summary>
	public void Remove(string skinID)
	{
		Load();
		bool removed = m_Stack.Remove(skinID);
		removed |= m_PresentationPlayed.Remove(skinID);
		if (removed)
		{
			Save();
		}
	}

	private void Load()
	{
		if (m_Stack != null)
		{
			return;
		}
		m_Stack = ReadList(STACK_PREF_KEY);
		m_PresentationPlayed = ReadList(PLAYED_PREF_KEY);
	}

	private void Save()
	{
		PlayerPrefs.SetString(STACK_PREF_KEY, string.Join(",", m_Stack.ToArray()));
		PlayerPrefs.SetString(PLAYED_PREF_KEY, string.Join(",", m_PresentationPlayed.ToArray()));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// A list kept as comma-separated skin IDs.
	/// </summary>
	private static List<string> ReadList(string key)
	{
		List<string> list = new List<string>();
		foreach (string id in PlayerPrefs.GetString(key, string.Empty).Split(','))
		{
			if (!string.IsNullOrEmpty(id) && !list.Contains(id))
			{
				list.Add(id);
			}
		}
		return list;
	}
}
