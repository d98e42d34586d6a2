using UnityEngine;

/// <summary>
/// Empty singleton class.
/// </summary>
public class TouchCameraControl : Singleton<TouchCameraControl>
{
	/// <summary>
	/// Whether touches move the map camera; on while a league's map is open.
	/// </summary>
	public bool UseTouchControl;
}
