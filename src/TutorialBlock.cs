using System.Collections.Generic;

/// <summary>
/// A tutorial block (a row of db_Tutorial.json): its steps in the order they are played, and the
/// block that comes before it. Whether it is done is kept in the player's save
/// (WPPlayerData.FTETracker), so Completed holds across sessions and setting it changes the save.
/// </summary>
public class TutorialBlock : ILoadableData
{
	/// <summary>
	/// The save key of a done block: this prefix and the block's ID.
	/// </summary>
	public const string SAVE_KEY_PREFIX = "TutorialBlock_";

	private readonly List<TutorialState> m_States = new List<TutorialState>();

	public string ID { get; private set; }

	/// <summary>
	/// The block that must be done before this block's first step starts on its own
	/// (TutorialController.StartTutorialIfPrevStateComplete); empty for a block started only by
	/// name (TutorialController.StartTutorialBlock).
	/// </summary>
	public string After { get; private set; }

	/// <summary>
	/// Resources paths of the wrestler models the block's fight shows, loaded before the fight
	/// starts (the Actors column, comma separated; empty for most blocks).
	/// </summary>
	public string[] Actors { get; private set; }

	/// <summary>
	/// The steps in the order they are played; a block may have none yet.
	/// </summary>
	public List<TutorialState> States
	{
		get { return m_States; }
	}

	public bool Completed
	{
		get { return IsCompletedInSave(ID); }
		set { SetInSave(SAVE_KEY_PREFIX + ID, value); }
	}

	/// <summary>
	/// Marks a tutorial key in the save's experience tracker, or clears it.
	/// </summary>
	public static void SetInSave(string key, bool completed)
	{
		WPPlayerData playerData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
		if (completed)
		{
			playerData.SetExperience(key);
		}
		else
		{
			playerData.ClearExperience(key);
		}
	}

	/// <summary>
	/// Whether the player's save has the block of this ID done, whether or not the table has it.
	/// </summary>
	public static bool IsCompletedInSave(string blockID)
	{
		return Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(SAVE_KEY_PREFIX + blockID);
	}

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		After = TFUtils.LoadString(dict, "After", string.Empty);
		Actors = TFUtils.LoadString(dict, "Actors", string.Empty).Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

		m_States.Clear();
		object states;
		List<object> rows = dict.TryGetValue("States", out states) ? states as List<object> : null;
		if (rows == null)
		{
			return;
		}
		foreach (object row in rows)
		{
			Dictionary<string, object> stateDict = row as Dictionary<string, object>;
			if (stateDict != null)
			{
				m_States.Add(new TutorialState(ID, m_States.Count, stateDict));
			}
		}
	}
}
