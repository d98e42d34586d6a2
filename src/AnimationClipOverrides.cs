using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The override pairs of an AnimatorOverrideController (original clip, replacement), filled by
/// GetOverrides, so a clip slot can be found by the name of its original clip.
/// </summary>
public class AnimationClipOverrides : List<KeyValuePair<AnimationClip, AnimationClip>>
{
	public AnimationClipOverrides(int capacity) : base(capacity)
	{
	}

	/// <summary>
	/// The original clip of the first pair whose original is named name, or null when none is.
	/// </summary>
	public AnimationClip GetOriginalClip(string name)
	{
		for (int i = 0; i < Count; i++)
		{
			AnimationClip original = this[i].Key;
			if (original != null && original.name == name)
			{
				return original;
			}
		}
		return null;
	}
}
