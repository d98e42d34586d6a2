using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Where a given XP total stands on an XP table: the level reached, the XP earned inside that
/// level, the XP still needed for the next one and the fraction of the level done.
/// </summary>
public class XPLevelData
{
	public int mCurrentLevel;

	public int mXPEarnedWithinCurrentLevel;

	/// <summary>
	/// XP still needed for the next level; 0 at the top level of the table.
	/// </summary>
	public int mRemainingXPToLevelUp;

	/// <summary>
	/// From 0 to 1; 1 at the top level of the table.
	/// </summary>
	public float mPercentThroughCurrentLevel;

	public XPLevelData(int currentLevel, int xpEarnedWithinCurrentLevel, int remainingXPToLevelUp)
	{
		mCurrentLevel = currentLevel;
		mXPEarnedWithinCurrentLevel = xpEarnedWithinCurrentLevel;
		mRemainingXPToLevelUp = remainingXPToLevelUp;

		int levelSpan = xpEarnedWithinCurrentLevel + remainingXPToLevelUp;
		mPercentThroughCurrentLevel = (remainingXPToLevelUp <= 0 || levelSpan <= 0)
			? 1f
			: Mathf.Clamp01((float)xpEarnedWithinCurrentLevel / levelSpan);
	}

	/// <summary>
	/// Shows this level on a level label, an XP label ("earned / needed" for the level, or only
	/// the XP still needed when showRemaining is set), an optional label for the XP still needed
	/// and a fill bar. Any of them may be null.
	/// </summary>
	public void PopulateUI(bool showRemaining, Text levelLabel, Text xpLabel, Text remainingLabel, Image fillBar)
	{
		if (levelLabel != null)
		{
			levelLabel.text = mCurrentLevel.ToString();
		}

		if (xpLabel != null)
		{
			if (showRemaining)
			{
				xpLabel.text = mRemainingXPToLevelUp.ToString();
			}
			else
			{
				xpLabel.text = string.Format("{0} / {1}", mXPEarnedWithinCurrentLevel, mXPEarnedWithinCurrentLevel + mRemainingXPToLevelUp);
			}
		}

		if (remainingLabel != null)
		{
			remainingLabel.text = mRemainingXPToLevelUp.ToString();
		}

		if (fillBar != null)
		{
			fillBar.fillAmount = mPercentThroughCurrentLevel;
		}
	}
}
