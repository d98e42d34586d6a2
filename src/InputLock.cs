using UnityEngine;

/// <summary>
/// Holds input off while something plays out. Locks nest: each Lock needs its Unlock, and input is
/// locked while any is held; ForceUnlock drops them all (before a reload). Handlers that must wait
/// ask IsLocked.
/// </summary>
public static class InputLock
{
	private static int s_LockCount;

	public static void Lock()
	{
		s_LockCount++;
	}

	/// <summary>
	/// Releases one lock. An Unlock with none held does nothing, so a stray one cannot leave the
	/// count below zero.
	/// </summary>
	public static void Unlock()
	{
		if (s_LockCount > 0)
		{
			s_LockCount--;
		}
	}

	public static void ForceUnlock()
	{
		s_LockCount = 0;
	}

	/// <summary>
	/// True while any lock is held. With log (the default) a locked answer is also written to the
	/// log with the count; callers that ask every frame pass false.
	/// </summary>
	public static bool IsLocked(bool log = true)
	{
		bool locked = s_LockCount > 0;
		if (locked && log)
		{
			Debug.Log("InputLock: locked (" + s_LockCount + ")");
		}
		return locked;
	}
}
