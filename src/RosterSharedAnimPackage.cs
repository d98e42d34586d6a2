/*
 * Holds three inspector-filled lists of menu idle, menu intro and tag intro clips, plus a
 * name-to-clip dictionary. Its own code neither fills the dictionary nor reads the lists.
 */
using UnityEngine;
using System.Collections.Generic;


public class RosterSharedAnimPackage : MonoBehaviour
{
    [Header("Menu_Idle")]
    public List<AnimationClip> MenuIdles = new List<AnimationClip>();

    [Header("Menu_Intro")]
    public List<AnimationClip> MenuIntros = new List<AnimationClip>();

    [Header("Intro_Tag")]
    public List<AnimationClip> IntroTag = new List<AnimationClip>();


    public Dictionary<string, AnimationClip> RosterDict = new Dictionary<string, AnimationClip>();

    // Use this for initialization
    void Start () {
		
	}
}
