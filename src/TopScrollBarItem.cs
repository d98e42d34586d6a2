/*
 * Shows one reward in the top scroll bar. On Start it sizes and fills a row of stars from the
 * reward's rarity and tier, then loads the reward's texture into the background. MoveTo tweens the
 * item to a slot handed over by TopScrollBarController. As a card-package observer, it plays a
 * destroy effect and then deactivates once the pack reveals as many stars as its rarity. On
 * destroy it unsubscribes from the controller singleton if one exists.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class TopScrollBarItem : MonoBehaviour, ICardPackageObserver {
	[SerializeField] private Image BackgroundImage;
	[SerializeField] private GameObject DestroyEffect;
	[SerializeField] private RectTransform StarsContainer;
	[SerializeField] private Sprite BronzeStarSprite;
	[SerializeField] private Sprite SilverStarSprite;
	[SerializeField] private Sprite GoldStarSprite;
	[SerializeField] private Sprite EmptyStarSprite;
    [SerializeField] private List<Image> ListStars = new List<Image>();
    public RectTransform ItemRectTransform;
    /// <summary>
    /// Maps the reward's tier to a star sprite; any tier other than Bronze, Silver or Gold falls
    /// back to EmptyStarSprite. It reads mRewardItemData, so that must be set first.
    /// </summary>
    private Sprite CurrentStarSprite {
        get {
			switch ((WrestlerTier)mRewardItemData.ItemRewarded.Tier) {
			case WrestlerTier.Bronze:
				return BronzeStarSprite;
			case WrestlerTier.Silver:
				return SilverStarSprite;
			case WrestlerTier.Gold:
				return GoldStarSprite;
			}
			return EmptyStarSprite;
        }
    }
	private RewardEntry mRewardItemData;
	public RewardEntry RewardItemData
	{
		get
		{
			return mRewardItemData;
		}
		set 
		{
			mRewardItemData = value;
		}
	}	
    public TopScrollBarController rootRunning;
    public int ID;
    public bool doneLoadingTexture = false;

	/// <summary>
	/// The tween lasts rootRunning.ItemSpeed seconds, so rootRunning must be assigned. ID takes the
	/// new index at once, before the move finishes.
	/// </summary>
	public void MoveTo(int index, Vector3 posDes)
	{
		this.transform.DOLocalMove(posDes, this.rootRunning.ItemSpeed).SetEase(Ease.Linear);
        this.ID = index;
	}	
	
	void Start () {
        // Cells are square at 85% of the container's height; a height of 40 gives 34 by 34 cells.
        Vector2 cellSize = new Vector2(StarsContainer.GetHeight() * 0.85f, StarsContainer.GetHeight() * 0.85f);
        StarsContainer.GetComponent<GridLayoutGroup>().cellSize = cellSize;
		for(int i = 0; i < ListStars.Count; i++){
            // Star i shows only when rarity exceeds i, so rarity 3 shows stars 0 to 2 and hides
            // the rest.
            ListStars[i].gameObject.SetActive(mRewardItemData.ItemRewarded.Rarity > i);
            ListStars[i].sprite = CurrentStarSprite;
		}
        mRewardItemData.LoadItemTextureToImage(BackgroundImage, LoadTextureCallback, null);
	}

    void OnDisable()
    {		
		// Stopping coroutines here cancels a pending DestroyThisGameObject.
		StopAllCoroutines();
    }

    [SerializeField] private GameObject SuperStarAvatar;

    public void ShowCard()
    {
		DestroyEffect.SetActive(false);
        SuperStarAvatar.SetActive(true);
    }

    public void HideCard()
    {
        
    }

    /// <summary>
    /// A non-null texture marks loading done. A null texture before any success requests the same
    /// load again, with no retry limit.
    /// </summary>
    private void LoadTextureCallback(string loadedTextureName, Texture loadedTexture, object loadedTextureCallbackParam)
    {
        if (loadedTexture != null)
        {
            doneLoadingTexture = true;
        }
        else if (!doneLoadingTexture)
        {
            mRewardItemData.LoadItemTextureToImage(BackgroundImage, LoadTextureCallback, null);
        }
    }

    #region ICardPackageObserver implementation

	public void OnCardPackageIdle (CardPackController cardPack)
	{
		
	}

	public void DidLoadCardPackageData (CardPackController cardPack)
	{
		
	}

    /// <summary>
    /// Acts only while the pack is revealing the super star. It triggers on an exact match, so
    /// rarity 4 fires when the count is 4, not 5.
    /// </summary>
    public void DidChangeTheAmountOfActivedStars(CardPackController cardPack)
    {
        if (!cardPack.isRevealSuperStar)
            return;
        
        var currentReavealStarAmount = cardPack.CurrentReavealStarAmount;
        if (RewardItemData.ItemRewarded.Rarity == currentReavealStarAmount)
            StartCoroutine(DestroyThisGameObject());
        return;
    }

	public void DidChangeTheAmountOfTaps (CardPackController cardPack)
	{
		
	}

	public void WillRevealCardPackage (CardPackController cardPack)
	{
		
	}

	public void RevealCardPackage (CardPackController cardPack)
	{
		
	}

	public void DidRevealCardPackage (CardPackController cardPack)
	{
		
	}

	public void DidRevealExtraInformation (CardPackController cardPack, bool beginShowRecruitDisplay)
	{
		
	}

	public void DidRevealCardPackageImmediately (CardPackController cardPack)
	{
		
	}

    /// <summary>
    /// The object is deactivated after one second, not destroyed. The effect is shown only if it is
    /// assigned.
    /// </summary>
    IEnumerator DestroyThisGameObject() {
        SuperStarAvatar.SetActive(false);
        if (DestroyEffect != null)
        {
            DestroyEffect.SetActive(true);
        }
        yield return new WaitForSeconds(1f);
        gameObject.SetActive(false);
    }

	#endregion	

    public bool IsActiveSuperStarAvatar
    {
        get
        {
            // Reports the avatar's own active flag, not whether it is visible in the hierarchy.
            return this.SuperStarAvatar.activeSelf;
        }
    }
    
    void OnDestroy() {
        // Unsubscribes only when a controller instance exists.
        if (Singleton<TopScrollBarController>.HasInstance) {
            Singleton<TopScrollBarController>.Instance.Unsubscribe(this);
        }
    }
}
