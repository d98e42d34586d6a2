using System;
using UnityEngine;

/// <summary>
/// The older front of the resource manager, reached through KFFSingleton: loads go to
/// LORNETIAResourceManager.
/// </summary>
public class KFFResourceManager : MonoBehaviour
{
	/// <summary>
	/// The resource at this path, or null.
	/// </summary>
	public UnityEngine.Object LoadResource(string path)
	{
		return LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(path);
	}

	/// <summary>
	/// The resource of this type at this path, or null.
	/// </summary>
	public UnityEngine.Object LoadResource(string path, Type type)
	{
		return LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(path, type);
	}

	/// <summary>
	/// Gives the UI graphics under the object the fast UI material.
	/// </summary>
	public static void ApplyFastUIShaderToChildren(GameObject parent)
	{
		LORNETIAResourceManager.ApplyFastUIShaderToChildren(parent);
	}
}
