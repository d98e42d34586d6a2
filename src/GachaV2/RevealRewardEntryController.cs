/*
 * Drives the reveal animation of one gacha reward slot that holds a main item and an optional
 * extra item. Populate reads a RewardItem, works out the training points each entry shows, loads
 * images and sprites, and picks a reveal mode from which entries exist and which are duplicates.
 * Play then runs the sequence for that mode, chaining stamp tweens, a training-point count and an
 * iTween path move of the extra item through callbacks. It ends by invoking the caller's callback
 * after an optional delay. ForceEnd makes each step jump to its end state, and Reset detaches
 * pending handlers and coroutines so the slot can be populated and played again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

namespace GachaV2
{
	public class RevealRewardEntryController : MonoBehaviour 
	{
		/// <summary>
		/// Set only by Populate, and only when a main entry exists; Play reads it to choose the
		/// sequence.
		/// </summary>
		RevealRewardEntryMode revealMode;
		[SerializeField]
		List<GameObject> AllElementsNeedToActive = new List<GameObject>();
		public RewardEntry mRewardEntry;

		[SerializeField] RectTransform RectTransform;

		// Main Reward Entry
		[SerializeField]
		Image mainRewardItemImage;
		[SerializeField]
		Image mainRewardIcon;
		[SerializeField]
		Image mainRewadBackground;
		// Extra Reward Entry
		[SerializeField]
		Image extraRewardItemImage;
		[SerializeField]
		Image extraRewardIcon;
		[SerializeField]
		Image extraRewardBackground;
		[SerializeField]
		Sprite TPIcon;
		[SerializeField]
		Sprite TPBackground;
		[SerializeField]
		Sprite GearIcon;
		[SerializeField]
		Sprite PremiumGearIcon;
		[SerializeField]
		Sprite GearBackground;
		[SerializeField]
		GameObject ExtraRewardItemEffect;

		[SerializeField]
		Text MainRecruitedText;

		[SerializeField]
		private List<GameObject> ExtraRewardItemPath;

		/// <summary>
		/// World positions of the path points in list order, rebuilt on every read so the tween
		/// follows wherever the points currently sit in the layout; each point must carry a
		/// RectTransform.
		/// </summary>
		List<Vector3> ExtraRewardItemTweenPath
		{
			get
			{
				List<Vector3> WorldPositions = new List<Vector3>();
				foreach(var pointGameObject in ExtraRewardItemPath)
				{
					WorldPositions.Add(pointGameObject.GetComponent<RectTransform>().position);
				}
				return WorldPositions;
			}
		}

		[SerializeField]
		UITweenController MainItemDuplicatedStamp_Show;
		[SerializeField]
		UITweenController MainItemDuplicatedStampTP_Show;
		[SerializeField]
		UITweenController MainItemNewItemStamp_Show;

		[SerializeField]
		UITweenController ExtraItemDuplicatedStamp_Show;
		[SerializeField]
		UITweenController ExtraItemDuplicatedStampTP_Show;
		[SerializeField]
		UITweenController PlusIcon_Show;

		[SerializeField]
		Text MainItemTrainingPointText;
		[SerializeField]
		Text ExtraItemTrainingPointText;

		/// <summary>
		/// Duration of the extra item's path move; TweenExtraItemByPath sets it to 0.5, or to 0
		/// when ForceEnd, and OnTweenFinished reads it for its waits.
		/// </summary>
		float totalTweenDuration = 0.5f;
		/// <summary>
		/// Amount shown as "+N" for the main entry; Populate assigns it only for Poster and Skin
		/// items, so for other types it keeps whatever value it already held.
		/// </summary>
		int MainItemTrainingPoint;
		int ExtraItemTrainingPoint;

		[SerializeField]
		AudioClip StampSound;

		[SerializeField]
		AudioClip CountingTPSound;

		[SerializeField]
		AudioClip CountingTPSoundEnd;

		[SerializeField]
		AudioClip ExtraGearCardSound;

		/// <summary>
		/// Parameterless callback type used for every continuation in the reveal chains.
		/// </summary>
		public delegate void RewardEntryRevealCallback();

		RewardEntry mMainRewardEntry;
		RewardEntry mExtraRewardEntry;

		bool mIsDuplicatedMainRewardEntry;
		bool mIsDuplicatedExtraRewardEntry;

		/// <summary>
		/// When true, each reveal step jumps its tweens to the end and calls its continuation at
		/// once instead of waiting for animations.
		/// </summary>
		bool ForceEnd;

		/// <summary>
		/// The caller's callback; it is read only when the delayed coroutine finishes, so clearing
		/// it in Reset suppresses a pending notification.
		/// </summary>
		RewardEntryRevealCallback currentCompletedCallback = null;
		/// <summary>
		/// Kept so Reset can stop the delayed completion coroutine before it fires.
		/// </summary>
		IEnumerator currentCompletedIEnumerator = null;
		/// <summary>
		/// Completion passed down every reveal chain; calling it starts the delayed coroutine that
		/// ends with the caller's callback.
		/// </summary>
		RewardEntryRevealCallback onCompletedWithDelegate;

		/// <summary>
		/// Must run before Play. Caches both entries and their duplicate flags, computes training
		/// points, loads item images, picks the reveal mode and sets icon sprites; a missing entry
		/// has its item image disabled instead.
		/// </summary>
		public void Populate(RewardItem rewardItem)
		{
			ForceEnd = false;
			mMainRewardEntry = rewardItem.MainRewardEntry;
			mExtraRewardEntry = rewardItem.ExtraRewardEntry;
			mIsDuplicatedMainRewardEntry = rewardItem.IsDuplicatedMainRewardEntry;
			mIsDuplicatedExtraRewardEntry = rewardItem.IsDuplicatedExtraRewardEntry;

			// Training Point Container
			if (mMainRewardEntry != null)
			{
				switch (mMainRewardEntry.ItemRewarded.ItemType)
				{
					case InventoryItemType.Poster:
						MainItemTrainingPoint = mMainRewardEntry.ItemRewarded.Poster.TrainingPoint;
						break;
					case InventoryItemType.Skin:
						// A Skin counts as 1 point unless it converted into another item, in which
						// case that item's Amount is shown; for example, a conversion into 5 units
						// shows +5.
						MainItemTrainingPoint = mMainRewardEntry.ConvertedToItem == null ? 1 : mMainRewardEntry.ConvertedToItem.Amount;
						break;
				}
			}
			if (mExtraRewardEntry != null)
			{
				switch (mExtraRewardEntry.ItemRewarded.ItemType)
				{
					case InventoryItemType.Poster:
						ExtraItemTrainingPoint = mExtraRewardEntry.ItemRewarded.Poster.TrainingPoint;
						break;
					case InventoryItemType.Skin:
						ExtraItemTrainingPoint = mExtraRewardEntry.ConvertedToItem == null ? 1 : mExtraRewardEntry.ConvertedToItem.Amount;
						break;
				}
			}

			// RewardEntry Images
			if (mMainRewardEntry != null)
			{
				mMainRewardEntry.LoadItemTextureToImage(mainRewardItemImage);
			}
			if (mExtraRewardEntry != null)
			{
				mExtraRewardEntry.LoadItemTextureToImage(extraRewardItemImage);
			}

			// Reveal Mode
			if (mMainRewardEntry != null && mExtraRewardEntry == null)
			{
				if (!mIsDuplicatedMainRewardEntry)
				{
					revealMode = RevealRewardEntryMode.NEW_SINGLE_ONLY;
				}
				else
				{
					revealMode = RevealRewardEntryMode.DUPLICATED_SINGLE_ONLY;
				}
			}
			if (mMainRewardEntry != null && mExtraRewardEntry != null)
			{
				// The four duplicate-flag combinations exclude one another, so exactly one
				// assignment applies.
				if (!mIsDuplicatedMainRewardEntry && !mIsDuplicatedExtraRewardEntry)
					revealMode = RevealRewardEntryMode.NEW_SUPER_STAR_NEW_GEAR_GACHA;
				if (!mIsDuplicatedMainRewardEntry && mIsDuplicatedExtraRewardEntry)
					revealMode = RevealRewardEntryMode.NEW_SUPER_STAR_DUPLICATED_GEAR_GACHA;
				if (mIsDuplicatedMainRewardEntry && !mIsDuplicatedExtraRewardEntry)
					revealMode = RevealRewardEntryMode.DUPLICATED_SUPER_STAR_NEW_GEAR_GACHA;
				if (mIsDuplicatedMainRewardEntry && mIsDuplicatedExtraRewardEntry)
					revealMode = RevealRewardEntryMode.DUPLICATED_SUPER_STAR_DUPLICATED_GEAR_GACHA;
			}

			// mainRewardItem & extrarRewardItem UI
			if (mMainRewardEntry != null)
			{
				UpdateRewardEntryUI(mMainRewardEntry, mainRewardIcon, mainRewadBackground);
			}
			else
			{
				mainRewardItemImage.enabled = false;
			}
			if (mExtraRewardEntry != null)
			{
				UpdateRewardEntryUI(mExtraRewardEntry, extraRewardIcon, extraRewardBackground);
			}
			else
			{
				extraRewardItemImage.enabled = false;
			}
		}

		/// <summary>
		/// Skins get the gear icon and background; Posters get the training-point icon and
		/// background only when their WrestlerID is non-empty; any other case leaves the Images'
		/// current sprites in place.
		/// </summary>
		void UpdateRewardEntryUI(RewardEntry rewardEntry, Image Icon, Image Background)
		{
			switch (rewardEntry.ItemRewarded.ItemType)
			{
				case InventoryItemType.Skin:
					Icon.sprite = GearIcon;
					Background.sprite = GearBackground;
					break;
				case InventoryItemType.Poster:
					if (rewardEntry.ItemRewarded.Poster.WrestlerID.Length > 0)
					{
						Icon.sprite = TPIcon;
						Background.sprite = TPBackground;
					}
					break;
			}
		}

		/// <summary>
		/// Call before replaying or repopulating: each Play adds new OnFinished handlers and may
		/// start iTweens, so without this cleanup handlers from an earlier play would fire again
		/// alongside the new ones.
		/// </summary>
		public void Reset()
		{
			#region Reset Animation callbacks
			currentCompletedCallback = null;
			if (currentCompletedIEnumerator != null)
			{
				StopCoroutine(currentCompletedIEnumerator);
			}
			// RemoveAll with a non-null predicate clears every registered handler on the stamp
			// tween.
			MainItemNewItemStamp_Show.OnFinished.RemoveAll(item => item != null);
			MainItemDuplicatedStamp_Show.OnFinished.RemoveAll(item => item != null);
			MainItemDuplicatedStampTP_Show.OnFinished.RemoveAll(item => item != null);

			ExtraItemDuplicatedStamp_Show.OnFinished.RemoveAll(item => item != null);
			ExtraItemDuplicatedStampTP_Show.OnFinished.RemoveAll(item => item != null);
			// iTween.Stop is called only while the extra image is active in its own right.
			if (extraRewardItemImage != null && extraRewardItemImage.gameObject != null && extraRewardItemImage.gameObject.activeSelf)
			{
				iTween.Stop(extraRewardItemImage.gameObject);
			}
			onCompletedWithDelegate = null;
			#endregion
		}

		/// <summary>
		/// The completion chain is built first so every path, including the early return, finishes
		/// the same way: the delayed coroutine waits delay seconds and then calls onCompleted.
		/// forceEnd is stored for all steps of this play.
		/// </summary>
		public void Play(RewardEntryRevealCallback onCompleted = null, float delay = 0f, bool forceEnd = false)
		{
			ForceEnd = forceEnd;
			currentCompletedCallback = onCompleted;
			// The coroutine object is created here but only started once the reveal chain reaches
			// its end.
			currentCompletedIEnumerator = DidCompletedRevealRewardEntry(delay);
			onCompletedWithDelegate = delegate {
				StartCoroutine(currentCompletedIEnumerator);
			};

			// With no main entry there is nothing to animate, so completion starts straight away.
			if (mMainRewardEntry == null)
			{
				onCompletedWithDelegate();
				return;
			}

			switch (revealMode)
			{
				case RevealRewardEntryMode.NEW_SINGLE_ONLY:
					PlayNewMainItemOnly(onCompletedWithDelegate);
					break;
				case RevealRewardEntryMode.DUPLICATED_SINGLE_ONLY:
					PlayDuplicateMainItem(onCompletedWithDelegate);
					break;
				case RevealRewardEntryMode.NEW_SUPER_STAR_DUPLICATED_GEAR_GACHA:
					PlayNewMainItemDuplicatedExtraItem(onCompletedWithDelegate);
					break;
				case RevealRewardEntryMode.NEW_SUPER_STAR_NEW_GEAR_GACHA:
					PlayNewMainItemAndNewExtraItem(onCompletedWithDelegate);
					break;
				case RevealRewardEntryMode.DUPLICATED_SUPER_STAR_DUPLICATED_GEAR_GACHA:
					PlayDuplicatedMainItemAndDuplicatedExtraItem(onCompletedWithDelegate);
					break;
				case RevealRewardEntryMode.DUPLICATED_SUPER_STAR_NEW_GEAR_GACHA:
					PlayDuplicatedMainItemAndNewExtraItem(onCompletedWithDelegate);
					break;
			}
		}

		/// <summary>
		/// Waits delay seconds, then calls whichever callback is stored at that moment.
		/// </summary>
		IEnumerator DidCompletedRevealRewardEntry(float delay = 0f)
		{
			yield return new WaitForSeconds(delay);
			if (currentCompletedCallback != null)
			{
				currentCompletedCallback();
			}
		}

		#region Reveal Mode methods
		/// <summary>
		/// Plays the new-item stamp only for a Poster that has a WrestlerToRecruit, finishing when
		/// the stamp tween ends; otherwise, or when ForceEnd, it completes without waiting.
		/// </summary>
		void PlayNewMainItemOnly(RewardEntryRevealCallback onCompleted = null)
		{
			if (!ForceEnd)
			{
				if (mMainRewardEntry.ItemRewarded.ItemType == InventoryItemType.Poster && mMainRewardEntry.ItemRewarded.Poster.WrestlerToRecruit != null)
				{
					MainItemNewItemStamp_Show.Play();
					LORNETIASoundPlayer.Instance.Play(StampSound);
					MainItemNewItemStamp_Show.OnFinished.Add(new EventDelegate(() =>
					{
						if (onCompleted != null)
						{
							onCompleted();
						}
					}));
				}
				else
				{
					if (onCompleted != null)
					{
						onCompleted();
					}
				}
			}
			else
			{
				if (mMainRewardEntry.ItemRewarded.ItemType == InventoryItemType.Poster && mMainRewardEntry.ItemRewarded.Poster.WrestlerToRecruit != null)
				{
					MainItemNewItemStamp_Show.ForceEnd();
				}
				if (onCompleted != null)
				{
					onCompleted();
				}
			}
		}

		/// <summary>
		/// Plays the duplicate stamp and its training-point stamp together; the stamp sound plays
		/// at the start and again when the first stamp finishes, and the training-point count
		/// starts once the second stamp finishes and then calls onCompleted.
		/// </summary>
		void PlayDuplicateMainItem(RewardEntryRevealCallback onCompleted = null)
		{
			if (!ForceEnd)
			{
				MainItemDuplicatedStamp_Show.Play();
				MainItemDuplicatedStampTP_Show.Play();
				LORNETIASoundPlayer.Instance.Play(StampSound);
				MainItemDuplicatedStamp_Show.OnFinished.Add(new EventDelegate(() =>
				{
					LORNETIASoundPlayer.Instance.Play(StampSound);
				}));
				MainItemDuplicatedStampTP_Show.OnFinished.Add(new EventDelegate(() =>
				{
					StartCoroutine(BG_StartCountingPoint(MainItemTrainingPointText, MainItemTrainingPoint, onCompleted));
				}));
			}
			else
			{
				// The text's scale tween is turned off so the text is not left animating when the
				// count is skipped.
				TweenScale tweenScaleOfText = MainItemTrainingPointText.GetComponent<TweenScale>();
				if (tweenScaleOfText != null)
				{
					tweenScaleOfText.enabled = false;
				}
				MainItemDuplicatedStamp_Show.ForceEnd();
				MainItemDuplicatedStampTP_Show.ForceEnd();
				MainItemTrainingPointText.text = string.Format("+{0}", MainItemTrainingPoint);

				if (onCompleted != null)
				{
					onCompleted();
				}
			}
		}

		/// <summary>
		/// The method name string is passed to iTween, which calls it on this GameObject when the
		/// move ends, handing it onCompleted.
		/// </summary>
		void PlayNewMainItemAndNewExtraItem(RewardEntryRevealCallback onCompleted = null)
		{
			// Show Extra Reward Item and moving it to Main reward by Bezier Curve using iTween's 'Path'
			TweenExtraItemByPath("PlayNewMainItemAndNewExtraItemOnCompleted", onCompleted);
		}

		void PlayNewMainItemAndNewExtraItemOnCompleted(RewardEntryRevealCallback onCompleted)
		{
			if (onCompleted != null)
			{
				onCompleted();
			}
		}

		void PlayNewMainItemDuplicatedExtraItem(RewardEntryRevealCallback onCompleted = null)
		{
			// Show Extra Reward Item and moving it to Main reward by Bezier Curve using iTween's 'Path'
			TweenExtraItemByPath("PlayNewMainItemDuplicatedExtraItemOnCompleted", onCompleted);
		}

		/// <summary>
		/// Reached through iTween's oncomplete after the extra item moves; stamps the extra entry
		/// as a duplicate and counts its training points before calling onCompleted.
		/// </summary>
		void PlayNewMainItemDuplicatedExtraItemOnCompleted(RewardEntryRevealCallback onCompleted)
		{
			if (!ForceEnd)
			{
				ExtraItemDuplicatedStamp_Show.Play();
				LORNETIASoundPlayer.Instance.Play(StampSound);
				ExtraItemDuplicatedStamp_Show.OnFinished.Add(new EventDelegate(() =>
				{
					LORNETIASoundPlayer.Instance.Play(StampSound);
				}));

				ExtraItemDuplicatedStampTP_Show.Play();
				ExtraItemDuplicatedStampTP_Show.OnFinished.Add(new EventDelegate(() =>
				{
					StartCoroutine(BG_StartCountingPoint(ExtraItemTrainingPointText, ExtraItemTrainingPoint, onCompleted));
				}));
			}
			else
			{
				ExtraItemDuplicatedStamp_Show.ForceEnd();
				ExtraItemDuplicatedStampTP_Show.ForceEnd();
				ExtraItemTrainingPointText.text = string.Format("+{0}", ExtraItemTrainingPoint);

				if (onCompleted != null)
				{
					onCompleted();
				}
			}
		}

		/// <summary>
		/// Sequence: main duplicate stamps, then the main training-point count, then the extra
		/// item's path move, then onCompleted. In the ForceEnd branch the move starts with no
		/// callback and zero duration, and onCompleted is called at once.
		/// </summary>
		void PlayDuplicatedMainItemAndNewExtraItem(RewardEntryRevealCallback onCompleted = null)
		{
			if (!ForceEnd)
			{
				RewardEntryRevealCallback StartCountingPointOnCompleted = delegate
				{
					TweenExtraItemByPath("PlayDuplicatedMainItemAndNewExtraItemOnTweenCompleted", onCompleted);
				};
				MainItemDuplicatedStamp_Show.Play();
				LORNETIASoundPlayer.Instance.Play(StampSound);
				MainItemDuplicatedStamp_Show.OnFinished.Add(new EventDelegate(() =>
				{
					LORNETIASoundPlayer.Instance.Play(StampSound);
				}));
				MainItemDuplicatedStampTP_Show.Play();
				MainItemDuplicatedStampTP_Show.OnFinished.Add(new EventDelegate(() =>
				{
					StartCoroutine(BG_StartCountingPoint(MainItemTrainingPointText, MainItemTrainingPoint, StartCountingPointOnCompleted));
				}));
			}
			else
			{
				MainItemDuplicatedStamp_Show.ForceEnd();
				MainItemDuplicatedStampTP_Show.ForceEnd();
				// Without a callback argument TweenExtraItemByPath registers no oncomplete, so the
				// named method is not invoked here.
				TweenExtraItemByPath("PlayDuplicatedMainItemAndNewExtraItemOnTweenCompleted");
				MainItemTrainingPointText.text = string.Format("+{0}", MainItemTrainingPoint);
				if (onCompleted != null)
				{
					onCompleted();
				}
			}
		}

		void PlayDuplicatedMainItemAndNewExtraItemOnTweenCompleted(RewardEntryRevealCallback onCompleted = null)
		{
			if (onCompleted != null)
			{
				onCompleted();
			}
		}


		/// <summary>
		/// Same chain as the duplicated-main, new-extra case, but the path move ends in the
		/// extra-item duplicate step, so both training-point counts run before onCompleted.
		/// </summary>
		void PlayDuplicatedMainItemAndDuplicatedExtraItem(RewardEntryRevealCallback onCompleted = null)
		{
			if (!ForceEnd)
			{
				RewardEntryRevealCallback StartCountingPointOnCompleted = delegate
				{
					TweenExtraItemByPath("PlayNewMainItemDuplicatedExtraItemOnCompleted", onCompleted);
				};
				MainItemDuplicatedStamp_Show.Play();
				LORNETIASoundPlayer.Instance.Play(StampSound);
				MainItemDuplicatedStamp_Show.OnFinished.Add(new EventDelegate(() =>
				{
					LORNETIASoundPlayer.Instance.Play(StampSound);
				}));
				MainItemDuplicatedStampTP_Show.Play();
				MainItemDuplicatedStampTP_Show.OnFinished.Add(new EventDelegate(() =>
				{
					StartCoroutine(BG_StartCountingPoint(MainItemTrainingPointText, MainItemTrainingPoint, StartCountingPointOnCompleted));
				}));
			}
			else
			{
				MainItemDuplicatedStamp_Show.ForceEnd();
				MainItemDuplicatedStampTP_Show.ForceEnd();
				ExtraItemDuplicatedStamp_Show.ForceEnd();
				ExtraItemDuplicatedStampTP_Show.ForceEnd();
				// No callback is passed, so the extra stamp step is not run again; its tweens were
				// already ended above.
				TweenExtraItemByPath("PlayNewMainItemDuplicatedExtraItemOnCompleted");
				MainItemTrainingPointText.text = string.Format("+{0}", MainItemTrainingPoint);
				ExtraItemTrainingPointText.text = string.Format("+{0}", ExtraItemTrainingPoint);
				if (onCompleted != null)
				{
					onCompleted();
				}
			}
		}
		#endregion

		#region TRAINING POINTS
		/// <summary>
		/// Sets targetText to "+trainingPoint" with the counting end sound and calls
		/// onfinishCounting before its first yield, so the continuation runs in the same frame as
		/// StartCoroutine. The target text must carry a TweenScale.
		/// </summary>
		IEnumerator BG_StartCountingPoint(Text targetText, int trainingPoint, RewardEntryRevealCallback onfinishCounting = null)
		{
			// Get tween Scale of changing text property
			var targetTweenScale = targetText.GetComponent<TweenScale>();
			targetTweenScale.enabled = true;

			// Calculating how many jumping point
			float totalShowingDuration = 0.6f;
			// Calculate showing times
			float showTimes = totalShowingDuration / targetTweenScale.duration;

			float deltaIndex = trainingPoint / showTimes;

			int jumpPoint = deltaIndex < 1 ? 3 : (int)deltaIndex;

			// Play sound
			LORNETIASoundPlayer.Instance.Play(CountingTPSoundEnd, false);

			// Set target text as ending
			targetText.text = "+" + trainingPoint;

			// Hide Tween
			targetTweenScale.enabled = false;

			if (onfinishCounting != null)
			{
				onfinishCounting();
			}

			yield return null;
		}

		#endregion

		/// <summary>
		/// Moves the extra item image along the path points with linear easing over
		/// totalTweenDuration while shrinking it in two scale tweens. oncomplete is registered only
		/// when onCompleted is non-null; iTween then looks up onCompletedTween by name on this
		/// GameObject, so renaming those handler methods breaks the chain without a compile error.
		/// </summary>
		void TweenExtraItemByPath(string onCompletedTween = "", RewardEntryRevealCallback onCompleted = null)
		{
			totalTweenDuration = !ForceEnd ? 0.5f : 0f;
			var iTweenHashValues = iTween.Hash("time", totalTweenDuration, "easeType", iTween.EaseType.linear, "path", ExtraRewardItemTweenPath.ToArray());
			if (onCompleted != null)
			{
				iTweenHashValues.Add("oncomplete", onCompletedTween);
				iTweenHashValues.Add("oncompleteparams", onCompleted);
				iTweenHashValues.Add("oncompletetarget", this.gameObject);
			}
			iTween.MoveTo(extraRewardItemImage.gameObject, iTweenHashValues);

			// The two scale tweens split the duration 60/40: with 0.5 s the first shrinks to 0.8
			// over 0.3 s, and the second starts after a 0.3 s delay and scales to (0.5, 0.45, 0.5)
			// over 0.2 s.
			var scaleDownTween = iTween.Hash("scale", new Vector3(0.8f, 0.8f, 0.8f), "time", totalTweenDuration * 0.6f, "easeType", iTween.EaseType.linear);
			iTween.ScaleTo(extraRewardItemImage.gameObject, scaleDownTween);

			// The onstart hook fires HandleOnMiddleTween when the second scale phase begins.
			var scaleOverTween = iTween.Hash("onstart", "HandleOnMiddleTween", "onstarttarget", this.gameObject, "scale", new Vector3(0.5f, 0.45f, 0.5f), "time", totalTweenDuration * 0.4f, "easeType", iTween.EaseType.linear, "delay", totalTweenDuration * 0.6f);
			iTween.ScaleTo(extraRewardItemImage.gameObject, scaleOverTween);

			StartCoroutine(OnTweenFinished());
		}

		/// <summary>
		/// Waits for the path move, then shows the extra item effect with its sound and the plus
		/// icon; the effect stays on for 1 s, or 0 s when the duration is zero.
		/// </summary>
		IEnumerator OnTweenFinished()
		{
			// The wait length is taken from totalTweenDuration when the coroutine starts; the
			// effect duration below reads the field again after this wait.
			yield return new WaitForSeconds(totalTweenDuration);
			// Play extra reward item icon effect
			ExtraRewardItemEffect.SetActive(true);
			LORNETIASoundPlayer.Instance.PlayOneShot(ExtraGearCardSound);
			// Play Tween show plus icon
			if (!ForceEnd)
			{
				PlusIcon_Show.Play();
			}
			else
			{
				PlusIcon_Show.ForceEnd();
			}
			float effectDuration = totalTweenDuration > 0 ? 1 : 0f;
			yield return new WaitForSeconds(effectDuration);
			ExtraRewardItemEffect.SetActive(false);
		}

		/// <summary>
		/// Reparents the extra image under the main image and raises its Canvas sortingOrder to 2
		/// for drawing order; the extra image must have a Canvas component.
		/// </summary>
		void HandleOnMiddleTween()
		{
			extraRewardItemImage.transform.SetParent(mainRewardItemImage.transform);
			extraRewardItemImage.GetComponent<Canvas>().sortingOrder = 2;
		}
	}
}
