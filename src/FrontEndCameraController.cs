using UnityEngine;

/// <summary>
/// The front end's cameras; screens that drag tiles or place canvases in world space read the UI
/// camera from here.
/// </summary>
public class FrontEndCameraController : Singleton<FrontEndCameraController>
{
	/// <summary>
	/// The camera that renders the front-end UI canvases.
	/// </summary>
	public Camera FrontEndUICam;
}
