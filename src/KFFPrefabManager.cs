using UnityEngine;

/// <summary>
/// Settles which prefab a serialized prefab reference should spawn. Reached as
/// KFFSingleton&lt;KFFPrefabManager&gt;.Instance.
/// </summary>
public class KFFPrefabManager : MonoBehaviour
{
	private const string LOW_RES_PREFIX = "low_";

	/// <summary>
	/// Returns the prefab to use in place of the one given (which may be a GameObject or a
	/// component on one). On a low-end device, when allowLowRes is set, that is the low-res
	/// variant loaded by the prefab's name with the "low_" prefix, if the game has one; otherwise
	/// it is the prefab itself. Null stays null.
	/// </summary>
	public Object FixPrefab(Object prefab, bool allowLowRes = true)
	{
		if (prefab == null)
		{
			return null;
		}
		if (allowLowRes && KFFLODManager.IsLowEndDevice() && !prefab.name.StartsWith(LOW_RES_PREFIX))
		{
			Object lowRes = Resources.Load(LOW_RES_PREFIX + prefab.name, prefab.GetType());
			if (lowRes != null)
			{
				return lowRes;
			}
		}
		return prefab;
	}
}
