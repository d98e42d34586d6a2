using UnityEngine;
using System.Net;

/// <summary>
/// Watches the status of the game server's replies. A reply the server could not give (no answer,
/// a timeout or a server error) counts as a failure; any other reply means the connection works and
/// clears the count. When failures go on for FAILURES_BEFORE_OUTAGE replies in a row and
/// OUTAGE_SECONDS, an outage is logged once, and its end when a good reply comes. Disabled while the
/// game reloads on purpose, so the failed calls of the teardown are not taken for an outage.
/// </summary>
public static class LORNETIAHttpHealthMonitor
{
	private const int FAILURES_BEFORE_OUTAGE = 3;
	private const float OUTAGE_SECONDS = 10f;

	private static bool s_Enabled = true;
	private static int s_Failures;
	private static float s_FirstFailureTime;
	private static bool s_OutageReported;

	/// <summary>
	/// Takes the status of one reply.
	/// </summary>
	public static void UpdateStatus(HttpStatusCode status)
	{
		if (!s_Enabled)
			return;

		if (IsFailure(status))
		{
			if (s_Failures == 0)
			{
				s_FirstFailureTime = Time.realtimeSinceStartup;
			}
			s_Failures++;
		}
		else
		{
			if (s_OutageReported)
			{
				Debug.Log("HTTP health: the server answers again (" + (int)status + ") after " + s_Failures + " failed replies");
			}
			s_Failures = 0;
			s_OutageReported = false;
		}
	}

	/// <summary>
	/// Runs each frame: reports an outage that has lasted long enough.
	/// </summary>
	public static void Update()
	{
		if (!s_Enabled || s_OutageReported || s_Failures < FAILURES_BEFORE_OUTAGE)
			return;

		if (Time.realtimeSinceStartup - s_FirstFailureTime >= OUTAGE_SECONDS)
		{
			s_OutageReported = true;
			LORNETIADebug.LogCriticalError("HTTP health: " + s_Failures + " failed server replies in a row over " + Mathf.RoundToInt(Time.realtimeSinceStartup - s_FirstFailureTime) + " s");
		}
	}

	/// <summary>
	/// Stops watching until Reset.
	/// </summary>
	public static void Disable()
	{
		s_Enabled = false;
	}

	/// <summary>
	/// Forgets past failures and watches again.
	/// </summary>
	public static void Reset()
	{
		s_Enabled = true;
		s_Failures = 0;
		s_OutageReported = false;
	}

	private static bool IsFailure(HttpStatusCode status)
	{
		int code = (int)status;
		return code == 0 || code == (int)HttpStatusCode.RequestTimeout || code >= 500;
	}
}
