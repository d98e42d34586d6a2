using UnityEngine;

/// <summary>
/// Reaches a manager of type T as KFFSingleton&lt;T&gt;.Instance: the live one if there is one
/// (whatever singleton base T uses), else a new one on its own object kept across scene loads.
/// </summary>
public class KFFSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
			}
			if (instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				instance = go.AddComponent<T>();
			}
			return instance;
		}
	}
}
