/*
 * Each public static method here turns one badge effect into a float bonus from a dictionary of
 * named arguments, returning zero unless the effect's gem type matches the stat or gem being asked
 * about. BadgeItem.CallScriptFunction finds these methods by name through reflection and fills
 * "EffectType" and "val"; the "WrestlerStat" or "GemType" key must come in the caller's extra
 * parameters, or the lookup throws.
 */
using System.Collections.Generic;

public class BadgeEffectScript
{
	public static float StatFlat(Dictionary<string, object> values)
    {
        float result = 0f;
        GemType type = (GemType)values["EffectType"];
        float val = (float)values["val"];
        WrestlerStat stat = (WrestlerStat)values["WrestlerStat"];
        // Flat bonus: val is added unchanged when the requested stat is the one this effect's gem
        // type maps to.
        if(stat == PlayerState.GetWrestlerStatForGemType(type))
        {
            result += val;
        }
        return result;
    }

    public static float StatPercent(Dictionary<string, object> values)
    {
        float result = 0f;
        PlayerState player = (PlayerState)values["CurrentPlayer"];
        GemType type = (GemType)values["EffectType"];
        float val = (float)values["val"];
        WrestlerStat stat = (WrestlerStat)values["WrestlerStat"];

        if(player != null && stat == PlayerState.GetWrestlerStatForGemType(type))
        {
            // val is a percentage of the player's base stat: a base of 50 with val 10 adds 50 * 10
            // * 0.01 = 5.
            result += player.GetBaseStatForGemType(type) * val * 0.01f;
        }
        return result;
    }

    public static float GemWeight(Dictionary<string, object> values)
    {
        float result = 0f;
        GemType currType = (GemType)values["EffectType"];
        float val = (float)values["val"];
        GemType gemType = (GemType)values["GemType"];


        if (currType == gemType)
        {
            result += val;
        }
        return result;
    }

    public static float ExtraEnergyPercent(Dictionary<string, object> values)
    {
        float result = 0f;
        GemType currType = (GemType)values["EffectType"];
        float val = (float)values["val"];
        GemType gemType = (GemType)values["GemType"];


        if (currType == gemType)
        {
            result += val;
        }
        return result;
    }
}
