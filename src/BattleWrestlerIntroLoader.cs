using UnityEngine;

/// <summary>
/// Loads the battle's wrestler intro (entrance) prefab on first request and keeps one instance.
/// </summary>
public class BattleWrestlerIntroLoader : Singleton<BattleWrestlerIntroLoader>
{
	/// <summary>
	/// Resource path of the intro prefab, which holds a WrestlerIntroController.
	/// </summary>
	public string prefabName;

	private WrestlerIntroController theController;

	/// <summary>
	/// The intro controller, made as a child of this object on first call.
	/// </summary>
	public WrestlerIntroController GetController()
	{
		if (theController == null)
		{
			GameObject resource = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(prefabName) as GameObject;
			GameObject child = gameObject.InstantiateAsChild(resource);
			if (child != null)
			{
				theController = child.GetComponent<WrestlerIntroController>();
			}
		}
		return theController;
	}

	/// <summary>
	/// Destroys the intro once it has played; a later GetController loads it again.
	/// </summary>
	public void DestroyController()
	{
		if (theController != null)
		{
			Destroy(theController.gameObject);
		}
		theController = null;
	}
}
