using UnityEngine;

/// <summary>
/// The game's prefab manager: prefab references go through FixPrefab before they are spawned.
/// The work is KFFPrefabManager's.
/// </summary>
public class LORNETIAPrefabManager : LORNETIASingleton<LORNETIAPrefabManager>
{
	/// <summary>
	/// See KFFPrefabManager.FixPrefab: the low-res variant on a low-end device when allowed, else
	/// the prefab itself.
	/// </summary>
	public Object FixPrefab(Object prefab, bool allowLowRes = true)
	{
		return KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(prefab, allowLowRes);
	}
}
