/*
 * Pairs one badge's static data with a per-instance level and unique id, and scales the badge's
 * stat requirement, talent score and effect values between their data minimum and maximum by
 * level. A static counter hands out ids, and loading a saved badge raises that counter so later
 * ids skip loaded ones. Effects run by invoking a BadgeEffectScript method, named in the data,
 * through reflection with an argument dictionary built here.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

public class BadgeItem
{
    public enum ScriptType
    {
        None = 0,
        WrestlerStat = 1,
        GemWeight = 2,
        Energy = 3,
    }

    private BadgeData _Form;
    public BadgeData Form
    {
        get
        {
            return _Form;
        }
    }

    /// <summary>
    /// Shared by all instances; holds the highest id handed out or loaded so far.
    /// </summary>
    private static int mMaxUniqueId;
    private int _UniqueId;
    public int UniqueId
    {
        get
        {
            return _UniqueId;
        }
    }

    public BadgeItem(BadgeData Data)
    {
        _Form = Data;
        BadgeLevel = 1;
    }

    public BadgeItem(string BadgeID)
    {
        _Form = BadgeDataManager.Instance.GetData(BadgeID, true);
        BadgeLevel = 1;
    }

    public BadgeItem(Dictionary<string, object> dict)
    {
        Deserialize(dict);
    }

    public void AssignUniqueId()
    {
        mMaxUniqueId++;
        _UniqueId = mMaxUniqueId;
    }

    public int BadgeLevel { get; set; }

    /// <summary>
    /// Fraction of the way from level 1 to MaxLevel: level 3 of 5 gives 2 / 4 = 0.5. A badge with
    /// MaxLevel 1 or less counts as fully grown.
    /// </summary>
    private float LevelPct
    {
        get
        {
            return Form.MaxLevel > 1
                ? (float)(BadgeLevel - 1) / (Form.MaxLevel - 1)
                : 1f;
        }
    }

    private float ExpCurve
    {
        get
        {
            // Level 3 of 5 gives 2^0.5 - 1, about 0.414; the curve runs from 0 at level 1 to 1 at
            // the top level.
            return Form.MaxLevel > 1
                ? (float)(Math.Pow(2f, LevelPct) - 1f)
                : 1f;
        }
    }

    private float LevelGrowth
    {
        get
        {
            // Adding LevelPct - ExpCurve to ExpCurve works out to LevelPct, so the scaling below
            // is linear in level.
            return ExpCurve + (LevelPct - ExpCurve);
        }
    }

    public int RequiredStatValue
    {
        get
        {
            // Min 10, max 50 at growth 0.5 gives 10 + (int)20 = 30; the cast truncates toward
            // zero.
            return Form.RequiredStatMin + (int)((Form.RequiredStatMax - Form.RequiredStatMin) * LevelGrowth);
        }
    }

    public int TalentScoreBadge
    {
        get
        {
            return Form.MinTalentScoreBadge + (int)((Form.MaxTalentScoreBadge - Form.MinTalentScoreBadge) * LevelGrowth);
        }
    }

    public float GetEffectValue(int effectIndex)
    {
        if (Form == null || effectIndex < 0 || effectIndex >= Form.Effects.Length)
        {
            return 0f;
        }

        // The scaled span is truncated to a whole number before being added to EffectMin, even
        // though the result is a float.
        return Form.Effects[effectIndex].EffectMin + (int)((Form.Effects[effectIndex].EffectMax - Form.Effects[effectIndex].EffectMin) * LevelGrowth);
    }

    public bool IsAtMaxLevel()
    {
        // Exact match, so a level above MaxLevel does not count as max.
        return BadgeLevel == Form.MaxLevel;
    }

    public bool CanHeWearThisBadge(WrestlerItem wrestler = null)
    {
        if (wrestler == null)
        {
            wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
        }
        GemType stat = Form.RequiredStat;
        int statValue = wrestler.GetStatForGemType(stat);
        // Strictly greater: a stat equal to the required value cannot wear the badge.
        return statValue > RequiredStatValue;
    }

    public bool IsThisBadgeWearable(int shape)
    {
        return Form.SlotShape == shape;
    }

    public void SaveToDict(Dictionary<string, object> dict)
    {
        dict.Add("ID", Form.ID);
        dict.Add("UniqueID", _UniqueId);
        dict.Add("BadgeLevel", BadgeLevel);
    }

    private void Deserialize(Dictionary<string, object> dict)
    {
        string badgeID = TFUtils.LoadString(dict, "ID", string.Empty);
        _Form = BadgeDataManager.Instance.GetData(badgeID, true);

        _UniqueId = TFUtils.LoadInt(dict, "UniqueID", 0);
        BadgeLevel = TFUtils.LoadInt(dict, "BadgeLevel", 1);
        if (_UniqueId > mMaxUniqueId)
        {
            mMaxUniqueId = _UniqueId;
        }
    }

    public object CallScriptFunction(int effectIndex, Dictionary<string, object> extraParams = null)
    {
        object returnValue = null;
        if (Form != null && effectIndex >= 0 && effectIndex < Form.Effects.Length)
        {
            System.Type t = typeof(BadgeEffectScript);
            // Looks up a public static method by the name stored in the effect data; an unknown
            // name leaves the result null.
            MethodInfo method = t.GetMethod(Form.Effects[effectIndex].EffectScript);
            if ((object)method != null)
            {
                float val = GetEffectValue(effectIndex);
                int effectMinVal = Form.Effects[effectIndex].EffectMin;
                int effectMaxVal = Form.Effects[effectIndex].EffectMax;
                Dictionary<string, object> vals = new Dictionary<string, object>();
                // Outside battle the script gets a fresh player built from the current wrestler;
                // in battle it gets the live current player.
                vals["CurrentPlayer"] = (SceneFlowManager.Instance.GetCurrentScene() != SceneFlowManager.Scene.Battle) ? CreateDummyPlayer() : WPGame.Instance.CurrentPlayer;
                // Enum.Parse throws if the data's effect type is not a GemType name.
                vals["EffectType"] = (GemType)Enum.Parse(typeof(GemType), Form.Effects[effectIndex].EffectType);
                vals["val"] = val;
                vals["EffectMinVal"] = effectMinVal;
                vals["EffectMaxVal"] = effectMaxVal;

                // Extra parameters are copied last, so a key matching one set above replaces it.
                if (extraParams != null)
                {
                    foreach (string key in extraParams.Keys)
                    {
                        vals[key] = extraParams[key];
                    }
                }

                object[] args = new object[] { vals };
                returnValue = method.Invoke(null, args);
            }
        }

        return returnValue;
    }

    private PlayerState CreateDummyPlayer()
    {
        PlayerState player = PlayerState.Create(PlayerType.User, -1);
        player.Init(PlayerType.User, PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler());
        return player;
    }

}
