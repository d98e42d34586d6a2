/*
 * Runs the reveal of a multi-pull. Populate splits the reward entries into cards shown one at a
 * time and bonus or currency items shown afterwards, registers both lists with the gacha sequence
 * controller, and spawns a card box. When the box reports it opened, DidOpenCardBox builds a
 * five-point path beside the tray and turns each card into a sequence item that holds an index
 * into that path. The item at the centre point is handed to the single-gacha controller. That
 * controller's reveal callback counts the revealed items and either slides every item one point
 * along the path or, once the count reaches the total, shows the Next button. Skip and Next both
 * tear down the spawned objects through Reset before moving on to the result or bonus screen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Observes the card box and each opened card package, turning their callbacks into the next step
/// of the reveal.
/// </summary>
public class OpenMultipleGachaController : Singleton<OpenMultipleGachaController>, CardBoxObserver, ICardPackageObserver
{
	#region Constants
	/// <summary>
	/// Totals from one up to one below this open a box at once with forceOpen; totals of this or
	/// more first wait for the scroll bar to load.
	/// </summary>
	const int CARD_PACKAGES_PER_BOX = 10;
	#endregion

	#region Serialize Fields
	[SerializeField] public Animator ContainerAnimator;
	[SerializeField] private GameObject CardBoxSpawnPoint;
	[SerializeField] private GameObject CardBoxPrefab;
	[SerializeField] private GameObject CardPackagePrefab;
	[SerializeField] private GameObject ButtonNext;
	[SerializeField] private UITweenController ButtonNext_Show;
	[SerializeField] private UITweenController ButtonNext_Hide;
	[SerializeField] private GameObject ButtonSkip;
	[SerializeField] private UITweenController ButtonSkip_Show;
	[SerializeField] private UITweenController ButtonSkip_Hide;
	[SerializeField] private GameObject RemainingCardAmountView;
	[SerializeField] private UnityEngine.UI.Text RemainingCardAmountLabel;
	[SerializeField] private AudioClip CardStampOnScreenSound;
	#endregion

	#region Gacha Status Captured Data
	GachaEventStatus GachaEventStatus;
	OpenGachaMode GachaMode;
	#endregion

	#region Move Points
	/// <summary>
	/// Filled by GenerateTweenPath; each sequence item's SequenceIndex indexes this list, and an
	/// index past its end means the package gets destroyed.
	/// </summary>
	List<MovePoint> MovePoints = new List<MovePoint>();
	#endregion

	#region Reward Items
	/// <summary>
	/// Counts wrestler entries only, not bonus items; the reveal ends when
	/// CurrentRevealedItemAmount equals it exactly.
	/// </summary>
	int TotalRewardItemAmount;
	public int CurrentRevealedItemAmount
	{
		get { return mCurrentRevealedItemAmount; }
		// Setting the count also refreshes the label with total minus value, e.g. a total of 10
		// and a value of 3 shows x7.
		set {
			mCurrentRevealedItemAmount = value;
			int remainer = TotalRewardItemAmount - value;
			UpdateRemainingAmountText(remainer);
		}
	}
	int mCurrentRevealedItemAmount;

	List<RewardItem> CurrentRewardItems = new List<RewardItem>();

	void UpdateRemainingAmountText(int remainingValue)
	{
		if (RemainingCardAmountView.activeSelf)
		{
			// The label never shows zero or a negative number: with 10 of 10 revealed it reads x1.
			if (remainingValue <= 0) {
				remainingValue = 1;
			}
			RemainingCardAmountLabel.text = "x" + remainingValue;
		}
	}
	#endregion

	#region Open Card
	bool CanMoveNext;

	CardPackageSequenceItem CurrentSequenceItem
	{
		get { return mCurrentSequenceItem; }
		// Assigning a non-null item at once builds its card package and subscribes to it;
		// assigning null only clears the field.
		set {
			mCurrentSequenceItem = value;
			if (value != null)
				ActiveOpenCardPackage(value);
		}
	}

	List<CardPackageSequenceItem> CardPackageSequence = new List<CardPackageSequenceItem>();
	CardPackageSequenceItem mCurrentSequenceItem;
	#endregion

	#region CardPackageSingleGamcha
	bool CanSkipMultipleGacha = false;

	/// <summary>
	/// Holds the pending DoMoveNext so that a new reveal stops the earlier wait and only one
	/// advance is ever scheduled.
	/// </summary>
	IEnumerator MoveNextNumerator = null;

	/// <summary>
	/// These card-package callbacks need no action here; DidRevealExtraInformation is the one this
	/// class reacts to.
	/// </summary>
	public void OnCardPackageIdle(CardPackController cardPack)
	{
	}

	public void DidLoadCardPackageData(CardPackController cardPack)
	{
	}

	public void DidChangeTheAmountOfActivedStars(CardPackController cardPack)
	{
	}

	public void DidChangeTheAmountOfTaps(CardPackController cardPack)
	{
	}

	public void WillRevealCardPackage(CardPackController cardPack)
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
		// The skip button hides while the recruit display shows and returns on the next call; the
		// call that starts the display counts nothing.
		ButtonSkip.SetActive(!beginShowRecruitDisplay);
		if (beginShowRecruitDisplay)
		{
			return;
		}
		CanSkipMultipleGacha = true;

		// Adds the package's TotalItemAmount, so a package worth several items raises the count by
		// more than one.
		CurrentRevealedItemAmount += cardPack.CurrentRewardItem.TotalItemAmount;

		if (CurrentRevealedItemAmount == TotalRewardItemAmount)
		{
			ButtonSkip.SetActive(false);
			OnFinalRevealRewardItem();
		}
		else
		{
			// Start Move Next
			if (MoveNextNumerator != null)
				StopCoroutine(MoveNextNumerator);
				
			MoveNextNumerator = DoMoveNext();
			StartCoroutine(MoveNextNumerator);
		}
	}

	public void DidRevealCardPackageImmediately (CardPackController cardPack)
	{
	}

	IEnumerator DoMoveNext()
	{
		yield return new WaitForSeconds(0.4f);

		// Advances only while the spawn point holds exactly one child; after Reset has destroyed
		// the children, the wait ends with no move.
		if (CardBoxSpawnPoint.transform.childCount == 1)
		{
			Singleton<OpenSingleGachaController>.Instance.DisableOnlyCardPackageEffect();
			MoveNext();
		}
	}
	#endregion

	private void OnFinalRevealRewardItem()
	{
		StartCoroutine(DoShowNextButton());
	}

	List<RewardEntry> BonusItems = new List<RewardEntry>();

	List<RewardEntry> WrestlerRewardEntries = new List<RewardEntry>();

	public void Populate(GachaEventStatus gachaEventStatus, List<RewardEntry> rewardEntries, OpenGachaMode openGachaMode)
	{
		RemainingCardAmountView.SetActive(true);
		GachaMode = openGachaMode;
		// Cards to reveal are entries that are neither bonus nor currency; the opposite filter
		// below puts every other entry into BonusItems.
		WrestlerRewardEntries = rewardEntries.Where(rewardItem => rewardItem.isBonusItem == false && rewardItem.ItemRewarded.ItemType != InventoryItemType.Currency).ToList();
		CurrentRewardItems = Singleton<PlayerInfoScript>.Instance.GetRewardItemsFromRewardEntries(WrestlerRewardEntries);
		BonusItems = rewardEntries.Where(rewardItem => rewardItem.isBonusItem == true || rewardItem.ItemRewarded.ItemType == InventoryItemType.Currency).ToList();
		TotalRewardItemAmount = WrestlerRewardEntries.Count;
		// Goes through the setter, so the label made visible above now reads x followed by the
		// total.
		CurrentRevealedItemAmount = 0;

		// Collect both wrestlers and the saleable items into reward item collection
		Singleton<GachaSequenceController>.Instance.mRewardItems.AddRange(CurrentRewardItems);
		List<RewardItem> saleableBonusItems = Singleton<PlayerInfoScript>.Instance.GetRewardItemsFromRewardEntries(BonusItems);
		Singleton<GachaSequenceController>.Instance.mRewardItems.AddRange(saleableBonusItems);

		GachaEventStatus = gachaEventStatus;
		StartCardBoxSequence(CurrentRewardItems);
	}

	private void StartCardBoxSequence(List<RewardItem> rewardItems)
	{
		Reset();
		ContainerAnimator.enabled = true;
		// The strip of the gacha's possible rewards loads now; a box of ten waits for it.
		Singleton<TopScrollBarController>.Instance.Populate(GachaEventStatus.Event.WeightTable.AllPossibleRewards.ToList());
		
		// A total of 3 spawns a forced-open box right here, a total of 10 goes through
		// SpawnTheCardBox, and a total of 0 spawns no box.
		if (TotalRewardItemAmount >= 1 && TotalRewardItemAmount < CARD_PACKAGES_PER_BOX)
		{
			var cardBoxGameObject = Instantiate (CardBoxPrefab, Vector3.zero, Quaternion.identity);
			cardBoxGameObject.transform.SetParent (CardBoxSpawnPoint.transform);
			cardBoxGameObject.transform.localPosition = Vector3.zero;
			cardBoxGameObject.GetComponent<CardBoxController> ().forceOpen = true;
		}
		else if (TotalRewardItemAmount >= CARD_PACKAGES_PER_BOX)
		{
			StartCoroutine(SpawnTheCardBox());
		}
	}

	IEnumerator SpawnTheCardBox()
	{
		yield return new WaitForSeconds (0.5f);
		yield return new WaitForEndOfFrame ();
		// Holds the spawn until the top scroll bar reports its load as done, with fixed delays
		// before and after.
		yield return new WaitUntil(()=> { bool isDone = true; return (Singleton<TopScrollBarController>.Instance.isLoadDone == isDone);});
		yield return new WaitForSeconds (0.25f);
		GameObject cardBoxGameObject = Instantiate (CardBoxPrefab, Vector3.zero, Quaternion.identity);
		cardBoxGameObject.transform.SetParent (CardBoxSpawnPoint.transform);
		cardBoxGameObject.transform.localPosition = Vector3.zero;
	}

	IEnumerator DoShowSkipButton()
	{
		ButtonSkip.SetActive(true);
		ButtonSkip_Show.Play();
		yield return null;
	}

	IEnumerator DoShowNextButton()
	{
		// Hides skip only if it is showing, then brings in Next 0.3 seconds later and releases the
		// input lock.
		if (ButtonSkip.activeSelf)
		{
			ButtonSkip_Hide.Play();
		}

		yield return new WaitForSeconds(0.3f);
		ButtonNext.SetActive(true);
		ButtonNext_Show.Play();
		InputLock.Unlock();
	}

	public void OnClickSkip()
	{
		// With the animator off, the camera-shake methods below skip their Play calls.
		ContainerAnimator.enabled = false;
		if (ButtonSkip.activeSelf)
		{
			ButtonSkip_Hide.Play();
		}
		Reset();
		Singleton<GachaSequenceController>.Instance.ShowGachaResultScreen();
	}

	public void OnClickNext()
	{
		Reset();

		if (BonusItems.Count > 0)
		{
			// The bonus screen opens from the fade's callback, which runs Reset again before
			// handing BonusItems over.
			Singleton<ScreenFadeController>.Instance.HideBlackFade(new global::EventDelegate.Callback(StartShowBonusView), false);
		}
		else
		{
			Singleton<GachaSequenceController>.Instance.ShowGachaResultScreen();
		}
	}

	void Reset()
	{
		// Destroying the spawn point's children removes the spawned box, which also leaves a
		// pending DoMoveNext with a child count other than one.
		CardBoxSpawnPoint.transform.DestroyAllChildren();
		Singleton<OpenSingleGachaController>.Instance.DisableSingleGacha();
		ButtonSkip.SetActive(false);
		ButtonNext.SetActive(false);
	}

	void StartShowBonusView()
	{
		Reset();
		Singleton<GachaSequenceController>.Instance.ShowGachaBonusItemsScreen(BonusItems);
	}

	#region Animation CardBox
	public void TheBoxReachTheBase()
	{
		ShakingCameraOnBoxDropToBottom();
	}

	public void StartOpenCardBox()
	{
		ContainerAnimator.Play("GachaBox_open_camera", -1, 0);
	}

	public void FinalCardDidStampOnScreen()
	{
		ShakingCameraOnActiveCard();
	}

	void ShakingCameraOnBoxDropToBottom()
	{
		// Shakes play only while the animator is enabled, so they stay silent after a skip until
		// something enables it again.
		if (ContainerAnimator.enabled)
			ContainerAnimator.Play("GachaBox_Drop_Camera_anim", 0, 0);
	}

	void ShakingCameraOnActiveCard()
	{
		if (ContainerAnimator.enabled)
			ContainerAnimator.Play("Camera_Shake_ActiveCard", 0, 0);
	}
	#endregion

	public void DidOpenCardBox(GameObject cardTray, GameObject centerCard, GameObject rightCard, bool forceOpen)
	{
		if (forceOpen) {
			ContainerAnimator.enabled = true;
			// A forced box starts the open-camera state at normalized time 6, past the clip's end,
			// instead of at 0 as StartOpenCardBox does.
			ContainerAnimator.Play ("GachaBox_open_camera", -1, 6);
		}
		StartCoroutine (DoShowSkipButton ());
		// Only the centre and right tray cards stay visible; they become the first two sequence
		// items, and the right card is the template for the rest.
		foreach (Transform card in cardTray.transform) {
			if (card.name == centerCard.name || card.name == rightCard.name) {
				continue;
			}
			card.gameObject.SetActive (false);
		}

		Vector3 rightPoint = rightCard.transform.localPosition;
		Vector3 centerPoint = centerCard.transform.localPosition;

		// The right card also serves as the prefab for the path points: GenerateTweenPath clones
		// it and strips each clone's children.
		MovePoints = GenerateTweenPath (cardTray, rightCard, rightPoint, centerPoint);
		CardPackageSequence = GenerateCardPackagesToReveal (CurrentRewardItems, MovePoints, centerCard, rightCard);
		// Opens the centre card's package through the CurrentSequenceItem setter.
		CurrentSequenceItem = CardPackageSequence.First ();
	}

	void MoveNext()
	{
		Singleton<TopScrollBarController>.Instance.ShowScrollBar();
		foreach (CardPackageSequenceItem sequenceItem in CardPackageSequence)
		{
			// Every item moves one point along the path: with five points, items at 2, 1, 0 and -1
			// move to 3, 2, 1 and 0, so the former right card reaches CENTER and a waiting clone
			// enters point 0.
			sequenceItem.SequenceIndex = sequenceItem.SequenceIndex + 1;
			if (sequenceItem.SequenceIndex >= 0 & sequenceItem.SequenceIndex < MovePoints.Count)
			{
				MovePoint movePoint = MovePoints [sequenceItem.SequenceIndex];
				
				iTween.MoveTo (sequenceItem.PackageHolder, iTween.Hash ("position",
					movePoint.PointObject.transform.position, "easetype",
					iTween.EaseType.easeOutSine, "time", 0.3f));

				Vector3 bigEffectValue = new Vector3(1f,1f,1f);
				Vector3 normalScaleValue = new Vector3(0.33f,0.33f,0.33f);

				// Only an arrival at CENTER gets the pop. It scales up by 1, then to the starting
				// scale plus 0.33, both worked out from the scale at call time, and the second
				// tween's completion activates that item.
				if (movePoint.PointType == MovePointType.CENTER)
				{
					iTween.ScaleTo(sequenceItem.PackageHolder, iTween.Hash("scale", sequenceItem.PackageHolder.transform.localScale + bigEffectValue, "easetype",
						iTween.EaseType.spring, "time", 0.15, "delay", 0.25f));
					
					iTween.ScaleTo(sequenceItem.PackageHolder, iTween.Hash("scale", sequenceItem.PackageHolder.transform.localScale + normalScaleValue, "easetype",
						iTween.EaseType.spring, "oncomplete", "OnTweenCardPackageComplete", "oncompleteparams", sequenceItem,
						"oncompletetarget", this.gameObject, "time", 0.075f, "delay", 0.39f));
				}
				
				if (movePoint.PointType == MovePointType.RIGHT) 
				{
				}

			} else if (sequenceItem.SequenceIndex >= MovePoints.Count)
			{
				// Items pushed past the last point are destroyed; items still at negative indices
				// stay where they were spawned.
				Destroy(sequenceItem.PackageHolder);
			}
		}
	}

	private void OnTweenCardPackageComplete(CardPackageSequenceItem sequenceItem)
	{
		StartCoroutine(DoActiveCurrentSequenseItem(sequenceItem));
	}

	IEnumerator DoActiveCurrentSequenseItem(CardPackageSequenceItem sequenceItem)
	{
		// Re-enables the animator so the shake can play, then waits 0.5 seconds before the setter
		// opens the package.
		ContainerAnimator.enabled = true;
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(CardStampOnScreenSound, false);
		ShakingCameraOnActiveCard();
		yield return new WaitForSeconds(0.5f);
		CurrentSequenceItem = sequenceItem;
	}

	void ActiveOpenCardPackage(CardPackageSequenceItem sequenceItem)
	{
		InputLock.Unlock();

		// A holder destroyed by MoveNext compares equal to null in Unity, so nothing is populated
		// for it.
		if (sequenceItem.PackageHolder != null)
		{
			sequenceItem.PackageHolder.transform.DestroyAllChildren();
		}
		else
		{
			return;
		}
		GameObject CardPackagePlaceHolder = sequenceItem.PackageHolder;

		// A shuffled copy of every possible reward goes to the single-gacha controller along with
		// the item's actual reward.
		List<RewardEntry> allRewardList = this.GachaEventStatus.Event.WeightTable.AllPossibleRewards.ToList();
		allRewardList.Shuffle();

		Singleton<OpenSingleGachaController>.Instance.Populate(allRewardList, sequenceItem.RewardItem, CardPackagePlaceHolder, new Vector3(0, 0, 0), GachaMode);

		// Subscribing routes that package's callbacks, including DidRevealExtraInformation, back
		// to this class.
		Singleton<OpenSingleGachaController>.Instance.CurrentCardPackageController.Subscribe(this);
	}

	List<MovePoint> GenerateTweenPath(GameObject movePointParent, GameObject movePointPrefab, Vector3 rightPoint, Vector3 centerPoint, int maxPoint = 5)
	{
		List<MovePoint> movePoints = new List<MovePoint>();
		// Points sit at rightPoint.x + (i - 1) * distance, with the LEFT point pushed 0.7 of a
		// distance further; e.g. right x 0 and distance 2 give x -2, 0, 2, 5.4 and 6.
		float distance = Mathf.Abs(centerPoint.x - rightPoint.x);
		Vector3 startPosition = new Vector3(rightPoint.x - distance, rightPoint.y, rightPoint.z);
		// With the default five points the centre is index 2, RIGHT is 1, LEFT is 3, and indices 0
		// and 4 stay NORMAL.
		int centerPosition = maxPoint / 2;

		for (int index = 0; index < maxPoint; index++) {
			
			Vector3 movePosition = new Vector3(startPosition.x + (index * distance), startPosition.y, startPosition.z);
			
			// Each point is a clone of the given card with its children stripped, so only its
			// transform marks the position.
			var movePointObject = Instantiate (movePointPrefab, Vector3.zero, Quaternion.identity);
			movePointObject.transform.SetParent (movePointParent.transform);
			movePointObject.transform.DestroyAllChildren();
			movePointObject.transform.localPosition = movePosition;
			movePointObject.transform.localScale = movePointPrefab.transform.localScale;
			movePointObject.transform.localRotation = movePointPrefab.transform.localRotation;
			MovePointType pointType = MovePointType.NORMAL;
			if (centerPosition == index)
			{
				pointType = MovePointType.CENTER;
			}
			
			if (centerPosition - 1 == index)
			{
				pointType = MovePointType.RIGHT;
			}
			
			if (centerPosition + 1 == index)
			{
				pointType = MovePointType.LEFT;
				movePointObject.transform.localPosition = new Vector3(startPosition.x + ((index + 0.7f) * distance), startPosition.y, startPosition.z);
			}
			
			MovePoint movePoint = new MovePoint(movePointObject, pointType);
			movePoints.Add(movePoint);
		}
		
		return movePoints;
	}

	List<CardPackageSequenceItem> GenerateCardPackagesToReveal(List<RewardItem> rewardItems, List<MovePoint> movePoints, GameObject centerCard, GameObject templateCard)
	{
		// The centre card starts at the CENTER point, the right card one index below it and each
		// further clone one lower, so with five points the indices run 2, 1, 0, -1, -2 and on.
		int centerMovePointIndex = movePoints.Count / 2;
		List<CardPackageSequenceItem> sequenceItems = new List<CardPackageSequenceItem>();
		
		CardPackageSequenceItem centerSequenceItem = new CardPackageSequenceItem(centerCard, rewardItems[0], centerMovePointIndex);
		sequenceItems.Add(centerSequenceItem);
		
		if (rewardItems.Count <= 1)
		{
			// With a single reward the right card is not needed and is destroyed.
			Destroy(templateCard);
			return sequenceItems;
		}
		
		CardPackageSequenceItem rightSequenceItem = new CardPackageSequenceItem(templateCard, rewardItems[1], centerMovePointIndex - 1);
		sequenceItems.Add(rightSequenceItem);
		
		int indexCounter = centerMovePointIndex - 2;
		for (int index = 2; index < rewardItems.Count; index++)
		{
			GameObject centerObject = Instantiate (templateCard, Vector3.zero, Quaternion.identity);
			centerObject.transform.SetParent (templateCard.transform.parent);
			// Clones wait at the first point's local position, at scale 1.2, until MoveNext raises
			// their index to zero or more.
			centerObject.transform.localPosition = movePoints.First().PointObject.transform.localPosition;
			centerObject.transform.localScale = new Vector3(1.2f,1.2f,1.2f);
			
			CardPackageSequenceItem sequenceItem = new CardPackageSequenceItem(centerObject, rewardItems[index], indexCounter);
			sequenceItems.Add(sequenceItem);
			
			indexCounter--;
		}
		
		return sequenceItems;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}

[System.Serializable]
public class CardPackageSequenceItem
{
	/// <summary>
	/// SequenceIndex indexes MovePoints; a negative value means the package is still waiting off
	/// the path.
	/// </summary>
	public CardPackageSequenceItem (GameObject packageHolder, RewardItem rewardItem, int sequenceIndex)
	{
		this.PackageHolder = packageHolder;
		this.RewardItem = rewardItem;
		this.SequenceIndex = sequenceIndex;
	}

	public GameObject PackageHolder { get; set; }

	public RewardItem RewardItem { get; set; }

	public int SequenceIndex { get; set; }
}

[System.Serializable]
public class MovePoint
{
	/// <summary>
	/// The point object's world position is the tween target, and the type decides whether an
	/// arrival there activates the package.
	/// </summary>
	public GameObject PointObject;
	public MovePointType PointType;
	public MovePoint(GameObject pointObject, MovePointType pointType)
	{
		this.PointObject = pointObject;
		this.PointType = pointType;
	}
}
