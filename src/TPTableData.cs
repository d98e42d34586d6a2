using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of the move training table, for wrestlers of one rarity (the row ID is the rarity,
/// "5"): the training points (TP) each move level step costs. The row's "Cost" cell lists the
/// steps separated by commas, level 1 to 2 first, e.g. "100,200,400".
/// </summary>
public class TPTableData : ILoadableData
{
	private List<int> mCosts = new List<int>();

	public string ID { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		mCosts.Clear();
		string cell = TFUtils.LoadString(dict, "Cost", string.Empty);
		foreach (string part in cell.Split(','))
		{
			int cost;
			if (int.TryParse(part.Trim(), out cost))
			{
				mCosts.Add(cost);
			}
			else if (part.Trim().Length > 0)
			{
				Debug.LogWarning("TPTableData: bad cost '" + part + "' in " + ID);
			}
		}
	}

	/// <summary>
	/// The TP of the step from zero-based level index to the next (index 0 is level 1 to 2).
	/// Indices past the table give its last step, below 0 its first; 0 for an empty row.
	/// </summary>
	public int GetCost(int index)
	{
		if (mCosts.Count == 0)
		{
			return 0;
		}
		return mCosts[Mathf.Clamp(index, 0, mCosts.Count - 1)];
	}

	/// <summary>
	/// Where this many TP take a move that is at zero-based level (with no TP into it): the
	/// zero-based level reached and the TP left into that level. Steps are paid while the TP
	/// cover them, up to the end of the table; with costs 100,200, level 0 and 350 TP give level 2
	/// and 50 left.
	/// </summary>
	public void GetPreviewLevel(int level, int xp, out int previewLevel, out int previewXp)
	{
		previewLevel = Mathf.Max(level, 0);
		previewXp = xp;
		while (previewLevel < mCosts.Count)
		{
			int cost = mCosts[previewLevel];
			if (cost <= 0 || previewXp < cost)
			{
				break;
			}
			previewXp -= cost;
			previewLevel++;
		}
	}
}
