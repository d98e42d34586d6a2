using UnityEngine;

/// <summary>
/// A manager that lives on its own object. GetInstance finds the live one, and only makes one when
/// asked to (create), under a parent if one is given, kept across scene loads if asked to.
/// </summary>
public class LORNETIASingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get { return GetInstance(true, null, true); }
	}

	public static bool HasInstance
	{
		get { return GetInstance(false, null, false) != null; }
	}

	public static T GetInstance(bool create = true, Transform parent = null, bool dontDestroyOnLoad = true)
	{
		if (instance == null)
		{
			instance = FindObjectOfType<T>();
		}
		if (instance == null && create)
		{
			GameObject go = new GameObject(typeof(T).Name);
			if (parent != null)
			{
				go.transform.SetParent(parent, false);
			}
			else if (dontDestroyOnLoad)
			{
				DontDestroyOnLoad(go);
			}
			instance = go.AddComponent<T>();
		}
		return instance;
	}

	public virtual void Awake()
	{
		if (instance == null)
		{
			instance = this as T;
		}
	}

	public virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
