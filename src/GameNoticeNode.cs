using System;
using System.Collections.Generic;

/// <summary>
/// One notice kept in the player's save until it is shown, such as a rank-up or daily reward
/// popup. Each kind of notice is a subclass; the save stores its ID, its type name and the
/// entries of mDataDict, and loads them back through Deserialize.
/// </summary>
public class GameNoticeNode
{
	public string ID;

	/// <summary>
	/// The notice's own type, used to find notices of one kind in the list.
	/// </summary>
	public Type MyType;

	/// <summary>
	/// The notice's data, saved with it.
	/// </summary>
	public Dictionary<string, object> mDataDict;

	/// <summary>
	/// Seconds to wait before the notice is shown.
	/// </summary>
	public float WaitSec;

	/// <summary>
	/// Set by a subclass while its popup is up.
	/// </summary>
	protected bool mIsActive;

	/// <summary>
	/// Fills in and shows the notice. The base notice has nothing to show.
	/// </summary>
	public virtual void PopulateAndStart()
	{
	}

	/// <summary>
	/// True while the notice is being shown; callers wait for it to turn false.
	/// </summary>
	public virtual bool IsActive()
	{
		return mIsActive;
	}

	/// <summary>
	/// Restores the data saved with the notice: every saved entry except its "ID" and "Type".
	/// </summary>
	public virtual void Deserialize(Dictionary<string, object> dict)
	{
		mDataDict = new Dictionary<string, object>();
		if (dict == null)
		{
			return;
		}

		foreach (KeyValuePair<string, object> pair in dict)
		{
			if (pair.Key != "ID" && pair.Key != "Type")
			{
				mDataDict[pair.Key] = pair.Value;
			}
		}
	}
}
