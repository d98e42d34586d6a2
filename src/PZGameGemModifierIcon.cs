/*
 * Sets the sprite on a gem modifier icon, either directly or by loading the named icon texture of
 * an ability. The ability overload also activates the icon and does nothing when the texture name
 * is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class PZGameGemModifierIcon : MonoBehaviour
{
    public Image modifierIcon;

    public void SetSprite(Sprite sprite)
    {
        if (modifierIcon != null)
        {
            modifierIcon.sprite = sprite;
        }
    }

    public void SetSprite(AbilityData ability)
    {
        if(!string.IsNullOrEmpty(ability.MoveCardIconTexture))
        {
            modifierIcon.gameObject.SetActive(true);
            modifierIcon.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(ability.MoveCardIconTexture, typeof(Sprite)) as Sprite;
        }
    }
}
