using UnityEngine;

/// <summary>
/// Fits the UI to the screen's safe area; it knows whether the device has the notched iPhone X
/// screen, whose cameras take a narrower view port.
/// </summary>
public class SetCanvasBounds : MonoBehaviour
{
	/// <summary>
	/// True on an iPhone X (device models iPhone10,3 and iPhone10,6).
	/// </summary>
	public static bool isIPhoneX
	{
		get { return SystemInfo.deviceModel == "iPhone10,3" || SystemInfo.deviceModel == "iPhone10,6"; }
	}
}
