/*
 * Shows one reward on a tile: an icon, an optional training-point value, a "+ amount" label, and a
 * collected state with its own tween. Populate fills the tile and resets it to uncollected. Map
 * reward sprites load asynchronously; when one loads, LoadMapRewardSpriteCallback resizes the icon
 * to keep the sprite's aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class AwardTokenTile : MonoBehaviour 
{
	public Image TileBackground;
	public Image AwardIcon;
	public Image CollectedIcon;
	public Text AmountText;
    public Text TPValueText;
	
	public UITweenController CollectTween;
	
	bool mIsCollected = false;
	
	public void Populate(RewardEntry reward)
	{
		if(AwardIcon)
		{
			// The icon's original rect size travels through the load as the callback parameter, so
			// the resize in the callback can fit against it.
			var iconSize = AwardIcon ? new Vector2(AwardIcon.rectTransform.rect.width, AwardIcon.rectTransform.rect.height) : Vector2.zero;
			if(reward.ItemRewarded != null)
			{
                if(reward.ItemRewarded.Currency != null)
                {
                    reward.ItemRewarded.Currency.LoadTextureToImage(AwardIcon);
                    if(TPValueText)
                    {
                        TPValueText.gameObject.SetActive(false);
                    }
                }
                else
                {
                    Singleton<SharedSpritesHolder>.Instance.LoadMapRewardSpriteToImage(AwardIcon, reward, LoadMapRewardSpriteCallback, iconSize);
                    // The training-point value is shown only for a poster reward whose WrestlerID
                    // is null or empty.
                    if(reward.ItemRewarded.Poster != null && string.IsNullOrEmpty(reward.ItemRewarded.Poster.WrestlerID))
                    {
                        if(TPValueText)
                        {
                            TPValueText.gameObject.SetActive(true);
                            TPValueText.text = reward.ItemRewarded.Poster.TrainingPoint.ToString();
                        }
                    }
                    else if(TPValueText)
                    {
                        TPValueText.gameObject.SetActive(false);
                    }
                }
			}
		}
		
		if(AmountText)
		{
			// Amounts of zero or less hide the label; an amount of 5 reads "+ 5".
			if(reward.Amount > 0)
			{
				AmountText.gameObject.SetActive(true);
				AmountText.text = "+ " + reward.Amount.ToString();
			}
			else
			{
				AmountText.gameObject.SetActive(false);
			}
		}
		
		SetCollected(false);
	}
	
	/// <summary>
	/// Fits the sprite into the original icon box by its longer side. A 100x100 box with 2x1 sprite
	/// bounds becomes 100x50; 1x2 bounds give 50x100; square bounds take the second branch and stay
	/// 100x100. A sprite with zero height is left unsized.
	/// </summary>
	void LoadMapRewardSpriteCallback(string textureName, Texture loadedTexture, object loadTextureCallbackParam)
	{
		Vector2 iconSize = (Vector2)loadTextureCallbackParam;
	    if(AwardIcon.sprite != null)
        {
            if(AwardIcon.sprite.bounds.size.x > AwardIcon.sprite.bounds.size.y)
            {
                AwardIcon.rectTransform.sizeDelta = new Vector2(iconSize.x, (iconSize.x * AwardIcon.sprite.bounds.size.y) / AwardIcon.sprite.bounds.size.x);
            }
            else if(AwardIcon.sprite.bounds.size.y > 0)
            {
                AwardIcon.rectTransform.sizeDelta = new Vector2((iconSize.y * AwardIcon.sprite.bounds.size.x) / AwardIcon.sprite.bounds.size.y, iconSize.y);
            }
        }
	}
	
    public void SetTint(Color color)
    {
        if (TileBackground)
        {
            TileBackground.color = color;
        }
    }

	public void Collect()
	{
		if (CollectTween)
		{
			CollectTween.Play();
			mIsCollected = true;
		}
	}
	
	/// <summary>
	/// When a collect tween is already playing, it is left to finish and CollectedIcon isn't
	/// toggled; otherwise collected forces the tween to its end state and uncollected rewinds it.
	/// </summary>
	public void SetCollected(bool isCollected)
	{
		bool animating = false;
		if(CollectTween)
		{
			animating = CollectTween.AnyTweenPlaying();
			if(isCollected)
			{
				if(!animating)
				{
					CollectTween.ForceEnd();
				}
			}
			else
			{
				CollectTween.ResetToBeginning();
			}
		}
		if(CollectedIcon && !animating)
		{
			CollectedIcon.gameObject.SetActive(isCollected);
		}
		mIsCollected = isCollected;
	}
}
