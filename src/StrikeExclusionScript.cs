/*
 * Keeps a list of excluded strike variations by tier and variation number, and swaps an excluded
 * variation for an allowed one. Each entry applies only in matching idle states. The variation
 * count per tier comes from WrestlerFightController.ComboVariationCount.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class StrikeVariationItem
{
    public string name;
    public int tier;
    public int var;
    public exclusion_type type;
}


public class StrikeExclusionScript : MonoBehaviour
{
    public List<StrikeVariationItem> exclusion_list;

    public bool isExclusionTypeValid(int index, int idle_state)
    {
        if (idle_state < 0)
        {
            return false;
        }

        // Idle states 0-1 match standing entries, 2-3 match corner entries, and 4 and above match
        // ground entries. A negative state, including the default of -1, matches nothing, so
        // lookups made without a state never find an exclusion.
        if (exclusion_list.Count > 0)
        {
            if (idle_state < 2 && exclusion_list[index].type == exclusion_type.standing)
            { return true; }
            else if (idle_state > 1 && idle_state < 4 && exclusion_list[index].type == exclusion_type.corner)
            { return true; }
            else if (idle_state > 3 && exclusion_list[index].type == exclusion_type.ground)
            { return true; }
        }

        return false;
    }

    public bool isVarInExclusionList(int tier, int var, int idle_state = -1)
    {
        for (int i = 0; i < exclusion_list.Count; i++)
        {
            if (exclusion_list[i].tier == tier && exclusion_list[i].var == var && isExclusionTypeValid(i, idle_state))
            { return true; }
        }
        return false;
    }

    public bool isExclusionListFull(int tier,int var,int idle_state = -1)
    {
        int variation = Singleton<WrestlerFightController>.Instance.ComboVariationCount[tier];
        // Variation 0 is not checked, which matches the range that ProcessExclusionList searches.
        for (int i = 1; i < variation; i++)
        {
            if (!isVarInExclusionList(tier, i, idle_state))
            {
                return false;
            }
        }
        return true;
    }
    public int ProcessExclusionList(int tier, int var, int idle_state = -1)
    {
        int variation = Singleton<WrestlerFightController>.Instance.ComboVariationCount[tier];
        // The replacement search starts at variation 1 and stops before the count. With a count of
        // 4 and variations 1 and 2 excluded, it returns 3; if all are excluded, var is returned
        // unchanged.
        if (isVarInExclusionList(tier, var, idle_state))
        {
            for (int i = 1; i < variation; i++)
            {
                if (!isVarInExclusionList(tier, i, idle_state))
                {
                    return i;
                }
            }
        }
        return var;
    }
    
    void Start () { }

	// Update is called once per frame
	void Update () { }
}
