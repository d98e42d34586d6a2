using UnityEngine;

/// <summary>
/// One MonoBehaviour of a kind: Instance finds the live one, or makes it on a new object when there
/// is none; HasInstance tells whether one is there without making it.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (!HasInstance)
			{
				instance = new GameObject(typeof(T).Name).AddComponent<T>();
			}
			return instance;
		}
	}

	public static bool HasInstance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
			}
			return instance != null;
		}
	}

	public static T GetInstance()
	{
		return Instance;
	}

	protected virtual void Awake()
	{
		if (instance == null)
		{
			instance = this as T;
		}
	}

	protected virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
