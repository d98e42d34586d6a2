using UnityEngine;

/// <summary>
/// Spawns the battle's particle effects from its list of effect prefabs, by index (indexed
/// animation events) or by prefab name (named animation events), and holds the damage label
/// prefab the event receiver places over a hit.
/// </summary>
public class VFXManager : Singleton<VFXManager>
{
	/// <summary>
	/// The effect prefabs; an event's VFX index is a position in this list.
	/// </summary>
	public GameObject[] vfx_list = new GameObject[0];

	/// <summary>
	/// The damage number prefab spawned on the particle canvas where a hit's effect appears.
	/// </summary>
	public GameObject vfx_damage_label;

	/// <summary>
	/// A new copy of the effect at that index, or null when the index is outside the list or its
	/// slot is empty.
	/// </summary>
	public GameObject PlayVFX(int index, Vector3 position, Quaternion rotation)
	{
		if (vfx_list == null || index < 0 || index >= vfx_list.Length)
		{
			return null;
		}
		return Spawn(vfx_list[index], position, rotation);
	}

	/// <summary>
	/// A new copy of the first listed effect with that prefab name, or null when none has it.
	/// </summary>
	public GameObject PlayVFX(string vfxName, Vector3 position, Quaternion rotation)
	{
		if (vfx_list == null || string.IsNullOrEmpty(vfxName))
		{
			return null;
		}
		for (int i = 0; i < vfx_list.Length; i++)
		{
			if (vfx_list[i] != null && vfx_list[i].name == vfxName)
			{
				return Spawn(vfx_list[i], position, rotation);
			}
		}
		return null;
	}

	private GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if (prefab == null)
		{
			return null;
		}
		return Instantiate(prefab, position, rotation);
	}
}
