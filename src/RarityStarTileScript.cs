using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One rarity star, filled or blank in a tier's colours, with the tween played when it is gained.
/// </summary>
public class RarityStarTileScript : MonoBehaviour
{
	public Image StarImage;
	public UITweenController EvolveTween;

	/// <summary>
	/// A filled star of the tier.
	/// </summary>
	public void SetStarColor(WrestlerTier tier)
	{
		SetSprite(Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(tier));
	}

	/// <summary>
	/// A blank star of the tier (a rarity the wrestler can still reach).
	/// </summary>
	public void SetBlankStarColor(WrestlerTier tier)
	{
		SetSprite(Singleton<SharedSpritesHolder>.Instance.GetBlankRarityStarSprite(tier));
	}

	private void SetSprite(Sprite sprite)
	{
		Image image = StarImage != null ? StarImage : GetComponent<Image>();
		if (image != null)
		{
			image.sprite = sprite;
		}
	}
}
