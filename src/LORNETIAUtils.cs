using UnityEngine;

/// <summary>
/// Helpers for the resource manager and screens: low-res asset paths and finding the camera that
/// draws a layer.
/// </summary>
public static class LORNETIAUtils
{
	/// <summary>
	/// On a low-end device, the path of the low-res copy of an asset (the file part gets the "low_"
	/// prefix, as LORNETIAResourceManager.GetResourceName does); otherwise the path unchanged.
	/// </summary>
	public static string FixPathForLowRes(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return path;
		}
		return LORNETIAResourceManager.GetResourceName(path);
	}

	/// <summary>
	/// The first enabled camera whose culling mask includes layer, or null (also for a layer of -1,
	/// which LayerMask.NameToLayer gives for an unknown name).
	/// </summary>
	public static Camera FindCameraForLayer(int layer)
	{
		if (layer < 0 || layer > 31)
		{
			return null;
		}
		int bit = 1 << layer;
		foreach (Camera cam in Camera.allCameras)
		{
			if (cam != null && (cam.cullingMask & bit) != 0)
			{
				return cam;
			}
		}
		return null;
	}
}
