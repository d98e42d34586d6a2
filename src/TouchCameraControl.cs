using UnityEngine;
using Zenfone2Gesture;

/// <summary>
/// Empty singleton class.
/// </summary>
public class TouchCameraControl : Singleton<TouchCameraControl>
{
}
