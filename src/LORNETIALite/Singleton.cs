using UnityEngine;

namespace LORNETIALite
{
	/// <summary>
	/// Base of the battle screen's one-per-scene panels (pause menu, input notification). They are
	/// reached through the global Singleton&lt;T&gt;.Instance / HasInstance, which find the live
	/// component; this base only marks the kind.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
	}
}
