/*
 * Displays one skin won from a reward entry as a tile, with extra animations for a duplicate that
 * was converted into currency. Populate stores the entry, starts the icon load and fills the
 * currency texts. Other code then triggers the banner, duplicate and flip-over tweens in whatever
 * order its reveal needs. Clicks are reported through OnClickCallback, and OnDestroy cancels the
 * icon load.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SkinTileScript : MonoBehaviour 
{
  [SerializeField]
  private Image skinImage;

  [SerializeField]
  private Text skinCurrencyAmount;

  [SerializeField]
  private GameObject CurrencyBanner;

  [SerializeField]
  private Text CurrencyBannerLabel;

  [SerializeField]
  private GameObject FireworkBurst;

  [SerializeField]
  private UITweenController currencyConversionTween;

  [SerializeField]
  private UITweenController flashUpTween;

  [SerializeField]
  private UITweenController flashDownTween;

  [SerializeField]
  private UITweenController showDupTween;

  [SerializeField]
  private UITweenController hideDupTween;

  [SerializeField]
  private Image plusIcon;

  [SerializeField]
  private Image backgroundFrame;

  [SerializeField]
  private Image frameParent;

  /// <summary>
  /// Both are set by Populate; the load id lets CancelSkinImageLoad stop the icon load later.
  /// </summary>
  private SkinData skin;
  private int skinImageLoadId;

  public delegate void CallbackDelegate(SkinTileScript _p);
  public CallbackDelegate OnClickCallback;

  public RewardEntry rewardEntry;

  public void Populate(RewardEntry entry)
  {
    // A null entry leaves the tile untouched, including any rewardEntry stored earlier.
    if (entry == null)
      return;
    rewardEntry = entry;

    skin = entry.ItemRewarded.Skin;

    skinImageLoadId = LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(skin.SkinVisual.SkinIcon, skinImage, null, null, false, true);
    // currency conversion banner
    if (entry.ConvertedToItem != null)
    {
      CurrencyBannerLabel.text = "+" + entry.ConvertedToItem.Amount;
      skinCurrencyAmount.text = entry.ConvertedToItem.Amount.ToString();
    }
  }

  public void ShowCurrencyBanner()
  {
    CurrencyBanner.SetActive(true);
  }
  public void ShowConvertedToCurrency()
  {
    CurrencyBanner.SetActive(false);
    currencyConversionTween.Play();
    // ForceEnd is called right after Play, so the conversion tween is driven to its end rather
    // than left running.
    currencyConversionTween.ForceEnd();
  }

  private void OnDestroy()
  {
    CancelSkinImageLoad();
  }

  private void CancelSkinImageLoad()
  {
    LORNETIAResourceManager.Instance.StopLoadResourceCoroutine(skinImageLoadId);
    LORNETIAResourceManager.Instance.RemoveOdlLoadingIcon(skinImage);
  }

  public void PlayDuplicateTweens()
  {
    showDupTween.Play();
  }

  public void PlayDuplicateFlipOverTweens()
  {
    currencyConversionTween.Play();
    flashUpTween.Play();
    hideDupTween.Play();
    // The firework is shown 0.35 s after the flip-over begins; the coroutine runs on this
    // behaviour, so it stops if the tile is disabled or destroyed first.
    StartCoroutine(FireworkBurstAfterDelay(0.35f));
  }

  public IEnumerator FireworkBurstAfterDelay(float delay)
  {
    yield return new WaitForSeconds(delay);
    // The null check lets tiles without a firework object use the flip-over as well.
    if (FireworkBurst != null)
    {
      FireworkBurst.SetActive(true);
    }
  }

  private void PlayDuplicateHideTweens()
  {
    flashDownTween.Play();
  }

  public void OnClickTile()
  {
    if (OnClickCallback != null)
      OnClickCallback.Invoke(this);
  }

  /// <summary>
  /// Its signature matches CallbackDelegate, so it can be assigned to OnClickCallback; it does
  /// nothing until Populate has stored an entry.
  /// </summary>
  public void ShowItemPopup(SkinTileScript script)
  {
    if (rewardEntry != null)
      InventoryModalsScript.ShowReward(rewardEntry, true);
  }

  public void ShowBackgroundAndPlusIconWhenGrouping()
  {
    plusIcon.gameObject.SetActive(true);
    backgroundFrame.gameObject.SetActive(true);
    // The grouped layout enlarges the icon to 430 by 512, moves it up 10 units and scales the
    // frame parent to 0.475.
    skinImage.rectTransform.SetSize(new Vector2(430, 512));
    skinImage.rectTransform.localPosition = new Vector3(0, 10, 0);
    frameParent.rectTransform.localScale = new Vector3(0.475f, 0.475f, 0.475f);
  }
}
