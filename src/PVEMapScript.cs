using UnityEngine;
using Zenfone2Gesture;

/// <summary>
/// Empty component.
/// </summary>
public class PVEMapScript : MonoBehaviour
{
}
