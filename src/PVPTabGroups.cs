/*
 * Declares an empty class with no members, state or behavior.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;

public class PVPTabGroups
{
    
}
