/*
 * Fills one tile of a gacha featured item's display for one feature of that item. Populate hides
 * every panel in ObjList and reads the wrestler from the item's poster. It tints the class-colored
 * labels, clears the class and subclass names, and fills the texts and icons that match the
 * feature's type. Last, it shows the ObjList entry whose index equals the integer value of that
 * type, so ObjList must be ordered to match FeatureType. GetEra and GetClass each pick the first
 * stable of the wrestler whose ID has a given prefix and that the data manager resolves.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class LootQuadrantTileScript : MonoBehaviour
{
    /// <summary>
    /// One panel per feature type, indexed by the integer value of FeatureType; null entries are
    /// skipped when hiding and showing.
    /// </summary>
    [SerializeField]
    private GameObject[] ObjList;

    [SerializeField]
    private Image[] ClassColoredSpriteList;

    [SerializeField]
    private LORNETIAText[] ClassColoredLabelList;

    [SerializeField]
    private LORNETIAText TitleText;

    [SerializeField]
    private LORNETIAText DescText;

    [SerializeField]
    private LORNETIAText SSNameText;

    [SerializeField]
    private LORNETIAText HPText;

    [SerializeField]
    private LORNETIAText ClassEraText;

    [SerializeField]
    private LORNETIAText GemText;

    [SerializeField]
    private LORNETIAText TalentText;

    [SerializeField]
    private LORNETIAText TalentScoreText;

    [SerializeField]
    private LORNETIAText ClassNameText;

    [SerializeField]
    private LORNETIAText SubClassNameText;

    [SerializeField]
    private Image GemIcon;

    [SerializeField]
    private Image ClassEraIcon;

    void Start()
    {
        
    }

	public void RefreshOverlay()
	{
	}

    /// <summary>
    /// Returns the first stable whose ID starts with "Era" (a case-sensitive prefix match) and that
    /// EraAndStableDataManager resolves to non-null data, or null when none qualifies.
    /// </summary>
    private EraAndStableData GetEra(WrestlerData _wd)
    {
        var item = new WrestlerItem(_wd, 0);
        foreach (EraAndStableData stable in item.Form.Stables)
        {
            if (Regex.IsMatch(stable.ID, @"^Era"))
            {
                var obj = EraAndStableDataManager.Instance.GetData(stable.ID, true);
                if (obj != null)
                {
                    return obj;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same search as GetEra, but for stable IDs starting with "Color".
    /// </summary>
    private EraAndStableData GetClass(WrestlerData _wd)
    {
        var item = new WrestlerItem(_wd, 0);
        foreach (var stable in item.Form.Stables)
        {
            if (Regex.IsMatch(stable.ID, @"^Color"))
            {
                 var obj = EraAndStableDataManager.Instance.GetData(stable.ID, true);
                if (obj != null)
                {
                    return obj;
                }
            }
        }

        return null;
    }

	/// <summary>
	/// Needs a non-null item with a non-null feature_list; an index at or past the list's length
	/// returns with every panel hidden.
	/// </summary>
	public void Populate(GachaFeaturedItem _featured_item, int _feature_index)
    {
        // Hiding everything first keeps a panel from an earlier Populate call from staying
        // visible, including when the method returns early.
        for (int i = 0; i < ObjList.Length; i++)
        {
            if (ObjList[i] != null)
            {
                ObjList[i].SetActive(false);
            }
        }

        if (_feature_index >= _featured_item.feature_list.Length)
        {
            return;
        }

        GachaFeaturedFeature feature = _featured_item.feature_list[_feature_index];

		WrestlerData wd = null;
        // With no poster, wd stays null; every case then skips its wrestler-specific filling, but
        // the resets and the final panel activation still run.
        if(_featured_item.item.Poster != null)
            wd = _featured_item.item.Poster.WrestlerToRecruit;
        for (int i = 0; i < ClassColoredLabelList.Length; i++)
        {
            if (ClassColoredLabelList[i] != null && wd != null)
            {
                // Uses the colour of the first innate card, so a wrestler is expected to have at
                // least one.
                ClassColoredLabelList[i].color = wd.InnateCards[0].GetGemColorForText(); 
            }
        }

        if (ClassNameText != null)
        {
            ClassNameText.text = string.Empty;
        }

        // Turned back on each call because the SS_LINK and LT_BOOST cases can hide it.
        if (ClassEraIcon != null)
        {
            ClassEraIcon.gameObject.SetActive(true);
        }

        if (SubClassNameText != null)
        {
            SubClassNameText.text = string.Empty;
        }

        switch (feature.type)
        {
            case FeatureType.HP:
                DescText.text = string.Empty;
                if (wd != null)
                {
                    HPText.text = wd.MaxHP.ToString();
                }

                break;
            
            case FeatureType.MOVE:
                // Cleared first so a missing move or ability leaves the texts blank rather than
                // stale.
                TitleText.text = string.Empty;
                DescText.text = string.Empty;
                SSNameText.text = string.Empty;
				if (wd != null) 
				{
					AbilityData abilityData = null;
					// Only the upper bound is checked; an out-of-range index leaves abilityData
					// null.
					if (feature.move_index < wd.InnateCards.Count)
					{
						abilityData = wd.InnateCards [feature.move_index];
					}

					if (abilityData == null) 
					{
						// This return also skips the ObjList activation at the end, so the tile
						// stays fully hidden.
						return;
					}

					var abilityItem = new AbilityItem( abilityData, false, false );
					if(abilityItem == null)
					{
						return;
					}
				
					TitleText.text = LORNETIALocalization.Get(abilityItem.Form.Name);
					DescText.text = LORNETIALocalization.Get(abilityItem.GetParsedDescription());
					SSNameText.text = LORNETIALocalization.Get(wd.Name);
				}
				break;
			case FeatureType.TRAINER_SKILL:
                TitleText.text = string.Empty;
                DescText.text = string.Empty;
                SSNameText.text = string.Empty;
                if (wd != null)
                {
                    var activeBuffs = TrainerDataManager.Instance.GetActiveBuffsAsTrainer(wd.GroupID, feature.trainer_talent, true);
                    // Only buffs of the User trainer type survive the filter, and only the first
                    // one's description is shown; with none, the three texts stay empty.
                    activeBuffs = TrainerDataManager.Instance.GetFilteredBuff(activeBuffs.ToArray(), TrainerData.TrainerType.User);
                    if (activeBuffs != null && activeBuffs.Count > 0)
					{
                        SSNameText.text = LORNETIALocalization.Get(wd.Name);
					    TitleText.text = LORNETIALocalization.Get("!!TRAINER_SKILL");
					    DescText.text = activeBuffs[0].Desc;
                    }
                }
                break;

			case FeatureType.TALENT:
				if(wd != null)
				{
					var wi = new WrestlerItem(wd, 0);
					// The integer returned by MaxOutWrestler is shown as the talent score.
					int talentScore = wi.MaxOutWrestler();
					TalentScoreText.text = talentScore.ToString();
				}
				break;

			case FeatureType.GEM:
				if(wd != null)
				{
                    int idx = Array.IndexOf((Enum.GetValues(typeof (GemType))), feature.stats_type);

                    if (GemIcon != null)
                    {
                        // The icon is chosen from the shared sprite holder by the feature's gem
                        // type.
                        GemIcon.sprite = (Sprite) Singleton<SharedSpritesHolder>.Instance.GetGemSprite(feature.stats_type);
                    }
				    
                    wd.GetMaxStatForGemType(feature.stats_type);
                    GemText.text = wd.GetMaxStatForGemType(feature.stats_type).ToString();
				}
                break;
            
            case FeatureType.CLASS:
				if(wd != null)
				{
					ClassEraText.text = LORNETIALocalization.Get("!!SORT_GEM_FOCUS").ToUpper();

				    var innate = new WrestlerItem(wd, 0);
				    if (innate != null)
				    {
			            int[] gemFocusList = innate.GetGemFocusList();
                        string ssStyle = innate.Form.SSGroup.SuperstarStyle;
                        // The icon depends only on the first entry of the gem focus list combined
                        // with the superstar style.
                        ClassEraIcon.sprite = (Sprite)(Singleton<SharedSpritesHolder>.Instance.GetClassGemSprite(gemFocusList[0], ssStyle));
                        if (ClassNameText != null)
				        {
                            ClassNameText.text = innate.GetClassName().ToUpper();
                            // Takes the colour from the first innate card's Form, unlike the label
                            // tint above, which calls the card directly.
                            ClassNameText.color = innate.InnateCards[0].Form.GetGemColorForText();
				        }

				        if (SubClassNameText != null)
				        {
				            SubClassNameText.text = innate.GetSubclassName().ToUpper();
				        }
				    }
				}
                break;

			case FeatureType.ERA:
				if(wd != null)
				{
		            var era = GetEra(wd);
				    if (era != null)
				    {
						// If no era is found, the icon keeps its previous sprite and the label
						// text is not set.
						ClassEraIcon.sprite = LORNETIAResourceManager.Instance.LoadResource(era.LogoTexture, typeof(Sprite)) as Sprite;
						ClassEraText.text = LORNETIALocalization.Get("!!SORT_ERA").ToUpper();
				    }
				}
				break;

            case FeatureType.SS_LINK:
				if (wd != null) 
                {
                	ClassEraText.text = string.Empty;
					// Without a logo texture, the icon is hidden and the label stays empty.
					if(!string.IsNullOrEmpty(feature.logo_texture))
					{
						ClassEraIcon.sprite = LORNETIAResourceManager.Instance.LoadResource(feature.logo_texture, typeof(Sprite)) as Sprite;
						ClassEraText.text = LORNETIALocalization.Get("!!GACHA_FEATURE_SS_LINK");
					}
					else
					{
						ClassEraIcon.gameObject.SetActive(false);
					}
				}
				break;

			case FeatureType.LT_BOOST:
				if (wd != null) 
				{
		            ClassEraText.text = string.Empty;
					// Same handling as SS_LINK, with a different label key.
					if(!string.IsNullOrEmpty(feature.logo_texture))
					{
						ClassEraIcon.sprite = LORNETIAResourceManager.Instance.LoadResource(feature.logo_texture, typeof(Sprite)) as Sprite;
						ClassEraText.text = LORNETIALocalization.Get("!!GACHA_FEATURE_LT_BOOST");
					}
					else
					{
						ClassEraIcon.gameObject.SetActive(false);
					}
				}
				break;
        }

        // The length check covers an ObjList shorter than the enum: with three entries and a type
        // whose value is 5, no panel is shown.
        if (ObjList.Length > (int)feature.type && ObjList[(int)feature.type] != null)
        {
            ObjList[(int)feature.type].SetActive(true);
        }
    }
}
