/*
 * Tells the player the cost of a skin in shards and how many they already hold. KEY_COST fills the
 * cost, and KEY_IS_PREMIUM picks which shard currency supplies the icon, the owned amount and the
 * description. A redirect list is then filled, and the frame's empty label is shown only when that
 * list has no entries.
 */
using UnityEngine;

public class SkinUpsellController : PopupContentScreen
{

  [Header("Skin Upsell Content")]
  [SerializeField]
  private UnityEngine.UI.Image maskIcon;
  [SerializeField]
  private UnityEngine.UI.Text haveAmount;
  [SerializeField]
  private UnityEngine.UI.Text costAmount;
  [SerializeField]
  private UnityEngine.UI.Text descriptionText;
  [SerializeField]
  private RewardRedirectList redirectList;
  private bool isPremium;

  public const string KEY_COST = "cost";
  public const string KEY_IS_PREMIUM = "isPremium";

  public override System.Collections.IEnumerator PushRoutine(ScreenInfo info)
  {
    popupFrame.ConfigureStyle();
    costAmount.text = info.Get<int>(KEY_COST).ToString();
    isPremium = info.Get<bool>(KEY_IS_PREMIUM);

    string currencyId = "SkinShardToken";
    if (isPremium)
    {
      currencyId = "SkinShardPremium";
    }
    CurrencyData currency = CurrencyDataManager.Instance.GetData(currencyId);
    LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(currency.IconTexture, maskIcon, null, null, false, true);
    haveAmount.text = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(currencyId).ToString();
    descriptionText.text = currency.Description;

    // The list is filled for the premium shard currency whichever currency is shown above, and its
    // returned count drives the empty label.
    int redirects = redirectList.Populate("SkinShardPremium", 530.0f);

    PopupFrameController frame = gameObject.GetComponentInChildren<PopupFrameController>();
    // Skipped when no child frame or no empty label exists; otherwise the label is visible only
    // for zero redirects.
    if (frame != null && frame.EmptyLabel != null)
      frame.EmptyLabel.SetActive(redirects == 0);

    popupFrame.ChangeTitleText(LORNETIALocalization.Get("!!SKINS_UPSELL_TITLE"));

    return base.PushRoutine(info);
  }

}
