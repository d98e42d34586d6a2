/*
 * Drives one reward tile in the grab bag modal: it shows the item's picture and a text built from
 * the pool group's values and tiers, then opens a generic item popup when tapped. Populate (or
 * PopulateODL, which fills in Mystery data first) picks the large or small image, sets its sprite,
 * and chooses the single or range description builder from the group's value spread. Title and
 * detail are kept in fields so that OnClickTile can pass them on later. Auto-resize runs as a
 * coroutine, and it is put off until the tile is enabled if the tile is inactive when populated.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GrabBagModalTileScript : MonoBehaviour
{
	public Image ItemImage;
	public Image ItemImageSmall;
	public LORNETIAText DescriptionText;
	
	public Action onClick;
	
	/// <summary>
	/// Set by Populate and read later by the description builders and OnClickTile, so Populate must
	/// store them before it builds any text.
	/// </summary>
	private string mItemInfoTitle, mItemInfoDetail;
	/// <summary>
	/// Layout sizes captured in Awake, before any resize, so each DoAutoResize scales from the
	/// designed box and not from an earlier result.
	/// </summary>
	private Vector2 mItemImageOrigSize;
	private Vector2 mItemImageSmallOrigSize;
	
	/// <summary>
	/// Set when auto-resize was asked for while the GameObject was inactive; OnEnable or Start
	/// consumes it once and clears it.
	/// </summary>
	bool mActivateAutoResize = false;
	
    Button mButton;
	/// <summary>
	/// Static, so every tile shares the single reference that the latest Start stored.
	/// </summary>
	public static GrabBagModalScript mModal;

	Button button
	{
		get
		{
			if (mButton == null)
				mButton = GetComponent<Button>();

			return mButton;
		}
	}
	
	/// <summary>
	/// Returns whichever image ToggleImage left active, checking the large one first; it is null
	/// only if neither is active, which callers of Populate do not expect.
	/// </summary>
	public Image ActiveImage
	{
		get
		{
			if (ItemImage.gameObject.activeSelf)
				return ItemImage;

			if (ItemImageSmall.gameObject.activeSelf)
				return ItemImageSmall;
			
			return null;
		}
	}

	/// <summary>
	/// Mirrors ActiveImage so the size always matches the image being shown.
	/// </summary>
	public Vector2 ActiveImageOrigSize
	{
		get
		{
			if (ItemImage.gameObject.activeSelf)
				return mItemImageOrigSize;
			
			if (ItemImageSmall.gameObject.activeSelf)
				return mItemImageSmallOrigSize;
			
			return Vector2.zero;
		}
	}

	/// <summary>
	/// Exactly one of the two images is left active, which ActiveImage and ActiveImageOrigSize rely
	/// on.
	/// </summary>
	private void ToggleImage(bool useSmallImage)
	{
		if (useSmallImage)
		{
			ItemImage.gameObject.SetActive(false);
			ItemImageSmall.gameObject.SetActive(true);
		}
		else
		{
			ItemImage.gameObject.SetActive(true);
			ItemImageSmall.gameObject.SetActive(false);
		}
	}

	void Awake()
	{
		mItemImageOrigSize = new Vector2(ItemImage.rectTransform.rect.width, ItemImage.rectTransform.rect.height);
		mItemImageSmallOrigSize = new Vector2(ItemImageSmall.rectTransform.rect.width, ItemImageSmall.rectTransform.rect.height);
	}

	void OnEnable()
	{
		// Unity cannot start a coroutine on an inactive object, so a resize requested while
		// inactive runs here on activation.
		if (mActivateAutoResize)
		{
			mActivateAutoResize = false;
			StartCoroutine(DoAutoResize());
		}
	}
	
	void Start ()
	{
		// Covers a tile populated before its first activation, where Start may run after OnEnable.
		if (mActivateAutoResize)
		{
			mActivateAutoResize = false;
			StartCoroutine(DoAutoResize());
		}

		mModal = UIManager.Instance.TryGetScreen<GrabBagModalScript>();
	}
	
	/// <summary>
	/// Mystery pool groups supply the texture, title and detail when the caller leaves them empty;
	/// itemSprite then serves only as a fallback. Everything else is passed on to Populate.
	/// </summary>
	public void PopulateODL(GrabBagInfo.PoolGroup data, Sprite itemSprite, string itemInfoTitle, string itemInfoDetail, bool useSmallImage, bool autoResize, string onDemandLoosePath = null)
	{
		ToggleImage(useSmallImage);

		// itemSprite in this case used as the fallback (if ODL path/file not downloaded)
		if (data.MysteryData != null)
		{
			// Loads onto the image chosen by ToggleImage just above, which Populate selects again
			// in the same way.
			if (String.IsNullOrEmpty(onDemandLoosePath)) LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(data.MysteryData.TextureName, ActiveImage);

			itemInfoTitle = !String.IsNullOrEmpty(itemInfoTitle) ? itemInfoTitle : data.MysteryData.Title;
			itemInfoDetail = !String.IsNullOrEmpty(itemInfoDetail) ? itemInfoDetail : data.MysteryData.Description;
		}

		Populate(data, itemSprite, itemInfoTitle, itemInfoDetail, useSmallImage, autoResize, onDemandLoosePath);
	}
	
	public void Populate(GrabBagInfo.PoolGroup data, Sprite itemSprite, string itemInfoTitle, string itemInfoDetail, bool useSmallImage, bool autoResize, string onDemandLoosePath = null)
	{
		ToggleImage(useSmallImage);

		// Clears a stale override when no sprite is given, so a reused tile does not keep the
		// previous item's picture.
		if (itemSprite)
			ActiveImage.overrideSprite = itemSprite;
		else
			ActiveImage.overrideSprite = null;

		if (!String.IsNullOrEmpty(onDemandLoosePath))
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(onDemandLoosePath, ActiveImage);
			// The override is cleared so the loaded texture, assigned to the base sprite, is the
			// one displayed.
			ActiveImage.overrideSprite=null;
		}
		
	    mItemInfoTitle = itemInfoTitle;
		mItemInfoDetail = itemInfoDetail;
		
		if (DescriptionText)
		{
			string descText = String.Empty;
			
            // A single-valued group goes to the single builder. With several items, only a real
            // value spread goes to the range builder; for example values 5,5,5 take the single
            // path, where wrestler posters can still show a tier range. An empty group leaves the
            // text empty.
            if (data.items.Count > 1)
			{
                int minVal = 0;
                int maxVal = 0;

                GetMinMaxValuesFromPoolGroup(data, out minVal, out maxVal);

				if (minVal != maxVal)
				{
                    descText = PopulateDescriptionMultiple(data);
                }
				else
				{
					descText = PopulateDescriptionSingle(data);
				}
			}
			else if (data.items.Count == 1)
			{
				descText = PopulateDescriptionSingle(data);
			}
			
			DescriptionText.text = descText;

			// When no detail was given, the built description becomes the popup detail.
			if (String.IsNullOrEmpty(mItemInfoDetail))
			{
				mItemInfoDetail = DescriptionText.text;
			}
		}
		
		if (autoResize)
		{
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(DoAutoResize());
			}
			else
			{
				mActivateAutoResize = true;
			}
		}
	}

    /// <summary>
    /// Uses -1 as "unset" for min, so the first item always sets it; values 5, 2, 9 give min 2 and
    /// max 9. An empty list returns min -1 and max 0.
    /// </summary>
    public void GetMinMaxValuesFromPoolGroup(GrabBagInfo.PoolGroup data, out int minVal, out int maxVal)
    {
        minVal = -1;
        maxVal = 0;

        for (int i = 0; i < data.items.Count; i++)
        {
            if (data.items[i].val < minVal || minVal == -1)
            {
                minVal = data.items[i].val;
            }

            if (data.items[i].val > maxVal)
            {
                maxVal = data.items[i].val;
            }
        }
    }

	public void SetClickable(bool aSet)
	{
		Button tBtn = button;
		if (tBtn)
		{
			tBtn.interactable = aSet;
		}
	}
	
	/// <summary>
	/// Formats from the first item. Tokens and the default case show at least "1" when the value is
	/// 0 or less, with the localized title after it when a title is set.
	/// </summary>
	private string PopulateDescriptionSingle(GrabBagInfo.PoolGroup data)
	{
		string descText = String.Empty;
		
		GrabBagInfo.PoolItemData currData = data.items[0];
		
		GrabBagInfo.PoolItemType currType = data.type;
		switch (currType)
		{
			case GrabBagInfo.PoolItemType.PosterWrestler:
			case GrabBagInfo.PoolItemType.PosterWrestlerAcrobat:
			case GrabBagInfo.PoolItemType.PosterWrestlerPowerhouse:
			case GrabBagInfo.PoolItemType.PosterWrestlerShowboat:
			case GrabBagInfo.PoolItemType.PosterWrestlerStriker:
			case GrabBagInfo.PoolItemType.PosterWrestlerTechnician:
			case GrabBagInfo.PoolItemType.PosterWrestlerTrickster:
				
				descText = currData.val + " " + currData.tierString;

				if (data.items.Count > 1)
				{
                    // Range
                    int minVal = 0;
                    int maxVal = 0;

                    GetMinMaxValuesFromPoolGroup(data, out minVal, out maxVal);

                    // Look for the lowest and highest tier and store them
                    WrestlerTier lowestTier = data.items[0].tier;
                    WrestlerTier highestTier = data.items[0].tier;

                    for(int i=1; i<data.items.Count; i++)
                    {
                        if (data.items[i].tier < lowestTier)
                        {
                            lowestTier = data.items[i].tier;
                        }

                        if (data.items[i].tier > highestTier)
                        {
                            highestTier = data.items[i].tier;
                        }
                    }

                    // Equal values but mixed tiers still show a two-line range of value with tier;
                    // with the same tier the earlier "value tier" text stays.
                    if (lowestTier != highestTier)
                    {
                        string minString = String.Format(LORNETIALocalization.Get("!!GACHA_REWARD_WRESTLER_DESC"), minVal, lowestTier.ToLocalizedString());
                        string maxString = String.Format(LORNETIALocalization.Get("!!GACHA_REWARD_WRESTLER_DESC"), maxVal, highestTier.ToLocalizedString());

                        descText = String.Format (LORNETIALocalization.Get("!!GACHA_REWARD_WRESTLER_RANGE"), minString, Environment.NewLine, maxString);
                    }

				}
			    break;
			case GrabBagInfo.PoolItemType.Token:
				if (!String.IsNullOrEmpty(mItemInfoTitle))
				{
					descText = ((currData.val > 0) ? currData.val.ToString() : "1") + " " + LORNETIALocalization.Get(mItemInfoTitle);
				}
				else
				{
					descText = String.Empty;
				}
			    break;
			case GrabBagInfo.PoolItemType.PosterTP:
				
				descText = LORNETIALocalization.Get("!!TP_VALUE").Replace ("<value>", currData.val.ToString());
				
				break;
			case GrabBagInfo.PoolItemType.Skin:
				descText = String.Empty;
				break;
			default:
				if (!String.IsNullOrEmpty(mItemInfoTitle))
				{

					descText = ((currData.val > 0) ? currData.val.ToString() : "1") + " " + LORNETIALocalization.Get(mItemInfoTitle);
				}
				else
				{
					descText = (currData.val > 0) ? currData.val.ToString() : "1";
				}
		    	break;
		}
		
		return descText;
	}
	
	/// <summary>
	/// Called only when min and max values differ; each branch formats the min..max span through a
	/// localized template.
	/// </summary>
	private string PopulateDescriptionMultiple(GrabBagInfo.PoolGroup data)
	{
		GrabBagInfo.PoolItemData itemData = data.items[0];
		
        int minVal = 0;
        int maxVal = 0;

        GetMinMaxValuesFromPoolGroup(data, out minVal, out maxVal);

		string descText = String.Empty;
		
		// Need a special case since this item type is multiple wrestler tiers (potentially).
		GrabBagInfo.PoolItemType currType = data.type;
		switch (currType)
		{
			case GrabBagInfo.PoolItemType.PosterWrestler:
			case GrabBagInfo.PoolItemType.PosterWrestlerAcrobat:
			case GrabBagInfo.PoolItemType.PosterWrestlerPowerhouse:
			case GrabBagInfo.PoolItemType.PosterWrestlerShowboat:
			case GrabBagInfo.PoolItemType.PosterWrestlerStriker:
			case GrabBagInfo.PoolItemType.PosterWrestlerTechnician:
			case GrabBagInfo.PoolItemType.PosterWrestlerTrickster:
			
			    // Tiers are compared by their underlying enum order to find the lowest and highest
			    // tier, independently of which items hold the min and max values.
			    WrestlerTier lowestTier = data.items[0].tier;
				WrestlerTier highestTier = data.items[0].tier;
				
				for (int i = 1; i < data.items.Count; i++)
				{
    				if (data.items[i].tier < lowestTier)
        			{
        				lowestTier = data.items[i].tier;
        			}

    				if (data.items[i].tier > highestTier)
        			{
        				highestTier = data.items[i].tier;
        			}
        		}
        		
			    string minString = String.Format(LORNETIALocalization.Get("!!GACHA_REWARD_WRESTLER_DESC"), minVal, lowestTier.ToLocalizedString());
			    string maxString = String.Format(LORNETIALocalization.Get("!!GACHA_REWARD_WRESTLER_DESC"), maxVal, highestTier.ToLocalizedString());
        		
				descText = String.Format (LORNETIALocalization.Get("!!GACHA_REWARD_WRESTLER_RANGE"), minString, Environment.NewLine, maxString);
    			
			
			    break;
			case GrabBagInfo.PoolItemType.Token:
				
				if (!String.IsNullOrEmpty(mItemInfoTitle))
				{
					descText = String.Format(LORNETIALocalization.Get("!!GRAB_BAG_POOL_ITEM_GENERIC"), minVal, maxVal) + " " + LORNETIALocalization.Get(mItemInfoTitle);
				}
				else
				{
					// With no title, both bounds are prefixed with the localized rarity label.
					descText = String.Format(LORNETIALocalization.Get("!!GRAB_BAG_POOL_ITEM_GENERIC"), LORNETIALocalization.Get("!!RARITY") + " " + minVal, LORNETIALocalization.Get("!!RARITY") + " " + maxVal);
				}
					
				break;
			case GrabBagInfo.PoolItemType.PosterTP:
				descText = String.Format(LORNETIALocalization.Get("!!GRAB_BAG_POOL_ITEM_TP"), minVal, maxVal);
				
				break;
			case GrabBagInfo.PoolItemType.Skin:
				descText = String.Empty;
				break;
			default:
				descText = String.Format(LORNETIALocalization.Get("!!GRAB_BAG_POOL_ITEM_GENERIC"), minVal, maxVal);
				
				if (!String.IsNullOrEmpty(mItemInfoTitle))
				{
					descText += " " + LORNETIALocalization.Get(mItemInfoTitle);
				}
				
				break;
		}
		
		return descText;
	}
	
	/// <summary>
	/// Runs the optional callback first, then opens the popup with the override sprite if one is
	/// set and the base sprite if not.
	/// </summary>
	public void OnClickTile()
	{
		if (ActiveImage)
		{
	        if (onClick != null)
	        {
	            onClick();
	        }

			InventoryModalsScript.ShowGeneric( (ActiveImage.overrideSprite==null) ? ActiveImage.sprite : ActiveImage.overrideSprite, mItemInfoTitle, mItemInfoDetail );
		}
	}
	
	/// <summary>
	/// Waits frame by frame until the base sprite exists, so textures loaded later are handled; it
	/// reads the base sprite, not overrideSprite.
	/// </summary>
	private IEnumerator DoAutoResize()
	{
		while (ActiveImage.sprite == null)
		{
			yield return null;
		}

		var iconOrigSize = ActiveImageOrigSize;
		
		// Resize sprite if it's too big or small

		if (ActiveImage.sprite.bounds.size.x > ActiveImage.sprite.bounds.size.y)
		{
			// Wide sprite: keeps the original width and scales the height; an original width of
			// 100 with bounds 2x1 gives 100x50.
			ActiveImage.rectTransform.sizeDelta = new Vector2(iconOrigSize.x, iconOrigSize.x * ((float)ActiveImage.sprite.bounds.size.y / ActiveImage.sprite.bounds.size.x));
		}
		else if(ActiveImage.sprite.bounds.size.y > 0)
		{
			// Tall or square sprite: keeps the original height; an original height of 80 with
			// bounds 1x2 gives 40x80. The y > 0 check avoids dividing by zero.
			ActiveImage.rectTransform.sizeDelta = new Vector2(iconOrigSize.y * ((float)ActiveImage.sprite.bounds.size.x / ActiveImage.sprite.bounds.size.y), iconOrigSize.y);
		}
	}
}
