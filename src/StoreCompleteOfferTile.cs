/*
 * Store tile that starts loading an offer wall on setup and shows it on click, stopping the music.
 * While enabled, it listens for ad load-state changes so its button is enabled only when an offer
 * is loaded.
 */
using UnityEngine;

public class StoreCompleteOfferTile : StoreAdTile
{

    public StoreCompleteOfferTile() : base()
    {

    }

    public override void Setup(OnProcess process, int idx)
    {
        base.Setup(process,idx);
        (WPAdsManager.Instance).LoadOfferWall(null);
        // Sets the button state now rather than waiting for the next load-state change.
        UpdateOfferButton();
    }

    public override void TileClicked()
    {
        (WPAdsManager.Instance).ShowOfferWall();
        LORNETIAMusicController.Instance.StopMusic();
    }

    public override void OnEnable()
    {
        WPAdsManager ads = WPAdsManager.Instance;
        if (ads != null)
            ads.OnLoadStateChange += UpdateOfferButton;
    }

    public override void OnDisable()
    {
        WPAdsManager ads = WPAdsManager.GetInstance(false, null, true);
        if (ads != null)
            ads.OnLoadStateChange -=  UpdateOfferButton;
    }

    private void UpdateOfferButton()
    {
        EnableButton((WPAdsManager.Instance).isOfferLoaded());
    }

}
