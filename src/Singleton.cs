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

	/// <summary>
	/// For one object that serves every scene: the first is kept across scene loads (when it is a
	/// root), and a later copy, such as one from a reloaded scene, destroys itself and returns false.
	/// </summary>
	protected bool KeepOnlyFirst()
	{
		if (Instance != this)
		{
			Destroy(gameObject);
			return false;
		}
		if (transform.parent == null)
		{
			DontDestroyOnLoad(gameObject);
		}
		return true;
	}

	protected virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
