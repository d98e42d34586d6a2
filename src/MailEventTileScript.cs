/*
 * Drives one inbox tile for a limited-time event. Populate sets the title and description and
 * cancels any texture loads this tile started before. It then hides every tile image and shows
 * only the first one. That image's sprite comes from MailMainController's TextureDict cache when
 * present, or otherwise from an on-demand load. Update polls the event's countdown each frame,
 * showing the info blade only while the countdown string is non-empty. OnClick sends the player to
 * the event.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class MailEventTileScript : MonoBehaviour {

    public UITweenController ShowTween;
    public UITweenController HideTween;
    public LimitedTimeEventItem EventItem;

    public UnityEngine.UI.Image[] TileImages;

    public LORNETIAText TitleText;
    public LORNETIAText DescText;
    public LORNETIAText TimeLimitText;

    [SerializeField] 
    private GameObject mInfoBlade;

    /// <summary>
    /// Maps a texture path to the handle returned by the loader, so pending loads can be passed to
    /// StopLoadResourceCoroutine when the tile is repopulated.
    /// </summary>
    private Dictionary<string, int> loadTileImagesInProgress = new Dictionary<string, int>();

    public void Populate(LimitedTimeEventItem _event)
    {
        EventItem = _event;

        if (EventItem != null)
        {
            TitleText.text = LORNETIALocalization.Get(EventItem.GetName());
            DescText.text = LORNETIALocalization.Get(EventItem.GetDescription());

            TimeLimitText.text = string.Empty;
            mInfoBlade.SetActive(false);
        }
        
        // Stopping the loads before clearing keeps a recycled tile from receiving an image meant
        // for its previous event.
        foreach (KeyValuePair<string, int> kvp in loadTileImagesInProgress)
        {
            LORNETIAResourceManager.Instance.StopLoadResourceCoroutine(kvp.Value);
        }
        
        loadTileImagesInProgress.Clear();

        for (int i = 0; i < TileImages.Length; i++)
        {
            if (TileImages[i] == null)
            {
                continue;
            }

            TileImages[i].gameObject.SetActive(false);
        }

        if (EventItem.EventCarousel != null)
        {
            if (EventItem.EventCarousel.TexturesForInbox != null)
            {
                int iIdx = 0;
                if (EventItem.EventCarousel.TexturesForInbox.Length > iIdx &&
                    TileImages[iIdx] != null)
                {
                    TileImages[iIdx].gameObject.SetActive(false);
                    // Only the first inbox texture is used, and its path is formed by prefixing
                    // "UI" to the stored name.
                    string tileTexure = "UI" + EventItem.EventCarousel.TexturesForInbox[iIdx];
                    Sprite tileSprite = null;
                    if (MailMainController.Instance.TextureDict.ContainsKey(tileTexure))
                    {
                        tileSprite = MailMainController.Instance.TextureDict[tileTexure];
                    }
                    
                    if (tileSprite == null)
                    {
                        // The image stays inactive here while the loader targets it; after the
                        // Clear above, this is the only Add in the call, so the key cannot already
                        // be present.
                        loadTileImagesInProgress.Add(tileTexure, LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(tileTexure, TileImages[iIdx],
                                                 null,
                                                 LoadTextureCallback, false, true, null, false));
                    }
                    else
                    {
                        TileImages[iIdx].sprite = tileSprite;
                        TileImages[iIdx].gameObject.SetActive(true);
                    }
                }
            }
        }
        else if (EventItem.PvPTournament != null)
        {
            // PvP tournaments use one fixed advert texture, with the same cache-then-load path as
            // carousel events.
            int iIdx = 0;
            if (TileImages[iIdx] != null)
            {
                TileImages[iIdx].gameObject.SetActive(false);
                string pvpTexture = "UI/Advertisements/Advert_Wide_PVP";
                Sprite pvpSprite = null;
                if (MailMainController.Instance.TextureDict.ContainsKey(pvpTexture))
                {
                    pvpSprite = MailMainController.Instance.TextureDict[pvpTexture];
                }
                
                if (pvpSprite == null)
                {
                    loadTileImagesInProgress.Add(pvpTexture, LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(pvpTexture, TileImages[iIdx],
                                                    null,
                                                    LoadTextureCallback, false, true, null, false));
                }
                else
                {
                    TileImages[iIdx].sprite = pvpSprite;
                    TileImages[iIdx].gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// A null or empty countdown clears the text and hides the blade; otherwise both are shown.
    /// </summary>
    void UpdateCountDown()
    {
        if (EventItem != null)
        {
            string countDown = EventItem.GetCountDownTime();
            if (string.IsNullOrEmpty(countDown))
            {
                TimeLimitText.text = string.Empty;
                mInfoBlade.SetActive(false);
            }
            else
            {
                TimeLimitText.text = countDown;
                mInfoBlade.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Runs when a load finishes; removing the entry means the next Populate only stops loads still
    /// pending.
    /// </summary>
    private void LoadTextureCallback(string _textureName, Texture _loadedTexture, object _params)
    {
        loadTileImagesInProgress.Remove(_textureName);
    }

    public void OnClick()
    {
        if (EventItem != null)
        {
            EventItem.JumpToEvent();
        }
    }

    /// <summary>
    /// Refreshes the countdown every frame.
    /// </summary>
    void Update()
    {
        UpdateCountDown();
    }
}
