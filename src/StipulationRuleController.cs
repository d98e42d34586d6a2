/*
 * Decides which special rules the active quest uses and prepares what the rule popup shows for
 * them. Each Is...Mode check reads the current quest's sub-match type list from PlayerInfoScript
 * state. LoadData uses those checks to fetch survival, gem-modifier and alternate-weight data,
 * keyed by quest ID and game difficulty. For alternate weights it sorts the six gem colors into
 * Plus, Minor or Banned against their default weights, filling ListGemStatus and the three color
 * lists. ShowGemInfoData then turns that prepared state into icons, so LoadData has to run first
 * for the current quest.
 */
using UnityEngine;
 public class StipulationRuleController : LORNETIASingleton<StipulationRuleController>
{
    private const string IconPlus = "UI/Gems/icon_plus";
    private const string IconMinor = "UI/Gems/icon_minor";
    private const string IconBanned = "UI/Gems/icon_banned";
    [HideInInspector]
    public SurvivalMatchData SurvivalData;
    [HideInInspector]
    public GemModSpawnData GemModData;
    [HideInInspector]
    public string GemModTexturePath;
    [HideInInspector]
    public AlternateGemWeightData AlternateData;
    [HideInInspector]
    public GemStatus[] ListGemStatus;
    [HideInInspector]
    public System.Collections.Generic.List<GemType> ListGemPlus;
    [HideInInspector]
    public System.Collections.Generic.List<GemType> ListGemMinor;
    [HideInInspector]
    public System.Collections.Generic.List<GemType> ListGemBanned;
    
    /// <summary>
    /// None means the alternate weight equals the default weight, so that color gets no icon.
    /// </summary>
    public enum GemStatus
    {
        None = 0,
        Plus = 1,
        Minor = 2,
        Banned = 3,
    }

    /// <summary>
    /// True when the active quest lists the Survival sub-match type. The other two checks work the
    /// same way for their own types, and more than one can be true at once.
    /// </summary>
    public bool IsSurvivalMatch()
    {
        if (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ListSubMatchType.Contains(SpecialSubMatchType.Survival))
        {
            return true;
        }

        return false;
    }

    public bool IsGemModSpawnMode()
    {
        if (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ListSubMatchType.Contains(SpecialSubMatchType.GemModSpawn))
        {
            return true;
        }

        return false;
    }

    public bool IsAlternateGemRateMode()
    {
        if (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ListSubMatchType.Contains(SpecialSubMatchType.AlternateGemRate))
        {
            return true;
        }

        return false;
    }

    public void LoadData()
    {
        if (IsSurvivalMatch())
        {
            SurvivalData = SurvivalMatchDataManager.Instance.GetDataWithDifficulty(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID,
                        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
        }
        if (IsGemModSpawnMode())
        {
            GemModData = GemModSpawnDataManager.Instance.GetDataWithDifficulty(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID, 
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());

            // A modifier ID equal to the RandomMod name has no single texture, so it gets a fixed
            // random-modifier image instead of a looked-up one.
            if (LORNETIASingleton<StipulationRuleController>.Instance.GemModData.GemModifierID != GemModifier.RandomMod.ToString())
            {
                GemModifierData gemModData = GemModifierDataManager.Instance.GetData(LORNETIASingleton<StipulationRuleController>.Instance.GemModData.GemModifierID, true);
                // The texture comes from the modifier's data and is picked by the spawn strength
                // for this quest and difficulty.
                GemModTexturePath = gemModData.GetTexturePath(0, GemModData.GemModStrength);
            }
            else {
                GemModTexturePath = "VFX/Textures/VFX_UI_RandomModifier";
            }
        }
        if (IsAlternateGemRateMode())
        {
            AlternateData = AlternateGemWeightDataManager.Instance.GetDataWithDifficulty(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID, 
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
        
            // The array and lists are rebuilt here before any CompareGemWeight call, because
            // CompareGemWeight appends to the three lists. Rebuilding also drops colors left from
            // an earlier quest.
            ListGemStatus = new GemStatus[6];
            ListGemPlus = new System.Collections.Generic.List<GemType>();
            ListGemMinor = new System.Collections.Generic.List<GemType>();
            ListGemBanned = new System.Collections.Generic.List<GemType>();
        
            ListGemStatus[0] = CompareGemWeight(AlternateData.RedGemWeight, "RED_GEM");
            ListGemStatus[1] = CompareGemWeight(AlternateData.BlueGemWeight, "BLUE_GEM");
            ListGemStatus[2] = CompareGemWeight(AlternateData.GreenGemWeight, "GREEN_GEM");
            ListGemStatus[3] = CompareGemWeight(AlternateData.BlackGemWeight, "BLACK_GEM");
            ListGemStatus[4] = CompareGemWeight(AlternateData.YellowGemWeight, "YELLOW_GEM");
            ListGemStatus[5] = CompareGemWeight(AlternateData.PurpleGemWeight, "PURPLE_GEM");
        }
    }

    /// <summary>
    /// Activates and sets icons on the given objects. For GemModSpawn only entry 0 is used. For
    /// AlternateGemRate, color slot i goes to entry i + 1, so the array needs at least seven
    /// entries. Example: with ListGemStatus[2] = Minor, entry 3 is switched on and shows the minor
    /// icon. Colors with status None are not touched, so they keep whatever active state they had.
    /// </summary>
    public void ShowGemInfoData(GameObject[] ListObjectGem, SpecialSubMatchType type)
    {
        if(type == SpecialSubMatchType.GemModSpawn)
        {
            ListObjectGem[0].SetActive(true);
            // The first child of each icon object holds the Image that receives the sprite.
            ListObjectGem[0].transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(LORNETIASingleton<StipulationRuleController>.Instance.GemModTexturePath, typeof(Sprite)) as Sprite;
        }
        else if (type == SpecialSubMatchType.AlternateGemRate)
        {
            for (int i = 0; i < ListGemStatus.Length; i++)
            {
                if (ListGemStatus[i] != GemStatus.None)
                {
                    ListObjectGem[i + 1].SetActive(true);
                    switch (ListGemStatus[i])
                    {
                        case GemStatus.Plus:
                            ListObjectGem[i + 1].transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(IconPlus, typeof(Sprite)) as Sprite;
                            break;
                        case GemStatus.Minor:
                            ListObjectGem[i + 1].transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(IconMinor, typeof(Sprite)) as Sprite;
                            break;
                        case GemStatus.Banned:
                            ListObjectGem[i + 1].transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(IconBanned, typeof(Sprite)) as Sprite;
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Classifies one color by comparing the quest's weight with the gem's DefaultWeight, and
    /// records its BlockColor in the matching list. With a default weight of 10: an alternate
    /// weight of 0 gives Banned, 15 gives Plus, 5 gives Minor, and 10 gives None with no list
    /// entry.
    /// </summary>
    private GemStatus CompareGemWeight(int alternateWeight, string defaultGemId)
    {
        int defaultGemWeight = GemDataManager.Instance.GetData(defaultGemId, true).DefaultWeight;

        // Zero is checked before the comparison, so a zero weight counts as Banned even when the
        // default weight is lower or equal.
        if (alternateWeight == 0)
        {
            ListGemBanned.Add(GemDataManager.Instance.GetData(defaultGemId, true).BlockColor);
            return StipulationRuleController.GemStatus.Banned;
        }

        GemStatus type = GemStatus.None;

        if (alternateWeight > defaultGemWeight)
        {
            type = GemStatus.Plus;
            ListGemPlus.Add(GemDataManager.Instance.GetData(defaultGemId, true).BlockColor);
        }
        else if (alternateWeight < defaultGemWeight)
        {
            type = GemStatus.Minor;
            ListGemMinor.Add(GemDataManager.Instance.GetData(defaultGemId, true).BlockColor);
        }

        return type;
    }
}
