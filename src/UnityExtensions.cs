using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension methods on engine types: spawning and clearing children, single-axis transform
/// setters, alpha setters, layer and name searches through a hierarchy, and a few value helpers.
/// </summary>
public static class UnityExtensions
{
	private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	#region Children

	/// <summary>
	/// Clones prefab under parent. The clone keeps the prefab's local position, rotation and scale
	/// relative to the parent (as Instantiate(prefab, parent, false)); its layer is left as the
	/// prefab's. A null prefab gives null.
	/// </summary>
	public static T InstantiateAsChild<T>(this Transform parent, T prefab) where T : UnityEngine.Object
	{
		if (prefab == null)
		{
			Debug.LogWarning("InstantiateAsChild: no prefab to instantiate under " + (parent != null ? parent.name : "null"));
			return null;
		}
		T clone = UnityEngine.Object.Instantiate(prefab, parent, false);
		return clone;
	}

	public static T InstantiateAsChild<T>(this GameObject parent, T prefab) where T : UnityEngine.Object
	{
		return InstantiateAsChild(parent != null ? parent.transform : null, prefab);
	}

	/// <summary>
	/// Destroys every child object. As with Destroy, they go at the end of the frame.
	/// </summary>
	public static void DestroyAllChildren(this Transform parent)
	{
		if (parent == null)
		{
			return;
		}
		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
		}
	}

	#endregion

	#region Transform

	public static void SetLocalPositionX(this Transform transform, float x)
	{
		Vector3 p = transform.localPosition;
		p.x = x;
		transform.localPosition = p;
	}

	public static void SetLocalPositionY(this Transform transform, float y)
	{
		Vector3 p = transform.localPosition;
		p.y = y;
		transform.localPosition = p;
	}

	public static void AddLocalPositionX(this Transform transform, float dx)
	{
		Vector3 p = transform.localPosition;
		p.x += dx;
		transform.localPosition = p;
	}

	public static void AddLocalPositionY(this Transform transform, float dy)
	{
		Vector3 p = transform.localPosition;
		p.y += dy;
		transform.localPosition = p;
	}

	public static void AddLocalPositionZ(this Transform transform, float dz)
	{
		Vector3 p = transform.localPosition;
		p.z += dz;
		transform.localPosition = p;
	}

	public static void SetLocalScaleX(this Transform transform, float x)
	{
		Vector3 s = transform.localScale;
		s.x = x;
		transform.localScale = s;
	}

	public static void SetLocalScaleZ(this Transform transform, float z)
	{
		Vector3 s = transform.localScale;
		s.z = z;
		transform.localScale = s;
	}

	#endregion

	#region Alpha

	public static void SetAlpha(this Graphic graphic, float alpha)
	{
		Color c = graphic.color;
		c.a = alpha;
		graphic.color = c;
	}

	public static void SetAlpha(this CanvasGroup group, float alpha)
	{
		group.alpha = alpha;
	}

	#endregion

	#region Hierarchy

	/// <summary>
	/// The first object named name in the hierarchy under go (go itself included), searched depth
	/// first through active and inactive children; null when there is none.
	/// </summary>
	public static GameObject FindInChildren(this GameObject go, string name)
	{
		if (go == null)
		{
			return null;
		}
		if (go.name == name)
		{
			return go;
		}
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
		{
			GameObject found = FindInChildren(t.GetChild(i).gameObject, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Puts go and everything under it on layer, so the camera that draws that layer shows them.
	/// </summary>
	public static void ChangeLayer(this GameObject go, int layer)
	{
		if (go == null)
		{
			return;
		}
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
		{
			ChangeLayer(t.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>
	/// Finds the first T on source or under it and adds a copy of it to destination: a new T whose
	/// public fields and public settable properties are given the original's values. Returns the
	/// copy, or null when source has no T.
	/// </summary>
	public static T CopyComponentInChildren<T>(this GameObject source, GameObject destination) where T : Component
	{
		if (source == null || destination == null)
		{
			return null;
		}
		T original = source.GetComponentInChildren<T>(true);
		if (original == null)
		{
			return null;
		}
		Type type = original.GetType();
		T copy = destination.GetComponent(type) as T;
		if (copy == null)
		{
			copy = destination.AddComponent(type) as T;
		}
		if (copy == null)
		{
			return null;
		}

		BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
		foreach (FieldInfo field in type.GetFields(flags))
		{
			if (!field.IsInitOnly && !field.IsLiteral)
			{
				field.SetValue(copy, field.GetValue(original));
			}
		}
		foreach (PropertyInfo prop in type.GetProperties(flags))
		{
			if (!prop.CanRead || !prop.CanWrite || prop.GetIndexParameters().Length > 0 || CopySkipsProperty(prop.Name))
			{
				continue;
			}
			try
			{
				prop.SetValue(copy, prop.GetValue(original, null), null);
			}
			catch (Exception)
			{
				// A property the engine does not let be set this way keeps the copy's own value.
			}
		}
		return copy;
	}

	/// <summary>
	/// Object identity and state that a component copy must not take over from the original.
	/// </summary>
	private static bool CopySkipsProperty(string name)
	{
		return name == "name" || name == "tag" || name == "hideFlags" || name == "useGUILayout" || name == "runInEditMode";
	}

	/// <summary>
	/// The first element that matches, or the default when none does (or the array is null).
	/// </summary>
	public static T Find<T>(this T[] array, Predicate<T> match)
	{
		if (array != null)
		{
			for (int i = 0; i < array.Length; i++)
			{
				if (match(array[i]))
				{
					return array[i];
				}
			}
		}
		return default(T);
	}

	#endregion

	#region Animation

	/// <summary>
	/// Jumps the state playing on each layer to its last frame and applies it at once, so a skipped
	/// animation ends where it would have.
	/// </summary>
	public static void FinishCurrentPlayingAnimation(this Animator animator)
	{
		if (animator == null)
		{
			return;
		}
		for (int layer = 0; layer < animator.layerCount; layer++)
		{
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(layer);
			animator.Play(state.fullPathHash, layer, 1f);
		}
		animator.Update(0f);
	}

	#endregion

	#region Values

	/// <summary>
	/// Moves value toward target by speed units per second of this frame, without passing it.
	/// </summary>
	public static float TickTowards(this float value, float target, float speed)
	{
		return Mathf.MoveTowards(value, target, speed * Time.deltaTime);
	}

	/// <summary>
	/// Whole seconds since 1970 UTC. A local time is converted to UTC first and a time with no zone
	/// is taken to be UTC; times before 1970 give 0.
	/// </summary>
	public static uint UnixTimestamp(this DateTime time)
	{
		DateTime utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
		double seconds = (utc - UnixEpoch).TotalSeconds;
		if (seconds <= 0.0)
		{
			return 0u;
		}
		if (seconds >= uint.MaxValue)
		{
			return uint.MaxValue;
		}
		return (uint)seconds;
	}

	#endregion
}
