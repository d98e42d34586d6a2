using UnityEngine;

/// <summary>
/// Random picks for the board and the AI, drawn from the engine's generator (so a seed set through
/// Random.InitState repeats them).
/// </summary>
public static class LORNETIARandom
{
	/// <summary>
	/// An index from 0 to count - 1; 0 when count is 0 or less.
	/// </summary>
	public static int GetRandomIndex(int count)
	{
		if (count <= 0)
		{
			return 0;
		}
		return Random.Range(0, count);
	}

	/// <summary>
	/// A value from min to max, both included.
	/// </summary>
	public static float GetValue(float min, float max)
	{
		return Random.Range(min, max);
	}
}
