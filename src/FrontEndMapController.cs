using UnityEngine;

/// <summary>
/// Empty singleton class.
/// </summary>
public class FrontEndMapController : Singleton<FrontEndMapController>
{
}
