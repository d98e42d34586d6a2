/*
 * Swaps a wrestler animator's placeholder victory clips for the clips assigned on this component.
 * The first load reads every assigned public AnimationClip field by reflection into VictoryDict,
 * keyed by the placeholder name that GetMappedClipName gives for the field. LoadAnimationPackage
 * then strips the player index from each of the override controller's slot names, matches the
 * result against those keys and applies the matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class VictoryAnimationPackage : MonoBehaviour
{
    public AnimationClip Victory;
    public AnimationClip Rope;
    public AnimationClip TagVictory_A;
    public AnimationClip TagVictory_B;
    public AnimationClip Camera_Normal;
    public AnimationClip Camera_Tag;
    public AnimationClip Victory_Face;
    public AnimationClip Victory_Face_A;
    public AnimationClip Victory_Face_B;
    public Dictionary<string, AnimationClip> VictoryDict = new Dictionary<string, AnimationClip>();
    private bool initDone = false;
    /// <summary>
    /// Field names not listed here give an empty string.
    /// </summary>
    public string GetMappedClipName(string fieldName)
    {
        switch (fieldName)
        {
            case "Victory": return "Gen_Victory_Dummy_0";
            case "Rope": return "Gen_Victory_Rope_Dummy_0";
            case "TagVictory_A": return "Gen_Victory_Tag_A_Dummy_0";
            case "TagVictory_B": return "Gen_Victory_Tag_B_Dummy_0";
            case "Camera_Normal": return "Gen_Victory_Cam_Dummy_0";
            case "Camera_Tag": return "Gen_Victory_Cam_Tag_Dummy_0";
            case "Victory_Face": return "Gen_Victory_Face_Dummy_0"; 
            case "Victory_Face_A": return "Gen_Victory_Tag_A_Face_Dummy_0";
            case "Victory_Face_B": return "Gen_Victory_Tag_B_Face_Dummy_0";
        }
        return string.Empty;
    }

    private void Init()
    {
        FieldInfo[] fields = typeof(VictoryAnimationPackage).GetFields();
        foreach (FieldInfo fi in fields)
        {
            object value = fi.GetValue(this);
            // The second check uses the Unity object's own equality, so a missing or destroyed
            // clip is skipped as well.
            if (value != null && !value.Equals(null))
            {
                if (value.GetType() == typeof(AnimationClip))
                {
                    string animKey = GetMappedClipName(fi.Name);
                    // Each clip field maps to a distinct name and initDone limits Init to one run,
                    // so Add meets no duplicate key.
                    VictoryDict.Add(animKey, value as AnimationClip);
                }
            }
        }
        initDone = true;
    }

    public void LoadAnimationPackage(Animator targetSource, int index, bool exclude_a = false)
    {
        if (!initDone) Init();
        // Throws if the animator's controller is not an AnimatorOverrideController.
        AnimatorOverrideController overrideController = (AnimatorOverrideController)targetSource.runtimeAnimatorController;
        AnimationClipOverrides clipOverrides = new AnimationClipOverrides(overrideController.overridesCount);
        overrideController.GetOverrides(clipOverrides);
        List<KeyValuePair<AnimationClip, AnimationClip>> pairs = new List<KeyValuePair<AnimationClip, AnimationClip>>(VictoryDict.Count);
        foreach (var pair in clipOverrides)
        {
            // Removes every occurrence of the index digits: with index 2, a slot named
            // Gen_Victory_Dummy_02 becomes Gen_Victory_Dummy_0.
            string animKey = pair.Key.name.Replace(index.ToString(), string.Empty);
            if (animKey == "Gen_Victory_Tag_A_Dummy_0" || animKey == "Gen_Victory_Tag_A_Face_Dummy_0")
            {
                // Returning here skips ApplyOverrides, so pairs already gathered in this call are
                // dropped too.
                if (exclude_a)
                    return;
            }
            if (VictoryDict.ContainsKey(animKey))
            {
                pairs.Add(new KeyValuePair<AnimationClip, AnimationClip>(clipOverrides.GetOriginalClip(pair.Key.name), VictoryDict[animKey]));
            }
            else if (animKey == "Gen_Victory_Rope_Dummy_0")
            {
                // A rope slot with no assigned Rope clip gets a null override, which falls back to
                // the original clip.
                pairs.Add(new KeyValuePair<AnimationClip, AnimationClip>(clipOverrides.GetOriginalClip(pair.Key.name), null));
            }
        }
        overrideController.ApplyOverrides(pairs);
    }
}
