using UnityEngine;

/// <summary>
/// Camera lookup over a list the caller gathered once (FindObjectsOfType(typeof(Camera))).
/// </summary>
public static class KFFUtils
{
	/// <summary>
	/// The first camera in cameras whose culling mask includes layer; entries that are not cameras,
	/// or have been destroyed, are skipped. Null when none draws the layer.
	/// </summary>
	public static Camera FindCameraForLayer(int layer, Object[] cameras)
	{
		if (cameras == null || layer < 0 || layer > 31)
		{
			return null;
		}
		int bit = 1 << layer;
		foreach (Object obj in cameras)
		{
			Camera cam = obj as Camera;
			if (cam != null && (cam.cullingMask & bit) != 0)
			{
				return cam;
			}
		}
		return null;
	}
}
