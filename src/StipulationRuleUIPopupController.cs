/*
 * Fills the stipulation rule popup from the state that StipulationRuleController prepared in
 * LoadData. Setup checks the three rule modes in turn. A survival quest takes the title, main
 * description and turn-count panel, and any gem-modifier or alternate-weight rule is then shown in
 * a shared icon row under a sub description. Without survival, each of those rules gets its own
 * root panel, the sub-match title and a text block, plus icons from ShowGemInfoData. When both
 * rule panels appear together, the gem-modifier light is hidden and the alternate-weight
 * background switches to the dark sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class StipulationRuleUIPopupController : UIScreen
{
    /// <summary>
    /// Localization keys; LORNETIALocalization.Get turns each one into display text.
    /// </summary>
    private const string TitleSubMatchType = "!!STIP_RULE_POPUP_TITLE_SUB_MATCHTYPE";
    private const string TitleSurvivalMatch = "!!STIP_RULE_POPUP_TITLE_SURVIVAL_MATCH";

    private const string DescriptionSurvivalMatch = "!!STIP_RULE_POPUP_DES_SURVIVAL_MATCH";
    private const string DescriptionSubMatch = "!!STIP_RULE_POPUP_DES_SUB_MATCH";

    private const string AlternateInfoText1 = "!!STIP_RULE_POPUP_INFO_ALTERNATE_1";

    private const string GemModSpawnInfoGemType = "!!STIP_RULE_POPUP_INFO_GEM_TYPE";
    private const string GemModSpawnInfoMultiplier = "!!STIP_RULE_POPUP_INFO_GEM_MOD_MULTIPLIER";
    private const string GemModSpawnInfoImmobile = "!!STIP_RULE_POPUP_INFO_GEM_MOD_IMMOBILE";
    private const string GemModSpawnInfoReinforced = "!!STIP_RULE_POPUP_INFO_GEM_MOD_REINFORCED";
    private const string GemModSpawnInfoRandomColor = "!!STIP_RULE_POPUP_INFO_GEM_MOD_RANDOM";
    private const string GemModSpawnInfoHorizontal = "!!STIP_RULE_POPUP_INFO_GEM_MOD_HORIZONTAL";
    private const string GemModSpawnInfoVertical = "!!STIP_RULE_POPUP_INFO_GEM_MOD_VERTICAL";
    private const string GemModSpawnInfoCross = "!!STIP_RULE_POPUP_INFO_GEM_MOD_CROSS";
    private const string GemModSpawnInfoX = "!!STIP_RULE_POPUP_INFO_GEM_MOD_X";
    private const string GemModSpawnInfoSilenced = "!!STIP_RULE_POPUP_INFO_GEM_MOD_SILENCED";
    private const string GemModSpawnInfoInjured = "!!STIP_RULE_POPUP_INFO_GEM_MOD_INJURED";
    private const string GemModSpawnInfoBlast = "!!STIP_RULE_POPUP_INFO_GEM_MOD_BLAST";
    private const string GemModSpawnInfoCharge = "!!STIP_RULE_POPUP_INFO_GEM_MOD_CHARGE";
    private const string GemModSpawnInfoStrike = "!!STIP_RULE_POPUP_INFO_GEM_MOD_STRIKE";
    private const string GemModSpawnInfoBlock = "!!STIP_RULE_POPUP_INFO_GEM_MOD_BLOCK";
    private const string GemModSpawnInfoCountdown = "!!STIP_RULE_POPUP_INFO_GEM_MOD_COUNTDOWN";
    private const string GemModSpawnInfoTrap = "!!STIP_RULE_POPUP_INFO_GEM_MOD_TRAP";
    private const string GemModSpawnInfoHealthSteal = "!!STIP_RULE_POPUP_INFO_GEM_MOD_HEAL_STEAL";
    private const string GemModSpawnInfoHeal = "!!STIP_RULE_POPUP_INFO_GEM_MOD_HEAL";
    private const string GemModSpawnInfoSubmission = "!!STIP_RULE_POPUP_INFO_GEM_MOD_SUBMISSION";
    private const string GemModSpawnInfoRandomMod = "!!STIP_RULE_POPUP_INFO_GEM_MOD_RANDOMMOD";

    private const string SurvivalInfoText1 = "!!STIP_RULE_POPUP_INFO_SURVIVAL_1";
    private const string SurvivalInfoText2 = "!!STIP_RULE_POPUP_INFO_SURVIVAL_2";
    private const string SurvivalInfoText3 = "!!STIP_RULE_POPUP_INFO_SURVIVAL_3";

    /// <summary>
    /// Setup switches on the main description's parent only for survival quests.
    /// </summary>
    public Text TextTitle;
    public Text TextMainDescription;

    public GameObject SurvivalMatchInfo;
    public Text[] ListSurvivalMatchInfoText;

    public GameObject GemModRoot;
    public Image GemModSpawnInfoBG;
    public GameObject GemModSpawnInfoLight;
    public Text GemModSpawnInfo;
    public GameObject[] ListGemModSpawnIconInfo;

    public GameObject AlternateGemRoot;
    public Image AlternateGemInfoBG;
    public GameObject AlternateGemInfoLight;
    public Text AlternateGemInfo;
    public GameObject[] ListGemAlternateIconInfo;

    /// <summary>
    /// Shared icon row, used when a rule is shown inside a survival quest.
    /// </summary>
    public Text TextSubDescription;
    public GameObject GemIconInfoRoot;
    public GameObject[] ListGemIconInfo;

    /// <summary>
    /// Background sprites; bgDarkBlue replaces the alternate-weight background when both rule
    /// panels are shown.
    /// </summary>
    public Sprite bgLightBlue;
    public Sprite bgDarkBlue;

    /// <summary>
    /// The flags record which rule panels got their own root. That is only possible when the quest
    /// is not a survival match, and the flags decide the final background step.
    /// </summary>
    public override void Setup()
    {
        bool isSurvival = false;
        bool isGemModSpawn = false;
        bool isAlternateGemRate = false;

        if (LORNETIASingleton<StipulationRuleController>.Instance.IsSurvivalMatch())
        {
            isSurvival = true;
            TextTitle.text = LORNETIALocalization.Get(TitleSurvivalMatch);
            TextMainDescription.transform.parent.gameObject.SetActive(true);
            TextMainDescription.text = LORNETIALocalization.Get(DescriptionSurvivalMatch);

            // Needs SurvivalData from LoadData, because the turn count is read from it.
            ShowSurvivalModeInfo();
        }

        if (LORNETIASingleton<StipulationRuleController>.Instance.IsGemModSpawnMode())
        {
            // A survival quest already owns the title, so the gem-modifier rule goes into the
            // shared icon row instead of its own panel.
            if (!isSurvival)
            {
                isGemModSpawn = true;
                GemModRoot.SetActive(true);
                TextTitle.text = LORNETIALocalization.Get(TitleSubMatchType);

                // The modifier ID string is parsed by name into the GemModifier enum; Enum.Parse
                // throws when the ID matches no member name.
                ShowGemModSpawnInfo((GemModifier)System.Enum.Parse(typeof(GemModifier), LORNETIASingleton<StipulationRuleController>.Instance.GemModData.GemModifierID));
                LORNETIASingleton<StipulationRuleController>.Instance.ShowGemInfoData(ListGemModSpawnIconInfo, SpecialSubMatchType.GemModSpawn);
            }
            else {
                TextSubDescription.text = LORNETIALocalization.Get(DescriptionSubMatch);
                GemIconInfoRoot.SetActive(true);
                // Gem-modifier and alternate-weight icons can share ListGemIconInfo because the
                // former uses only entry 0 and the latter uses entries 1 to 6.
                LORNETIASingleton<StipulationRuleController>.Instance.ShowGemInfoData(ListGemIconInfo, SpecialSubMatchType.GemModSpawn);
            }
        }

        if (LORNETIASingleton<StipulationRuleController>.Instance.IsAlternateGemRateMode())
        {
            if (!isSurvival)
            {
                isAlternateGemRate = true;
                AlternateGemRoot.SetActive(true);
                // If the gem-modifier panel is also shown, this sets the same title a second time.
                TextTitle.text = LORNETIALocalization.Get(TitleSubMatchType);
                ShowAlternateGemRateInfo();
                LORNETIASingleton<StipulationRuleController>.Instance.ShowGemInfoData(ListGemAlternateIconInfo, SpecialSubMatchType.AlternateGemRate);
            }
            else {
                TextSubDescription.text = LORNETIALocalization.Get(DescriptionSubMatch);
                GemIconInfoRoot.SetActive(true);
                LORNETIASingleton<StipulationRuleController>.Instance.ShowGemInfoData(ListGemIconInfo, SpecialSubMatchType.AlternateGemRate);
            }
        }

        // Only reached with both flags true, which means both rule panels are shown in a
        // non-survival quest.
        if (isGemModSpawn)
        {
            if (isAlternateGemRate)
            {
                GemModSpawnInfoLight.SetActive(false);
                AlternateGemInfoBG.sprite = bgDarkBlue;
            }
        }
    }

    /// <summary>
    /// Shows the survival panel and writes its three lines. The first line's localized format
    /// string receives the quest's TurnCount as argument {0}.
    /// </summary>
    private void ShowSurvivalModeInfo()
    {
        // Activated before the canvas search, because GetComponentsInChildren without arguments
        // skips inactive objects.
        SurvivalMatchInfo.SetActive(true);

        // Every nested Canvas, including one on the panel itself, is put on the "UI" sorting
        // layer.
        foreach (Canvas canvas in SurvivalMatchInfo.GetComponentsInChildren<Canvas>())
        {
            canvas.sortingLayerName = "UI";
        }

        // ListSurvivalMatchInfoText must hold at least three Text entries.
        ListSurvivalMatchInfoText[0].text = string.Format(LORNETIALocalization.Get(SurvivalInfoText1), LORNETIASingleton<StipulationRuleController>.Instance.SurvivalData.TurnCount);
        ListSurvivalMatchInfoText[1].text = LORNETIALocalization.Get(SurvivalInfoText2);
        ListSurvivalMatchInfoText[2].text = LORNETIALocalization.Get(SurvivalInfoText3);
    }

    /// <summary>
    /// Builds one upper-cased description. For a named modifier it starts with a prefix holding the
    /// modifier's localized display name, then adds the modifier's own explanation. RandomMod has
    /// no single modifier to name, so only the random-modifier text appears. A GemModifier value
    /// with no case here leaves only the prefix.
    /// </summary>
    private void ShowGemModSpawnInfo(GemModifier type)
    {
        string strInfo = string.Empty;

        if (type != GemModifier.RandomMod)
        {
            // The localized gem-type format, plus a trailing space, receives the modifier's
            // display name as argument {0}; that name is localized too.
            strInfo += string.Format(LORNETIALocalization.Get(GemModSpawnInfoGemType) + " ", LORNETIALocalization.Get(GemModifierDataManager.Instance.GetData(LORNETIASingleton<StipulationRuleController>.Instance.GemModData.GemModifierID, true).DisplayName));
        }

        switch (type)
        {
            case GemModifier.Blast:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoBlast);
                break;
            case GemModifier.Block:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoBlock);
                break;
            case GemModifier.Charge:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoCharge);
                break;
            case GemModifier.Countdown:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoCountdown);
                break;
            case GemModifier.Directional_Horizontal:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoHorizontal);
                break;
            case GemModifier.Directional_Vertical:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoVertical);
                break;
            case GemModifier.Directional_Cross:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoCross);
                break;
            case GemModifier.Directional_X:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoX);
                break;
            case GemModifier.HealthSteal:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoHealthSteal);
                break;
            case GemModifier.Heal:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoHeal);
                break;
            case GemModifier.Immobile:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoImmobile);
                break;
            case GemModifier.Injured:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoInjured);
                break;
            case GemModifier.Multiplier:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoMultiplier);
                break;
            case GemModifier.RandomColor:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoRandomColor);
                break;
            case GemModifier.Reinforced:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoReinforced);
                break;
            case GemModifier.Silenced:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoSilenced);
                break;
            case GemModifier.Strike:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoStrike);
                break;
            case GemModifier.Submission:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoSubmission);
                break;
            case GemModifier.Trap:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoTrap);
                break;
            case GemModifier.RandomMod:
                strInfo += LORNETIALocalization.Get(GemModSpawnInfoRandomMod);
                break;
        }

        // ToUpper without arguments uses the current culture's casing rules.
        GemModSpawnInfo.text = strInfo.ToUpper();
    }

    private void ShowAlternateGemRateInfo()
    {
        AlternateGemInfo.text = LORNETIALocalization.Get(AlternateInfoText1);
    }

    /// <summary>
    /// Returns the localized gem name wrapped in a rich-text color tag of that color; for example,
    /// a red gem's name sits inside a #ff0000ff tag. Any other GemType gives an empty string.
    /// </summary>
    private string GetGemName(GemType type)
    {
        string strInfo = string.Empty;

        switch (type)
        {
            case GemType.Red:
                strInfo = "<color=#ff0000ff>" + LORNETIALocalization.Get("!!GEM_RED_NAME") + "</color>";
                break;
            case GemType.Blue:
                strInfo = "<color=#0000ffff>" + LORNETIALocalization.Get("!!GEM_BLUE_NAME") + "</color>";
                break;
            case GemType.Green:
                strInfo = "<color=#00ff00ff>" + LORNETIALocalization.Get("!!GEM_GREEN_NAME") + "</color>";
                break;
            case GemType.Black:
                strInfo = "<color=#000000ff>" + LORNETIALocalization.Get("!!GEM_BLACK_NAME") + "</color>";
                break;
            case GemType.Yellow:
                strInfo = "<color=#ffff00ff>" + LORNETIALocalization.Get("!!GEM_YELLOW_NAME") + "</color>";
                break;
            case GemType.Purple:
                strInfo = "<color=#ff00ffff>" + LORNETIALocalization.Get("!!GEM_PURPLE_NAME") + "</color>";
                break;
        }

        return strInfo;
    }

    /// <summary>
    /// Closes the popup through the screen's Back.
    /// </summary>
    public void OnClickClose()
    {
        Back();
    }
}
