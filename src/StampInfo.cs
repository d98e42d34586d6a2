/*
 * Per-target stamp record holding the grid cell, target, flying and stamp objects, and fallback
 * position.
 */
using UnityEngine;

public class StampInfo
{
	public PZGameGridCell gc;

	public GameObject stampTarget;

	public GameObject flyObj;

	public GameObject stampObj;

	public Vector3 stampPos = Vector3.zero;
}
