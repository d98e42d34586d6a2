/*
 * Keeps a small move card's selected and equipped flags and mirrors them onto the Highlight and
 * Equip objects through RefreshOverlay, which Start and the flag setters call. OnClick only ever
 * selects, so deselecting is left to SetSelectStatus. The single registered callback is told after
 * the overlay updates. Populate fills the frame, icon and move image from the ability's gem type
 * and icon texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveMiniTileScript : MonoBehaviour
{
    public UITweenController ShowHighlightTween;
    public UITweenController UpgradeTween;
    public UITweenController UnlockTween;
    public MoveCardType CardType;
    public AbilityData Ability;

    public GameObject Highlight;
    public GameObject Equip;
    public GameObject LockedGroup;

    public string LockedDescription;

    public AbilityItem mAbility;
    public delegate void OnClickDelegate(MoveMiniTileScript tile);
    /// <summary>
    /// Only one callback is held; SetOnClickCallback replaces it, and a null callback leaves clicks
    /// without notification.
    /// </summary>
    OnClickDelegate OnClickRefresh;

    [SerializeField]
    private Image mImage;
    [SerializeField]
    private Image mAbilityIcon;
    [SerializeField]
    private Image mMoveImage;
    private bool mSelected;
    private bool mEquip;

    /// <summary>
    /// Draws the initial overlay from whatever flags were set before Start.
    /// </summary>
    void Start()
    {
        RefreshOverlay();
    }

    public bool EquipStatus
    {
        get
        {
            return mEquip;
        }
    }

    public void OnClick()
    {
        mSelected = true;
        RefreshOverlay();
        if (OnClickRefresh != null)
        {
            OnClickRefresh(this);
        }
    }

    public bool IsSelected()
    {
        return mSelected;
    }

    public void SetSelectStatus(bool select)
    {
        mSelected = select;
        RefreshOverlay();
    }

    /// <summary>
    /// Unlike the other setters, the locked state is not stored and does not go through
    /// RefreshOverlay.
    /// </summary>
    public void SetLockedStatus(bool locked)
    {
        LockedGroup.SetActive(locked);
    }

    public void SetEquipStatus(bool eq)
    {
        mEquip = eq;
        RefreshOverlay();
    }

    public void RefreshOverlay()
    {
        Equip.SetActive(mEquip);
        Highlight.SetActive(mSelected);
    }

    public void SetOnClickCallback(OnClickDelegate callback)
    {
        OnClickRefresh = callback;
    }

    public void PlayUpgradeTween()
    {
        // The tile is activated first so a hidden tile becomes visible for the animation.
        gameObject.SetActive(true);
        UpgradeTween.Play();
    }

    public void PlayUnlockTween()
    {
        gameObject.SetActive(true);
        UnlockTween.Play();
    }

    public void Populate(AbilityItem _ability)
    {
        mAbility = _ability;
        GemType gemType = mAbility.Form.CType;
        // Gem types map to CardFrames indices 0 to 5 in the listed order; for example, Blue uses
        // index 2. Any other gem type leaves the frame unchanged.
        switch (gemType)
        {
            case GemType.Black:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[0];
                break;
            case GemType.Red:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[1];
                break;
            case GemType.Blue:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[2];
                break;
            case GemType.Green:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[3];
                break;
            case GemType.Yellow:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[4];
                break;
            case GemType.Purple:
                mImage.sprite = Singleton<SharedSpritesHolder>.Instance.CardFrames[5];
                break;
        }

        // An empty icon texture name keeps the current icon sprite.
        if (!string.IsNullOrEmpty(mAbility.Form.MoveCardIconTexture))
        {
            mAbilityIcon.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(mAbility.Form.MoveCardIconTexture, typeof(Sprite)) as Sprite;
        }

        Sprite framesprite = Singleton<SharedSpritesHolder>.Instance.GetMoveCardFameSprite(mAbility.Form.CType);
        mMoveImage.sprite = framesprite;
    }
}
