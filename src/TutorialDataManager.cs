using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The tutorial table (Blueprints/db_Tutorial.json): one row per block, each with its steps in
/// play order. Serves the blocks by ID and the steps by their own ID.
/// </summary>
public class TutorialDataManager : DataManager<TutorialBlock>
{
	private static TutorialDataManager _instance;

	private readonly Dictionary<string, TutorialState> m_States = new Dictionary<string, TutorialState>();

	public TutorialDataManager(string path)
	{
		FilePath = path;
	}

	public static TutorialDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TutorialDataManager(Path.Combine("Blueprints", "db_Tutorial.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The block of this ID, or null when the table has none.
	/// </summary>
	public TutorialBlock GetBlock(string blockID)
	{
		return GetData(blockID, true);
	}

	/// <summary>
	/// The step of this ID, or null when no block has it.
	/// </summary>
	public TutorialState GetState(string stateID)
	{
		TutorialState state;
		if (stateID != null && m_States.TryGetValue(stateID, out state))
		{
			return state;
		}
		return null;
	}

	/// <summary>
	/// A debug shortcut: marks every block done in the save except the ones named.
	/// </summary>
	public void DebugCompleteAllBlocksExcept(List<string> blockIDs)
	{
		foreach (TutorialBlock block in DatabaseArray)
		{
			if (blockIDs == null || !blockIDs.Contains(block.ID))
			{
				block.Completed = true;
			}
		}
	}

	protected override void PostLoad()
	{
		m_States.Clear();
		foreach (TutorialBlock block in DatabaseArray)
		{
			foreach (TutorialState state in block.States)
			{
				if (m_States.ContainsKey(state.ID))
				{
					Debug.LogWarning("TutorialDataManager: step '" + state.ID + "' appears twice; the first is kept");
				}
				else
				{
					m_States.Add(state.ID, state);
				}
			}
		}
	}

	public override void Unload()
	{
		base.Unload();
		m_States.Clear();
	}
}
