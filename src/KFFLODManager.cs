using UnityEngine;

/// <summary>
/// Level of detail by device: whether this is a low-end device (few cores or little memory), an
/// Android device, and whether the frame rate has fallen below the target.
/// </summary>
public static class KFFLODManager
{
	public const int TARGET_FRAME_RATE = 30;

	private const int LOW_END_MEMORY_MB = 1024;

	private const int LOW_END_PROCESSORS = 2;

	public static bool IsLowEndDevice()
	{
		return SystemInfo.systemMemorySize < LOW_END_MEMORY_MB || SystemInfo.processorCount < LOW_END_PROCESSORS;
	}

	public static bool IsAndroidDevice()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	/// <summary>
	/// True when the last frame took longer than the target frame rate allows.
	/// </summary>
	public static bool IsLowFPS()
	{
		return Time.unscaledDeltaTime > 1f / TARGET_FRAME_RATE;
	}
}
