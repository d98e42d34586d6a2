/// <summary>
/// Random picks for game code that is not part of the puzzle board's seeded rolls (e.g. which
/// finisher animation to play). Uses the engine's random generator.
/// </summary>
public static class KFFRandom
{
	/// <summary>
	/// A random index into a list of count items, from 0 to count - 1; 0 when count is 0 or less.
	/// </summary>
	public static int GetRandomIndex(int count)
	{
		if (count <= 0)
		{
			return 0;
		}
		return UnityEngine.Random.Range(0, count);
	}
}
