/*
 * Fills one power-up row from a BonusStatInfo: the gem icon via its gem data, the "Drop
 * Percentage" label shown only for GemWeight bonuses, and before/after values such as "+ 5 %" and
 * "+ 7 %".
 */
using UnityEngine;
using UnityEngine.UI;

public class BadgePowerUpTileScript : MonoBehaviour {

    public Text StatName;
    public Text StatBefore;
    public Text StatAfter;
    public Image GemIcon;

    public void Populate(BadgePowerUpController.BonusStatInfo statInfo)
    {

        GemData data = GemDataManager.Instance.GetDataByGemType(statInfo.GemColor);
        Sprite icon = SharedSpritesHolder.Instance.GetIconGemSprite(data.BlockColor);
        GemIcon.sprite = icon;

        StatName.text = "Drop Percentage";
        StatName.gameObject.SetActive(statInfo.BonusType == BadgeItem.ScriptType.GemWeight);

        StatBefore.text = "+ " + statInfo.BeforeVal.ToString() + " " + statInfo.ParamUnit;
        StatAfter.text = "+ " + statInfo.AfterVal.ToString() + " " + statInfo.ParamUnit;

    }
}
