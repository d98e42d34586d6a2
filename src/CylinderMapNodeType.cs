/*
 * Kinds of node placed on the cylinder map.
 */
using UnityEngine;

public enum CylinderMapNodeType {
	Quest,
	Corner,
	Building8x8, // HQ
	Building8x4 // Gym
}
