/*
 * Runs the horizontally scrolling strip of possible rewards shown while a card package opens, and
 * relays star-count events to its cards as an ICardPackageObserver. Populate rebuilds the strip
 * from the reward list: it spawns one TopScrollBarItem per entry, subscribes each as an observer
 * and restarts the RunScrollbar coroutine. RunScrollbar keeps the cards in dictCard keyed by slot
 * index and rotates them one slot each tick. ItemSpeed, the pause between ticks, is ramped by tap
 * events. Reveal events stop the scrolling sound and replace the strip with localized text for the
 * reward's display tier.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TopScrollBarController : Singleton<TopScrollBarController>, ICardPackageObserver
{
	[SerializeField] private AudioClip CardScrollingSound;
	/// <summary>
	/// Both values are seconds between scroll ticks, so the smaller HIGH_SPEED scrolls faster.
	/// </summary>
	const float DEFAULT_NORMAL_SPEED = 0.375f;
	const float HIGH_SPEED = 0.05f;
	private float mItemSpacing = 20.0f;
	private int mCurrentStarAmount = 0;
	private bool isStop = false;
	private bool isPause = false;
	private Coroutine mScrollRoutine;
	public int count;
	public List<TopScrollBarItem> listCard = new List<TopScrollBarItem>();
	/// <summary>
	/// Maps slot index to the card now in that slot; RunScrollbar reads each card's ID to find its
	/// next slot, so keys and IDs have to agree.
	/// </summary>
	public Dictionary<int,TopScrollBarItem> dictCard = new Dictionary<int, TopScrollBarItem>();
	
	private List<RewardEntry> mAllPossibleRewardItems = new List<RewardEntry>();
	private List<ICardPackageObserver> starAmountObservers = new List<ICardPackageObserver>();
	
	// UI
	[SerializeField] private GameObject AwesomeTextGameObject;
	[SerializeField] public RectTransform BeginSpawnPoint;
	[SerializeField] public RectTransform EndSpawnPoint;
	[SerializeField] private RectTransform ItemContainerRectTransform;
	[SerializeField] private GameObject ItemPrefab;
	
	[SerializeField] private CanvasGroup TopScrollBarCanvasGroup;
	[SerializeField] private CanvasGroup ShadeImageCanvasGroup;
	
	// Tweens

	[SerializeField] private UITweenController AwesomeTween_Show;
	[SerializeField] private UITweenController AwesomeTween_Hide;
	
	public bool isLoaded = false;
	public bool isLoadDone = false;
	
	// Data
	private RewardItem CurrentRewardItem;
	
	// Get & Set
	
	public int CurrentStarAmount
	{
		get { return mCurrentStarAmount; }
		set { mCurrentStarAmount = value; }
	}
	
	public float ItemSpacing
	{
		get { return mItemSpacing; }
		set { mItemSpacing = value; }
	}
	
	/// <summary>
	/// Compacts dictCard after a tick: walking keys 0 to Count-1, it drops inactive cards and
	/// renumbers active ones in order, moving a card to a lower key when a gap precedes it. With
	/// keys 0, 1, 2 where card 1 is inactive, card 2 ends at key 1 with ID 1.
	/// </summary>
	private void ResetPosition ()
	{
		int count = -1;
		int listCount = dictCard.Count;
		if (listCount > 0)
		{
			for (int i = 0; i < listCount; i++)
			{
				if (dictCard.ContainsKey(i))
				{
					if(dictCard[i].gameObject.activeSelf == true)
					{
						count ++;
						if(count == i)
						{
							dictCard[i].ID = count;
						}
						else
						{
							dictCard[i].ID = count;
							dictCard.Add(count,dictCard[i]);
							dictCard.Remove(i);
						}	
					}
					else
					{
						dictCard.Remove(i);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Slot 0 sits at x = 439 and each higher slot is 112 further left, so slot 3 is at 439 - 336 =
	/// 103.
	/// </summary>
	private Vector3 GetPosByIndex(int index)
	{
		int pos1 = 439;
		int pos2 = 112;
		return new Vector3(pos1-(pos2*index),0f,0f);
	}
	
	public float ItemSpeed
	{
		get;set;
	}
	
	/// <summary>
	/// Falls back to the default key when there is no main reward, no poster or a tier outside the
	/// switch; the key goes through LORNETIALocalization.Get in every case.
	/// </summary>
	private string AwesomeTextByRarity 
	{ 
		get {  
			string key = "!!GACHA_RESULT_DEFAULT";
			if(CurrentRewardItem != null && CurrentRewardItem.MainRewardEntry != null)
			{
				var rarity = CurrentRewardItem.MainRewardEntry.ItemRewarded.WrestlerPoster;
				if(rarity != null)
				{
					switch(rarity.displayTier)
					{
						case DisplayTier.RARITY1:
							key = "!!GACHA_RESULT_RARITY1"; break;
						case DisplayTier.RARITY2:
							key = "!!GACHA_RESULT_RARITY2"; break;
						case DisplayTier.RARITY3:
							key = "!!GACHA_RESULT_RARITY3"; break;
						case DisplayTier.RARITY4:
							key = "!!GACHA_RESULT_RARITY4"; break;
						case DisplayTier.RARITY5:
							key = "!!GACHA_RESULT_RARITY5"; break;
						case DisplayTier.RARITY6:
							key = "!!GACHA_RESULT_RARITY6"; break;
						case DisplayTier.RARITY7:
							key = "!!GACHA_RESULT_RARITY7"; break;
						case DisplayTier.RARITYFEATURED:
							key = "!!GACHA_RESULT_RARITYFEATURED"; break;
					}
				}
			}
			return LORNETIALocalization.Get(key);
		}   
	}
	public void Populate(List<RewardEntry> allPossibleRewardItems)
	{
		// The stored reference is the caller's list, which the steps below edit in place, so
		// mAllPossibleRewardItems sees the grouped and padded contents.
		mAllPossibleRewardItems = allPossibleRewardItems;
		TopScrollBarCanvasGroup.alpha = 0f;
		
		// Group reward entry by rarity
		Dictionary<int, List<RewardEntry>> groupedRewardItems = new Dictionary<int, List<RewardEntry>>();
		foreach (var rewardItem in allPossibleRewardItems)
		{
			// Entries without a poster or recruitable wrestler are not grouped, so they stay in
			// the list unpadded.
			if(rewardItem.ItemRewarded == null || rewardItem.ItemRewarded.Poster == null || 
				rewardItem.ItemRewarded.Poster.WrestlerToRecruit == null) continue;
			
			int rarity = rewardItem.ItemRewarded.Rarity;
			if(!groupedRewardItems.ContainsKey(rarity))
			{
				groupedRewardItems.Add(rarity, new List<RewardEntry>());
			}
			groupedRewardItems[rarity].Add(rewardItem);
		}
		
		// At least 9 items per rarity
		int MinCardPerRarity = 9;
		foreach (var element in groupedRewardItems)
		{
			// Remove all items in the list
			for (int i = 0; i < element.Value.Count; i++)
			{
				// Grouped entries are taken out here and added back below once padded, so each
				// appears in the list as many times as in its group.
				allPossibleRewardItems.Remove(element.Value[i]);
			}
			
			// Add new item to reward entry
			for (int i = 0; i < element.Value.Count; i++)
			{
				// Padding appends repeats of the group's earliest entries; both break conditions
				// read the group's current size, which grows with each append.
				if(element.Value.Count >= MinCardPerRarity) break;
				if(i >= MinCardPerRarity - element.Value.Count) break;
				element.Value.Add(element.Value[i]);
			}
		}
		
		// Add all item to all reward entry again
		foreach (var element in groupedRewardItems)
		{
			for (int i = 0; i < element.Value.Count; i++)
			{
				allPossibleRewardItems.Add(element.Value[i]);
			}
		}
		
		// Shuffle all items in reward entry lists
		allPossibleRewardItems.Shuffle();
		
		ResetAllScrollBarData();
		// ResetAllScrollBarData has just emptied listCard, so new cards are spawned from the
		// edited list.
		if(listCard.Count < 1 )
		{
			// Generate first cards in creatures list
			for (int i = 0; i < allPossibleRewardItems.Count; i++) 
			{
				// Every card takes the begin point's size; GetNewSpawnPosition places it 112 to
				// the right of the rightmost active card already created.
				Vector2 size = BeginSpawnPoint.GetSize();
				Vector2 pos = GetNewSpawnPosition();
				GameObject obj = GenerateScrollItem(ItemContainerRectTransform.gameObject,ItemPrefab,size,pos);
				obj.name = i.ToString();
				
				TopScrollBarItem _Card = obj.GetComponent<TopScrollBarItem>();
				_Card.rootRunning = this;
				_Card.ID = i;
				_Card.RewardItemData = allPossibleRewardItems[i];
				// Observer subscribe
				Subscribe(_Card);
				listCard.Add(_Card);
			}
			StartCoroutine(IE_WaitUntilAllTextureLoaded(true));
		}
		else
		{
			StartCoroutine(IE_WaitUntilAllTextureLoaded(false));
		}
		// dictCard is filled in listCard order, so card i starts at slot i.
		for(int i = 0; i < listCard.Count; i++) dictCard.Add(i,listCard[i]);
		for(int i = 0; i < dictCard.Count; i++)
		{
			dictCard[i].gameObject.SetActive(true);
			dictCard[i].ShowCard();
		}
		

		// Any running scroll coroutine is stopped first, so only one loop rotates dictCard.
		if(mScrollRoutine != null) StopCoroutine(mScrollRoutine);
		mScrollRoutine = StartCoroutine(RunScrollbar());
	}
	
	private IEnumerator RunScrollbar()
	{
		TopScrollBarItem tempObject = null;
		isStop = false;
		isPause = false;
		// count is re-read after each tick because ResetPosition may drop inactive cards.
		count = dictCard.Count;
		while(isStop == false)
		{
			if(isPause == true)
			{
				
			}
			else
			{
				for(int i = 0; i < count; i++)
				{
					int num;
					// The card in slot 0 is placed one spot past the last slot and moved into the
					// last slot. Every other card moves one slot down and is written into
					// dictCard[ID-1]. With cards A, B, C, one tick leaves B, C, A.
					if(dictCard[i].ID == 0)
					{
						num = count - 1 ;
						dictCard[i].transform.localPosition = GetPosByIndex(count);
						tempObject = dictCard[i];
					}
					else
					{
						num = dictCard[i].ID-1;
						dictCard[num] = dictCard[i];
					}
					dictCard[i].MoveTo(num,GetPosByIndex(num));
				}
				dictCard[count-1] = tempObject;
				// ItemSpeed is read fresh each tick, so a ramp from UpdateItemsSpeed takes effect
				// at the next wait.
				yield return new WaitForSeconds(ItemSpeed);
				ResetPosition();
				count = dictCard.Count;
			}
		}
	}

	public void ResetShaderAlpha()
	{
		ShadeImageCanvasGroup.alpha = 0.8f;
	}
	
	private IEnumerator IE_WaitUntilAllTextureLoaded(bool isWait)
	{
		yield return new WaitForEndOfFrame();
		if(isWait)
		{
	
			// Only the last card's doneLoadingTexture is polled, every 0.1 s, before the shade
			// fades from 0.8 to 0 over 2.5 s.
			while(listCard[listCard.Count-1].doneLoadingTexture == false)
			{
				yield return new WaitForSeconds(0.1f);
			}
			StartCoroutine(IE_FadingCanvasGroup(ShadeImageCanvasGroup,0.8f, 0f, 2.5f));
		}
		// When isWait is false, isLoadDone is set without polling; in both cases the strip then
		// fades in over 2.5 s.
		isLoadDone = true;
		StartCoroutine(IE_FadingCanvasGroup(TopScrollBarCanvasGroup, 0f, 1f, 2.5f));
	}

	private IEnumerator IE_FadingCanvasGroup(CanvasGroup target, float alphaStart, float alphaFinish, float time)
	{
		float elapsedTime = 0f;
		target.alpha = alphaStart;
		while (elapsedTime < time)
		{
			// Lerping from the current alpha rather than alphaStart, with t = elapsed/time, makes
			// the change fastest at first; the loop ends after time seconds without writing
			// alphaFinish itself.
			target.alpha = Mathf.Lerp(target.alpha, alphaFinish, elapsedTime / time);
			elapsedTime += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
	}
	
	private void ResetAllScrollBarData()
	{
		UnityExtensions.DestroyAllChildren(ItemContainerRectTransform.gameObject.transform);
		// Cards are unsubscribed before listCard is replaced; observers subscribed by other code
		// stay.
		foreach (var card in listCard) starAmountObservers.Remove(card);
		listCard = new List<TopScrollBarItem>();
		dictCard = new Dictionary<int, TopScrollBarItem>();
		
		// The cast to UnityEngine.Object uses Unity's overloaded equality, so destroyed components
		// count as null and are pruned along with true nulls.
		var tempList = starAmountObservers.Where(item => item == null || (item is UnityEngine.Object && (UnityEngine.Object)item == null)).ToList();
		foreach (var item in tempList) {
			starAmountObservers.Remove(item);
		}
		tempList = null;
		
		ItemContainerRectTransform.gameObject.SetActive(true);
		if(AwesomeTextGameObject.activeSelf) {
			AwesomeTween_Hide.Play();
		}
		
		ItemSpeed = DEFAULT_NORMAL_SPEED;
	}
	
	/// <summary>
	/// Unlike ResetAllScrollBarData, this keeps the existing cards, rebuilding dictCard only from
	/// listCard order and restoring the default speed; it does not restart RunScrollbar.
	/// </summary>
	private void ResetScrollBarDataForEachSinglePullGacha() {
		ItemSpeed = DEFAULT_NORMAL_SPEED;
		
		dictCard = new Dictionary<int, TopScrollBarItem>();
		for(int i = 0; i < listCard.Count; i++) dictCard.Add(i,listCard[i]);
		for(int i = 0; i < dictCard.Count; i++)
		{
			dictCard[i].gameObject.SetActive(true);
			dictCard[i].ShowCard();
		}
	}
	
	private Vector2 GetNewSpawnPosition()
	{
		Vector3 pos = BeginSpawnPoint.localPosition;
		float maxValue = float.MinValue;
		TopScrollBarItem maxNode = null;
		
		foreach(TopScrollBarItem temp in listCard)
		{
			if(temp == null) continue;
			if(temp.gameObject.activeSelf)
			{
				if(temp.ItemRectTransform.localPosition.x > maxValue)
				{
					maxValue = temp.ItemRectTransform.localPosition.x;
					maxNode = temp;
				}
			}
		}
		if(maxNode != null)
		{
			RectTransform maxRect = maxNode.GetComponent<RectTransform>();
			// Spawns 112 to the right of the rightmost active card, never left of BeginSpawnPoint,
			// taking y from that card; with no active card the begin point is used.
			float cX = maxRect.localPosition.x + 112f;
			if(cX < pos.x)
				cX = pos.x;
			float cY = maxRect.localPosition.y;
			pos = new Vector2(cX,cY);
		}
		return pos;
	}
	
	private GameObject GenerateScrollItem(GameObject container, GameObject prefab, Vector2 size, Vector3 position)
	{
		GameObject obj = container.transform.InstantiateAsChild(prefab);
		RectTransform rect = obj.GetComponent<RectTransform>();
		rect.localPosition = position;
		rect.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
		rect.SetSize(size);
		return obj;
	}
	
	public void Subscribe(ICardPackageObserver observer) {
		starAmountObservers.Add(observer);
	}

	public void Unsubscribe(ICardPackageObserver observer) {
		starAmountObservers.Remove(observer);
	}
	
	// Star observer
	public void OnCardPackageIdle(CardPackController cardPack)
	{
		
	}
	
	public void DidLoadCardPackageData(CardPackController cardPack)
	{
		Singleton<LORNETIASoundPlayer>.Instance.PlayLoopSound(CardScrollingSound);
		CurrentRewardItem = cardPack.CurrentRewardItem;
		// Update object with poster data in case of missing poster from initial populating
		for (int i = 0; i < mAllPossibleRewardItems.Count; i++) {
			var rewardItem = mAllPossibleRewardItems[i];
			// Entries are matched by GetItemID, and a match's poster is copied onto the current
			// main reward, where AwesomeTextByRarity reads its display tier.
			if(rewardItem != null && rewardItem.ItemRewarded != null && CurrentRewardItem.MainRewardEntry != null && rewardItem.ItemRewarded.GetItemID() == CurrentRewardItem.MainRewardEntry.ItemRewarded.GetItemID()) {
				CurrentRewardItem.MainRewardEntry.ItemRewarded.WrestlerPoster = rewardItem.ItemRewarded.WrestlerPoster;
			}
		}
	}
	
	public void DidChangeTheAmountOfActivedStars(CardPackController cardPack)
	{
		foreach (ICardPackageObserver observer in starAmountObservers) {
			if(observer != null) {
				// StartCoroutine runs NotifyStarChange up to its first yield at once, so each
				// observer is called within this call.
				StartCoroutine(NotifyStarChange(observer, cardPack));
			}
		}
	}
	
	public void DidChangeTheAmountOfTaps(CardPackController cardPack)
	{
		// Any tap count above zero ramps toward 0.05 s per tick; zero ramps back to 0.375 s.
		if(cardPack.CurrentTaps > 0) {
			StartCoroutine(UpdateItemsSpeed(HIGH_SPEED));
		} else {
			StartCoroutine(UpdateItemsSpeed(DEFAULT_NORMAL_SPEED));
		}
	}
	
	// Increase item scrolling speed
	private IEnumerator UpdateItemsSpeed(float newSpeed) {
		// Moves 0.001 per frame, so going from 0.375 to 0.05 takes about 325 frames.
		while (Mathf.Abs(ItemSpeed - newSpeed) > 0.0001f) {
			if (ItemSpeed > newSpeed) {
				ItemSpeed -= 0.001f; 
			} else {
				ItemSpeed += 0.001f;
			}
			yield return new WaitForEndOfFrame();
		}
	}
	
	public void WillRevealCardPackage(CardPackController cardPack)
	{
		// Show awesome text
		ShowAwesomeText();
		Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(CardScrollingSound);
	}
	
	public void RevealCardPackage(CardPackController cardPack)
	{
		
	}
	
	public void DidRevealCardPackage(CardPackController cardPack)
	{
		
	}
	
	public void DidRevealExtraInformation(CardPackController cardPack, bool beginShowRecruitDisplay)
	{
		if(beginShowRecruitDisplay == false) {
			Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(CardScrollingSound);
			// Only when the recruit display is not starting does the strip stop its sound and
			// reset for another single pull.
			ResetScrollBarDataForEachSinglePullGacha();
		}
		
	}
	
	public void DidRevealCardPackageImmediately(CardPackController cardPack)
	{
		ShowAwesomeText();
	}
	
	private IEnumerator NotifyStarChange(ICardPackageObserver observer, CardPackController cardPack) {
		observer.DidChangeTheAmountOfActivedStars(cardPack);
		yield return null;
	}
	
	public void ShowAwesomeText() {
		StartCoroutine(DoShowAwesomeText());
	}
	
	private IEnumerator DoShowAwesomeText() {
		yield return new WaitForSeconds(0.2f);
		// After 0.2 s the cards are hidden and the show tween runs; the text is filled in only
		// when that tween calls back.
		ItemContainerRectTransform.gameObject.SetActive(false);
		AwesomeTween_Show.PlayWithCallback(AwesomeTweenFinished, true);
	}

	private void AwesomeTweenFinished()
	{
		// The label is the second child of AwesomeTextGameObject.
		Transform awT = AwesomeTextGameObject.transform.GetChild(1);
		if(awT != null)
			awT.GetComponent<Text>().text = AwesomeTextByRarity;
	}

	public void ShowScrollBar()
	{
		ItemContainerRectTransform.gameObject.SetActive(true);
		if(AwesomeTextGameObject.activeSelf) 
			AwesomeTween_Hide.Play();
		// Reactivates the listCard entries without touching dictCard or ItemSpeed.
		for(int i = 0; i < listCard.Count; i++)
		{
			listCard[i].gameObject.SetActive(true);
			listCard[i].ShowCard();
		}
	}
	
	public void HideScrollBar()
	{
		// Only the canvas alpha changes; the cards and the scroll coroutine keep running.
		TopScrollBarCanvasGroup.alpha = 0f;
	}
	
}
