/*
 * Empty component, declaring no fields, methods or behaviour itself.
 */
using UnityEngine;

public class PVEMapPathGizmo : MonoBehaviour
{
}
