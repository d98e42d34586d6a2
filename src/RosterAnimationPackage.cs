/*
 * Collects the animation clips assigned on this component and applies them as overrides to
 * animator override controllers. On first load, Init uses reflection to map each public
 * AnimationClip field's name to its clip. LoadAnimationPackage then pairs each name's original
 * clip from the controller's overrides with the replacement clip and applies the whole set in one
 * call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class RosterAnimationPackage : MonoBehaviour
{
    [Header("Styled_Roster")]
    public AnimationClip M_Roster_Empty_Idle;
    public AnimationClip Intro_Gen_01_P1;
    public AnimationClip Recruit_Wrestler_Gen_01;
    public AnimationClip Fuse_01;
    public AnimationClip Enhance_01;
    public AnimationClip Evolve_01;
    public AnimationClip Intro_Tag_Dummy01_A;
    public AnimationClip Intro_Tag_Dummy01_B;
    public AnimationClip Intro_Tag_Dummy02_A;
    public AnimationClip Intro_Tag_Dummy02_B;
    public AnimationClip Face_Idle;
    public AnimationClip Enhance_01_Face;
    public AnimationClip Fuse_01_Face;
    public AnimationClip Evolve_01_Face;
    
    [Header("Styled_Roster_Cam")]
    public AnimationClip Roster_Gen_Idle;
    public AnimationClip Intro_Gen_01_P1_Cam;
    public AnimationClip Intro_Tag_01_Cam;
    public AnimationClip Intro_Gen_01_P2_Cam;
    public AnimationClip Intro_Tag_02_Cam;
    public AnimationClip Recruit_Cam_Gen_01;
    
    [Header("Styled_Roster_Rope")]
    public AnimationClip Ring_Intro_Idle;
    public AnimationClip Ring_Intro;

    private bool initDone;
    public Dictionary<string, AnimationClip> RosterDict = new Dictionary<string, AnimationClip>();

    private void Init()
    {
        // GetFields with no binding flags returns public fields only. Unassigned clip fields are
        // null and are skipped. Field names become the keys, so renaming a field changes the name
        // later passed to GetOriginalClip.
        var fields = typeof(RosterAnimationPackage).GetFields();
        foreach (var field in fields)
        {
            var val = field.GetValue(this);
            if (val != null && val.GetType() == typeof(AnimationClip))
            {
                RosterDict.Add(field.Name, val as AnimationClip);
            }
        }
        // The flag limits Init to one run; a second run would call Dictionary.Add with keys
        // already present and throw.
        initDone = true;
    }

    public void LoadAnimationPackage(List<RuntimeAnimatorController> targetSources)
    {
        foreach (var tar in targetSources)
        {
            LoadAnimationPackage(tar);
        };
    }

    public void LoadAnimationPackage(RuntimeAnimatorController targetSource)
    {
        if (!initDone)
        {
            Init();
        }

        // The explicit cast throws InvalidCastException unless the controller is an
        // AnimatorOverrideController.
        var animCont = (AnimatorOverrideController)targetSource;
        var overrides = new AnimationClipOverrides(animCont.overridesCount);
        animCont.GetOverrides((System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<AnimationClip, AnimationClip>>)overrides);

        List<KeyValuePair<AnimationClip, AnimationClip>> pair_list = new List<KeyValuePair<AnimationClip, AnimationClip>>(RosterDict.Count);
        foreach(var kvp in RosterDict)
        {
            pair_list.Add(new KeyValuePair<AnimationClip, AnimationClip>(overrides.GetOriginalClip(kvp.Key), kvp.Value));
        }
        animCont.ApplyOverrides(pair_list);
    }
}
