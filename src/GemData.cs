/*
 * Holds one gem type loaded from a blueprint dictionary: display text, texture paths, spawn
 * weights, a value and a block color. The weight getters add a bonus, computed fresh on every
 * read, from the badge scripts of every player in the current game, from the per-color percentage
 * held by GemDataManager, and as a flat amount for black gems in the ladder UI, then clamp the
 * total at zero. GetNormalIconTexturePath switches to the hardcore texture in hardcore matches.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class GemData : ILoadableData
{
    public const string TEXTUREPATH_LADDER = "Gems/Gem_Frame_Ladder";

    // RACE CONDITION WORKAROUND:
    // I realize that this weight var comes off as redundant and it really is, but there is a reason for this.
    // NormalWeight and Alternate weight can be changed around when the gem:s are spawned and are therefore subject to
    // Ongoing changes. We need to store the original weight separately.
    private int _NormalWeight = 0;
    /// <summary>
    /// The setters write these base weights directly; the getters never return them without adding
    /// the bonus.
    /// </summary>
    private int _AlternatedWeight = 0;

    #region ILoataboData

    public string ID { get; private set; }
    public string DisplayName { get; private set; }
    public string Description { get; private set; }
    public string TexturePath_Blank { get; private set; }
    public string TexturePath_Icon { get; private set; }
    public string TexturePath_Hardcore { get; private set; }
    public string TexturePath_FXMask { get; private set; }
    public int NormalWeight 
    {
        // Example: base 100, badge bonus 10 and a crossfire bonus of 20 give 100 + 10 +
        // 100*20*0.01 = 130. A negative total returns 0, and the int cast drops fractions, so
        // 130.9 becomes 130.
        get { return (int)Mathf.Max (0, _NormalWeight + CalculateWeightBonus()); } 
        set { _NormalWeight = value; } 
    }
    public int AlternatedWeight 
    {
        // The percentage part of the bonus is computed from _NormalWeight, so this getter adds
        // exactly the same bonus as NormalWeight.
        get { return (int)Mathf.Max (0, _AlternatedWeight + CalculateWeightBonus()); } 
        set { _AlternatedWeight = value; } 
    }
    /// <summary>
    /// Read from the same NormalWeight key as NormalWeight, so it keeps the file value after the
    /// NormalWeight setter changes the base weight.
    /// </summary>
    public int DefaultWeight { get; private set; }
    public float NormalValue { get; private set; }
    public GemType BlockColor { get; private set; }
    public float MultipliedChance { get; private set; }

    public void Populate( Dictionary<string, object> dict )
    {
        this.ID = TFUtils.LoadString(dict, "GemID", string.Empty);
        this.DisplayName = TFUtils.LoadLocalizedString(dict, "DisplayName", string.Empty);
        this.Description = TFUtils.LoadLocalizedString(dict, "Description", string.Empty);
        this.TexturePath_Blank = TFUtils.LoadString(dict, "Texture", string.Empty);
        // The Blank, Hardcore and FXMask paths get the UI/ prefix only when they are non-empty.
        // The icon path always gets it, so a missing icon becomes just "UI/".
        if (!string.IsNullOrEmpty(this.TexturePath_Blank))
            this.TexturePath_Blank = "UI/" + this.TexturePath_Blank;
        this.TexturePath_Icon = "UI/" + TFUtils.LoadString(dict, "Texture_Icon", string.Empty);
        this.TexturePath_Hardcore = TFUtils.LoadString(dict, "Texture_Hardcore", string.Empty);
        if (!string.IsNullOrEmpty(this.TexturePath_Hardcore))
            this.TexturePath_Hardcore = "UI/" + this.TexturePath_Hardcore;
        this.TexturePath_FXMask = TFUtils.LoadString(dict, "Texture_FXMask", string.Empty);
        if (!string.IsNullOrEmpty(this.TexturePath_FXMask))
            this.TexturePath_FXMask = "UI/" + this.TexturePath_FXMask;
        // Goes through the setter into _NormalWeight. The alternated weight is not loaded here and
        // stays 0 unless it is set elsewhere.
        this.NormalWeight = TFUtils.LoadInt(dict, "NormalWeight", 0);
        this.DefaultWeight = TFUtils.LoadInt(dict, "NormalWeight", 0);
        this.NormalValue = TFUtils.LoadFloat(dict, "NormalValue", 0f);
        string blockColorString = TFUtils.LoadString(dict, "BlockColor", "None");
        // A string that names no GemType member makes Enum.Parse throw.
        this.BlockColor = (GemType)Enum.Parse(typeof(GemType), blockColorString);
        this.MultipliedChance = TFUtils.LoadFloat(dict, "MultipliedChance", 0f);
    }

    /// <summary>
    /// For each GemWeight badge effect, the badge script is called with this gem's color under the
    /// key GemType, and every non-null result is added to the total.
    /// </summary>
    private float CalculateWeightBonus()
    {
        float bonusWeight = 0;
        foreach (PlayerState player in WPGame.Instance.Players)
        {
            foreach (BadgeItem badgeItem in player.BadgeSet)
            {
                if (badgeItem == null)
                    continue;

                if (badgeItem.Form != null)
                {
                    for (int i = 0; i < badgeItem.Form.Effects.Length; ++i)
                    {
                        BadgeData.EffectInfo effect = badgeItem.Form.Effects[i];
                        if (effect.ScriptType == BadgeItem.ScriptType.GemWeight)
                        {
                            Dictionary<string, object> dict = new Dictionary<string, object>();
                            dict["GemType"] = BlockColor;
                            object returnResult = badgeItem.CallScriptFunction(i, dict);
                            if (returnResult != null)
                            {
                                // This is an unboxing cast, so the script must return a boxed
                                // float; any other type throws here.
                                float bonus = (float)returnResult;
                                bonusWeight += bonus;
                            }
                        }
                    }
                }
            }
        }

        // Crossfire bonus
        float crossfireBonusPercentge = GemDataManager.Instance.GetWeightBonusPercentage(BlockColor);
        if (crossfireBonusPercentge != 0)
        {
            // The percentage is taken in whole percent of the base weight: a base of 50 with 10
            // gives 50*10*0.01 = 5.
            bonusWeight += (_NormalWeight * crossfireBonusPercentge * 0.01f);
        }

        // Black gems gain a flat 200 when the ladder UI is in use.
        if (WPGame.Instance != null && WPGame.Instance.IsUsingLadderUI() && BlockColor == GemType.Black)
            bonusWeight += 200;

        return bonusWeight;
    }

    /// <summary>
    /// The hardcore texture is returned only in a Hardcore special match, when that path is
    /// non-empty, and only for the hardcore weapon gem color or Black; every other case gets the
    /// normal icon.
    /// </summary>
    public string GetNormalIconTexturePath()
    {
        if (WPGame.Instance != null && WPGame.GetSpecialMatchType() == SpecialMatchType.Hardcore && !string.IsNullOrEmpty(TexturePath_Hardcore))
        {
            if (this.BlockColor == WPGame.Instance.hardcoreWeaponGemType || this.BlockColor == GemType.Black)
                return this.TexturePath_Hardcore;
        }
        return this.TexturePath_Icon;
    }

    #endregion

}
