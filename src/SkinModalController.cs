/*
 * Shows a popup describing one wrestler skin, filled from values the caller places in a ScreenInfo
 * before pushing it. PushRoutine requires the wrestler and the skin visual, and optionally reads a
 * description, cost, currency icon, mode and owning tile. It then sets the title, icon, wrestler
 * name, tagline and description, and in Loot or Purchase mode shows one action button wired to the
 * tile's confirm handler. The icon load id is kept so PopRoutine can stop the load if the popup
 * closes first, and PlayShrinkFrameTween lets another screen hide the frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SkinModalController : PopupContentScreen
{
  /// <summary>
  /// Chooses which action button the popup offers; Unavailable has no case in the switch, so no
  /// button is activated for it.
  /// </summary>
  public enum Mode
  {
    Unavailable,
    Loot,
    Purchase
  }

  [Header("Content")]
  public Image SkinIcon;
  public LORNETIAText val_WrestlerName;
  public LORNETIAText val_WrestlerTagline;
  public LORNETIAText val_SkinDesc;

  /// <summary>
  /// Keys for the popup's inputs in the ScreenInfo; the wrestler and skin visual are read with Get,
  /// the others with TryGet.
  /// </summary>
  public const string KEY_WRESTLER = "wrestler";
  public const string KEY_SKIN_VISUAL = "skinVisual";
  public const string KEY_SKIN_DESC = "skinDesc";
  public const string KEY_SKIN_CURRENCY_ICON = "skinCurrencyIcon";
  public const string KEY_SKIN_COST = "skinCost";
  public const string KEY_SKIN_SELECT_TILE = "skinSelectTile";
  public const string KEY_MODE = "mode";

  /// <summary>
  /// Handle from the resource manager for the icon load, kept so CancelSkinIconLoad can stop that
  /// exact load.
  /// </summary>
  private int skinIconLoadId;

  public override IEnumerator PushRoutine(ScreenInfo info)
  {
    var wrestler = info.Get<WrestlerItem>(KEY_WRESTLER);
    var skinVisual = info.Get<SkinVisualData>(KEY_SKIN_VISUAL);
    var skinDesc = info.TryGet<string>(KEY_SKIN_DESC);
    var skinCurrencyIcon = info.TryGet<string>(KEY_SKIN_CURRENCY_ICON);
    var skinCost = info.TryGet<string>(KEY_SKIN_COST);
    var mode = info.TryGet<Mode>(KEY_MODE);
    var skinSelectTile = info.TryGet<RosterSkinSelectTileScript>(KEY_SKIN_SELECT_TILE);

    popupFrame.ConfigureStyle();
    popupFrame.ChangeTitleText(skinVisual.SkinName);

    skinIconLoadId = LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(skinVisual.SkinIcon, SkinIcon, null, null, false, true);

    val_WrestlerName.text = wrestler.Form.Name;
    val_WrestlerTagline.text = wrestler.Form.Title;

    // Tints the tagline with the gem color of the wrestler's first innate card when that slot is
    // filled; otherwise the tagline keeps its current color.
    if (wrestler.InnateCards[0] != null)
    {
      val_WrestlerTagline.color = wrestler.InnateCards[0].Form.GetGemColorForText();
    }

    val_SkinDesc.text = !string.IsNullOrEmpty(skinDesc) ? skinDesc : string.Empty;

    switch (mode)
    {
      // Both button cases subscribe a handler on skinSelectTile, so the caller must supply the
      // tile for Loot and Purchase modes.
      case Mode.Loot:
        popupFrame.buttonOK.gameObject.SetActive(true);
        popupFrame.PopulateOkButton(LORNETIALocalization.Get("!!BUTTON_FIND_IN_LOOT"));
        popupFrame.onClickOK += skinSelectTile.OnClickLootConfirmed;
        break;
      case Mode.Purchase:
        popupFrame.buttonPurchase.gameObject.SetActive(true);
        popupFrame.PopulatePurchaseButton(LORNETIALocalization.Get("!!BUTTON_UNLOCK"), skinCost, skinCurrencyIcon, 0.8f);
        popupFrame.onClickPurchase += skinSelectTile.OnClickUnlockConfirmed;
        break;
    }

    return base.PushRoutine(info);
  }

  public override IEnumerator PopRoutine()
  {
    // Stops the pending icon load and clears its loading indicator before the base pop runs.
    CancelSkinIconLoad();
    return base.PopRoutine();
  }

  private void CancelSkinIconLoad()
  {
    LORNETIAResourceManager.Instance.StopLoadResourceCoroutine(skinIconLoadId);
    LORNETIAResourceManager.Instance.RemoveOdlLoadingIcon(SkinIcon);
  }

  public void PlayShrinkFrameTween()
  {
    // SkinUnlockPresentationController calls this when its sequence starts, to shrink the popup
    // away behind the presentation.
    PreventTweens = true;
    popupFrame.shrinkHidePopupTween.Play();
  }
}
