using UnityEngine;

/// <summary>
/// The older front of the memory manager, reached through KFFSingleton: it runs
/// LORNETIAMemoryManager's unload of unused assets.
/// </summary>
public class KFFMemoryManager : MonoBehaviour
{
	/// <summary>
	/// Starts unloading the assets nothing uses any more (see
	/// LORNETIAMemoryManager.UnloadUnusedAssetsCoroutine); log names the caller in the log line.
	/// </summary>
	public Coroutine UnloadUnusedAssetsCoroutine(string log)
	{
		return StartCoroutine(LORNETIASingleton<LORNETIAMemoryManager>.Instance.UnloadUnusedAssetsCoroutine(log));
	}
}
