/*
 * Drives the three-slot star box shown while a card package opens, reacting to CardPackController
 * events as an ICardPackageObserver. Awake builds the slots once, and DidLoadCardPackageData gives
 * each the tier's sprite and effect. Star-count changes light the matching slot, and on a
 * superstar reveal each lit star is tweened to its destination on the card, where
 * SpawnStarItemsOnCardPackage replaces it with a card-side star. Those stars collect in
 * cardPackageStarList until PlayStarEffectOnTheCard fires their reveal effects and empties the
 * list; a skip spawns them at once instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class StarBoxViewController : Singleton<StarBoxViewController>, ICardPackageObserver {
	
	// UI
	
	[SerializeField] private GameObject StarTileContainer;
	[SerializeField] private GameObject StarItemOnStarBoxPrefab;
	[SerializeField] private GameObject StarItemOnCardPackagePrefab;
	[SerializeField] private AudioClip StarImpactSound;
	
	// Data
	
	private RewardEntry mRewardItemData;
	
	// Textures
	[SerializeField] private Sprite BronzeStarSprite;
	[SerializeField] private Sprite SilverStarSprite;
	[SerializeField] private Sprite GoldStarSprite;
	[SerializeField] private Sprite EmptyStarSprite;
	/// <summary>
	/// Reads mRewardItemData, so it can only be used after DidLoadCardPackageData has stored an
	/// entry; a tier outside Bronze, Silver and Gold gets the empty star.
	/// </summary>
	private Sprite CurrentStarSprite 
	{ 
		get {  
			switch((WrestlerTier)mRewardItemData.ItemRewarded.Tier)
			{
				case WrestlerTier.Bronze: 	return BronzeStarSprite;
				case WrestlerTier.Silver: 	return SilverStarSprite;
				case WrestlerTier.Gold:	 	return GoldStarSprite;
				default: 					return EmptyStarSprite;
			}
		}   
	}
	
	// Effects
	public iTween.EaseType type;
	[SerializeField] private GameObject BronzeStarEffect;
	[SerializeField] private GameObject GoldStarEffect;
	[SerializeField] private GameObject SliverStarEffect;
	/// <summary>
	/// Same tier switch as CurrentStarSprite, but unknown tiers fall back to the gold effect rather
	/// than to an empty one.
	/// </summary>
	private GameObject CurrentStarEffectPrefab 
	{ 
		get {  
			switch((WrestlerTier)mRewardItemData.ItemRewarded.Tier)
			{
				case WrestlerTier.Bronze: 	return BronzeStarEffect;
				case WrestlerTier.Silver: 	return SliverStarEffect;
				case WrestlerTier.Gold:	 	return GoldStarEffect;
				default: 					return GoldStarEffect;
			}
		}   
	}

	/// <summary>
	/// Kept so DidRevealCardPackageImmediately can stop the delayed reveal effect started by
	/// RevealCardPackage.
	/// </summary>
	IEnumerator PlayStarEffectOnTheCardIEnumerator;

	private List<StarBoxItem> starBoxItems = new List<StarBoxItem>();
	/// <summary>
	/// Number of slots built in Awake; the handlers below ignore star counts above the slot count.
	/// </summary>
	private int MaxStars = 3;
	/// <summary>
	/// One iTween name shared by the move tween and both scale tweens of every star.
	/// </summary>
	private string TweenMovingStars = "MoveStarsToTargetTweenName";
	// ================================================================
	private List<CardPackage_StarItem> cardPackageStarList = new List<CardPackage_StarItem>();

	/// <summary>
	/// Slots are created once per component lifetime; OnEnable only resets them, so re-enabling
	/// adds no more.
	/// </summary>
	void Awake() {
		for (int i = 0; i < MaxStars; i++) {
			GameObject starBoxItemObject = StarTileContainer.InstantiateAsChild(StarItemOnStarBoxPrefab);
			StarBoxItem starBoxItem = starBoxItemObject.GetComponent<StarBoxItem>();
			starBoxItems.Add(starBoxItem);
		}
	}
	
	void OnEnable() {
		Reset();
	}
	
	public void Populate() {
		
	}
	
	private void Reset() {
		foreach (var item in starBoxItems) {
			if(item == null) continue;
			item.Reset();
		}
	}

	
	// Observer
	
	public void OnCardPackageIdle(CardPackController cardPack)
	{
		
	}
	
	public void DidLoadCardPackageData(CardPackController cardPack)
	{
		// Every slot gets the tier's sprite and effect prefab here, before any star is lit.
		mRewardItemData = cardPack.CurrentRewardEntry;
		foreach (StarBoxItem starBoxItem in starBoxItems)
		{
			starBoxItem.ActivatedStarItem.GetComponent<Image>().sprite = CurrentStarSprite;
			starBoxItem.CurrentStarEffectPrefab = CurrentStarEffectPrefab;
		}
	}
	
	public void DidChangeTheAmountOfActivedStars(CardPackController cardPack)
	{
		if(cardPack.isRevealSuperStar == false) {
			return;
		}
		// CurrentReavealStarAmount is a 1-based count of lit stars: a count of 2 plays the effect
		// on slot index 1, while 0 or a count above the slot count does nothing.
		int currentIndex = cardPack.CurrentReavealStarAmount;
		if(currentIndex <= 0 || currentIndex > starBoxItems.Count) return;
		
		int lastIndex = currentIndex - 1;
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(StarImpactSound, false);
		// Play star impact effect 
		starBoxItems[lastIndex].PlayStarEffect();
	}
	
	public void DidChangeTheAmountOfTaps(CardPackController cardPack)
	{
		
	}
	
	public void WillRevealCardPackage(CardPackController cardPack)
	{
		if(cardPack.isRevealSuperStar == false) {
			return;
		}
		StartCoroutine(MoveStarsToTargetCardPackage(cardPack));
	}
	
	// Waiting for card flip effect ending
	private IEnumerator MoveStarsToTargetCardPackage(CardPackController cardPack) {
		// TotalStarAmount is read only after the 0.5 s wait, so the value used is the one at that
		// moment.
		yield return new WaitForSeconds(0.5f);
		int totalStarAmount = cardPack.TotalStarAmount;
		
		// Just move star in this case
		if(!cardPack.isRevealCardPackageImmediately && totalStarAmount > 0 && totalStarAmount <= starBoxItems.Count) {
			// Destinations
			var destinations = cardPack.DestinationStars[totalStarAmount];
			// Slot i flies to marker i of the array stored in DestinationStars for this star
			// total.
			for (int i = 0; i < destinations.Length; i++) {
				var starItemOnStarBox = starBoxItems[i].ActivatedStarItem;
				var starItemPositionInAStarBox = starItemOnStarBox.transform.position;
				var starItemOnCardDestination = destinations[i].transform.position;
				
				Vector3[] movingPath = new Vector3[3];
				movingPath[0] = starItemPositionInAStarBox;
				// The middle waypoint sits 20% of the way to the target and is nudged right:
				// Lerp(x, x + 0.05, 0.8) adds 0.04, so from (0,0,0) to (1,1,0) it becomes (0.24,
				// 0.2, 0).
				movingPath[1] = Vector3.Lerp(starItemPositionInAStarBox, starItemOnCardDestination, 0.2f);
				movingPath[1].x = Mathf.Lerp(movingPath[1].x, movingPath[1].x + 0.05f, 0.8f);
				movingPath[2] = starItemOnCardDestination;
				
				// Moving to destinations
				StarItemTweenData tweenData = new StarItemTweenData(starBoxItems[i], destinations[i].transform);
				float time = 0.25f;
				// When the 0.25 s move ends, iTween calls SpawnStarItemsOnCardPackage by name on
				// this GameObject with tweenData, which swaps the flown star for a card-side one.
				Hashtable movingTweenData = iTween.Hash("name", TweenMovingStars, "time", time, "easeType", iTween.EaseType.linear, "path", movingPath, 
				                                       "oncomplete", "SpawnStarItemsOnCardPackage", "oncompleteparams", tweenData, "oncompletetarget", this.gameObject);
				
				iTween.MoveTo(starItemOnStarBox, movingTweenData);
				
				// Scale Hashtable
				iTween.ScaleTo(starItemOnStarBox, iTween.Hash("name", TweenMovingStars, "scale", new Vector3(2f, 2f, 2f), "time", time * 0.45f, "easeType", iTween.EaseType.linear));
				iTween.ScaleTo(starItemOnStarBox, iTween.Hash("name", TweenMovingStars, "scale", new Vector3(1.5f, 1.5f, 1.5f), 
				                                              "time", time * 0.55f, "easeType", iTween.EaseType.linear, "delay", 0.18f));
			}
		}
	}
	
	public void RevealCardPackage(CardPackController cardPack)
	{
		// Star effect on the card
		PlayStarEffectOnTheCardIEnumerator = PlayStarEffectOnTheCard(cardPack);
		StartCoroutine(PlayStarEffectOnTheCardIEnumerator);
	}
	
	private IEnumerator PlayStarEffectOnTheCard(CardPackController cardPack) {
		yield return new WaitForSeconds(2.9f);
		// Unlike the spawn paths, this looks the marker array up with ContainsKey, so a total with
		// no entry skips the z change but still plays the effects.
		if(cardPack.DestinationStars.ContainsKey(cardPack.TotalStarAmount)) {
			var stars = cardPack.DestinationStars[cardPack.TotalStarAmount];
			foreach (var item in stars)
			{
				if(item == null) continue;
				Vector3 newPosition = item.transform.localPosition;
				newPosition.z = 0.002f;
				item.transform.localPosition = newPosition;
			}
		}
		foreach (var item in cardPackageStarList)
		{
			if(item == null) continue;
			item.PlayStarRevealEffect();
		}
		// A new list replaces the old one, so the next package starts with no stars queued for
		// reveal.
		cardPackageStarList = new List<CardPackage_StarItem>();
	}
	
	public void DidRevealCardPackage(CardPackController cardPack)
	{
	}
	
	public void DidRevealExtraInformation(CardPackController cardPack, bool beginShowRecruitDisplay)
	{
	}
	
	public void DidRevealCardPackageImmediately(CardPackController cardPack)
	{
        if(cardPack.isRevealSuperStar == false) {
			return;
		}
		// In case of skipping 
		if(PlayStarEffectOnTheCardIEnumerator != null) {
			StopCoroutine(PlayStarEffectOnTheCardIEnumerator);
		}
		
		int totalStarAmount = cardPack.TotalStarAmount;
		
		// Just move star in this case
		if(totalStarAmount > 0 && totalStarAmount <= starBoxItems.Count) {
			// Destinations
			var destinations = cardPack.DestinationStars[totalStarAmount];
			for (int i = 0; i < destinations.Length; i++) {
				StarItemTweenData tweenData = new StarItemTweenData(starBoxItems[i], destinations[i].transform);
				// Spawn
				SpawnStarItemsOnCardPackage(tweenData);
			}
		}
	}
	
	private void SpawnStarItemsOnCardPackage(StarItemTweenData tweenData) {
		// The source slot is reset before the card-side star is created.
		tweenData.starItem.Reset();
		
		// Spawn
		GameObject starItemOnCardPack = Instantiate(StarItemOnCardPackagePrefab, Vector3.zero, Quaternion.identity) as GameObject;
		starItemOnCardPack.transform.SetParent(tweenData.destination);
		// star image
		starItemOnCardPack.transform.GetChild(0).GetComponent<Image>().sprite = CurrentStarSprite;
		
		RectTransform rect = starItemOnCardPack.GetComponent<RectTransform>();
		// Local position, rotation and a 0.25 scale are set after parenting, so the star sits
		// exactly on the destination marker.
		rect.localPosition = Vector3.zero;		// Fix position
		rect.localRotation = Quaternion.Euler(Vector3.zero);
		rect.localScale = new Vector3(0.25f, 0.25f, 0.25f);
		
		CardPackage_StarItem cardPackageStarItem = starItemOnCardPack.GetComponent<CardPackage_StarItem>();
		// The spark is made a child of the star's StarEffectContainer, offset 0.008 on x and
		// turned 180° about y. It is left inactive and handed to StarRevealEffect, and the item is
		// queued for PlayStarEffectOnTheCard.
		GameObject sparkEffect = Instantiate(CurrentStarEffectPrefab) as GameObject;
		sparkEffect.transform.SetParent(cardPackageStarItem.StarEffectContainer.transform);
		sparkEffect.transform.localPosition = new Vector3(0.008f, 0f, 0f);
		sparkEffect.transform.localScale = new Vector3(1f, 1f, 1f);
		sparkEffect.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
		
		// By default: disable this effect
		sparkEffect.SetActive(false);
		cardPackageStarItem.StarRevealEffect = sparkEffect;
		cardPackageStarList.Add(cardPackageStarItem);
	}
}

/// <summary>
/// Carries a slot and its target through iTween's oncompleteparams, which passes a single object.
/// </summary>
class StarItemTweenData {
	public StarBoxItem starItem;
	public Transform destination;
	
	public StarItemTweenData(StarBoxItem starItem, Transform destination) {
		this.starItem = starItem;
		this.destination = destination;
	}
}
