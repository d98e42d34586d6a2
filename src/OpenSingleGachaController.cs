/*
 * Drives the opening of a single card pack. Populate resets the scene objects, spawns a pack
 * prefab under a spawn point, hands it the reward, and wires it to this controller and several
 * singleton observers. The pack then calls back through the ICardPackageObserver methods as it is
 * tapped and revealed. Those callbacks drive camera animations, tap sounds and, in STEP_UP_GACHA
 * mode, the skip and OK buttons. Skip reveals the pack at once under an input lock that
 * DisplayOKButton unlocks, and OK destroys the pack and returns to the loot sequence. Populate
 * must run first, because the callbacks read CurrentCardPackageController and GachaMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OpenSingleGachaController : Singleton<OpenSingleGachaController>, ICardPackageObserver
{
	#region Inspector
	[SerializeField]
	private Camera GachaCamera;

	[SerializeField]
	private Animator GachaCameraAnimator;

	[SerializeField]
	private GameObject CardPackageSpawnPoint;
	[SerializeField]
	private GameObject CardPackagePrefab;

	public CardPackController CurrentCardPackageController;

	[SerializeField]
	private GameObject TopScrollBar;

	[SerializeField]
	private GameObject CardPackageTappingArea;
	[SerializeField]
	private GameObject GuideText;

	[SerializeField]
	private GameObject BottomBar;
	[SerializeField]
	private GameObject ButtonSkip;
	[SerializeField]
	private UITweenController ButtonSkip_Show;
	[SerializeField]
	private UITweenController ButtonSkip_Hide;
	[SerializeField]
	private GameObject ButtonOK;
	[SerializeField]
	private UITweenController ButtonOK_Show;
	[SerializeField]
	private UITweenController ButtonOK_Hide;
	/// <summary>
	/// IsDataReady requires this list to be non-null and non-empty before a spawned pack is
	/// populated.
	/// </summary>
	private List<RewardEntry> AllPossibleRewardItems;
	private RewardItem CurrentRewardItem;

	[SerializeField]
	private GameObject RemainingCardAmountView;

	[SerializeField]
	private AudioClip CardPackageIdleSound;

	[SerializeField]
	private AudioClip TapOnScreen1Star;
	[SerializeField]
	private AudioClip TapOnScreen2Star;
	[SerializeField]
	private AudioClip TapOnScreen3Star;
	#endregion

	public OpenGachaMode GachaMode;
	public OpenSingleGachaControllerDelegate Delegate;

	/// <summary>
	/// Populate resets this to false, and DidRevealExtraInformation sets it to true.
	/// </summary>
	private bool CanSkipSingleGacha; // This variable used when GachaMode is STEP_UP_GACHA

	/// <summary>
	/// RevealCardPackage clears this once the pack starts revealing, and Populate sets it back to
	/// true.
	/// </summary>
	public bool IsGachaTapping = true;

	/// <summary>
	/// Gates SpawnCardPackage. If it is false, the pack is still instantiated but is never
	/// populated or subscribed, so no callbacks reach this controller.
	/// </summary>
	private bool IsDataReady { get { return CurrentRewardItem != null && AllPossibleRewardItems != null && AllPossibleRewardItems.Count > 0; } }

	/// <summary>
	/// The data is assigned before InitSingleGacha and SpawnCardPackage run, because
	/// SpawnCardPackage checks IsDataReady and passes CurrentRewardItem and GachaMode to the new
	/// pack.
	/// </summary>
	public void Populate(List<RewardEntry> allPossibleRewardItems, RewardItem rewardItem, GameObject spawnPoint, Vector3 cardPackageRotation, OpenGachaMode gachaMode)
	{
		if(gachaMode == OpenGachaMode.STEP_UP_GACHA)
		{
			// Hide this component
			RemainingCardAmountView.SetActive(false);
		}

		CurrentCardPackageController = null;
		AllPossibleRewardItems = allPossibleRewardItems;
		CurrentRewardItem = rewardItem;

		GachaMode = gachaMode;

		InitSingleGacha();

		Singleton<StarBoxViewController>.Instance.Populate();

		// A null spawnPoint falls back to CardPackageSpawnPoint. InitSingleGacha and
		// DisableSingleGacha clear children only under CardPackageSpawnPoint.
		GameObject MySpawnPoint = (spawnPoint != null) ? spawnPoint : CardPackageSpawnPoint;
		CurrentCardPackageController = SpawnCardPackage(MySpawnPoint, cardPackageRotation);
		
		// Turned back on here because RevealCardPackage and DidRevealExtraInformation switch the
		// animator off.
		GachaCameraAnimator.enabled = true;

		if(this.GachaMode == OpenGachaMode.STEP_UP_GACHA)
		{
			CanSkipSingleGacha = false;
		}

		IsGachaTapping = true;
	}
	private void Update()
	{
	}

	public void OnButtonOKClick()
	{
		// Destroys the pack and hides the single-gacha UI before control goes back to the gacha
		// sequence.
		DisableSingleGacha();
		Singleton<GachaSequenceController>.Instance.BackToLoot();
	}
	public void OnButtonSkipClick()
	{
		// The lock is released by InputLock.Unlock in DisplayOKButton, which
		// DidRevealExtraInformation starts in STEP_UP_GACHA mode when no recruit display follows.
		InputLock.Lock();

		CurrentCardPackageController.RevealCardPackageImmediately();

		// Hide gacha click area and guide text
		if(Singleton<GachaClickArea>.HasInstance)
		{
			Singleton<GachaClickArea>.Instance.gameObject.SetActive(false);
		}
		if (Singleton<GuideTextController>.HasInstance)
		{
			Singleton<GuideTextController>.Instance.gameObject.SetActive(false);
		}

		if(this.GachaMode == OpenGachaMode.STEP_UP_GACHA)
		{
			ButtonSkip.SetActive(false);
		}
	}

	#region ICardPackageObserver
	public void OnCardPackageIdle(CardPackController cardPack)
	{
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(CardPackageIdleSound, false);
		// Restarts the idle clip on layer 0 from normalized time 0.
		GachaCameraAnimator.Play("Cardpack_Camera_idleanim", 0,0f);
	}
	public void DidLoadCardPackageData(CardPackController cardPack)
	{
		DoShowSkipButton(cardPack);
	}
	public void DidChangeTheAmountOfActivedStars(CardPackController cardPack)
	{
	}
	public void DidChangeTheAmountOfTaps(CardPackController cardPack)
	{
		// Shake Camera
		if (cardPack.CurrentTaps>=1)
		{
			if(cardPack.CurrentReavealStarAmount<= 1)
			{
				GachaCameraAnimator.Play("Cardpack_Camera_shake_anim1",0,0f);
			}
			else if(cardPack.CurrentReavealStarAmount<= 2)
			{
				GachaCameraAnimator.Play("Cardpack_Camera_shake_anim2",0,0f);
			}
			else if(cardPack.CurrentReavealStarAmount<= 3)
			{
				GachaCameraAnimator.Play("Cardpack_Camera_shake_anim3",0,0f);
			}
		}

		// Play Sound
		if(cardPack.CurrentReavealStarAmount <= 1)
		{
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(TapOnScreen1Star,false);
		}
		else if(cardPack.CurrentReavealStarAmount <= 2)
		{
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(TapOnScreen2Star,false);
		}
		else
		{
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(TapOnScreen3Star,false);
		}
	}
	public void WillRevealCardPackage(CardPackController cardPack)
	{
	}
	public void RevealCardPackage(CardPackController cardPack)
	{
		IsGachaTapping = false;

		// Only rewards that allow the recruit animation can keep the camera animator running; all
		// others switch it off at once.
		if(cardPack.CurrentRewardItem.CanShowRecruitSuperStarAnimation)
		{
			string cameraAnimationName = string.Empty;

			// The default label shares case 1, so any count other than 2 or 3 (for example 0 or 4)
			// gets an empty name, and the animator is disabled below.
			switch(cardPack.TotalStarAmount)
			{
			default:
			case 1:
				cameraAnimationName = string.Empty;
				break;
			case 2:
				cameraAnimationName = "Cardpack_Camera_crackfull_anim";
				break;
			case 3:
				cameraAnimationName = "Cardpack_reveal3_camera_anim";
				break;
			}

			// Nothing plays if an earlier step already disabled the animator.
			if(GachaCameraAnimator.enabled)
			{
				if(cameraAnimationName.Length > 0)
				{
					GachaCameraAnimator.Play(cameraAnimationName, 0,0f);
				}
				else
				{
					GachaCameraAnimator.enabled = false;
				}
			}
		}
		else
		{
			GachaCameraAnimator.enabled = false;
		}

		// Once the reveal starts, skipping is no longer offered.
		if(this.GachaMode == OpenGachaMode.STEP_UP_GACHA)
		{
			if(ButtonSkip.activeSelf)
			{
				ButtonSkip.SetActive(false);
			}
		}

	}
	public void DidRevealCardPackage(CardPackController cardPack)
	{
	}

	/// <summary>
	/// When beginShowRecruitDisplay is true, a recruit display follows. In that case the click area
	/// is hidden, the OK button is not shown and the pack stays subscribed to the click area.
	/// </summary>
	public void DidRevealExtraInformation(CardPackController cardPack, bool beginShowRecruitDisplay)
	{
		GachaCameraAnimator.enabled = false;

		if(this.GachaMode == OpenGachaMode.STEP_UP_GACHA)
		{
			CanSkipSingleGacha = true;

			if(ButtonSkip.activeSelf)
			{
				ButtonSkip.SetActive(false);
			}

			if (!beginShowRecruitDisplay)
			{
				StartCoroutine(DisplayOKButton());
			}
		}

		// The gacha camera is enabled again only for a newly revealed superstar with no recruit
		// display.
		if (CurrentCardPackageController.IsRevealNewSuperStar && !beginShowRecruitDisplay)
		{
			GachaCamera.enabled = true;
		}

		if (Singleton<GachaClickArea>.HasInstance)
		{
			Singleton<GachaClickArea>.Instance.gameObject.SetActive(!beginShowRecruitDisplay);
		}

		if (!beginShowRecruitDisplay)
		{
			// Stops click-area input from reaching this pack once it is fully revealed.
			Singleton<GachaClickArea>.Instance.UnSubscribe(cardPack);
		}
	}

	public void DidRevealCardPackageImmediately(CardPackController cardPack)
	{
		// Jumps the camera animation to its end, then places the camera at a fixed local pose
		// rotated 180 degrees around Y.
		GachaCameraAnimator.FinishCurrentPlayingAnimation();
		GachaCamera.gameObject.transform.localPosition = new Vector3(0f,0.61f,1.902f);
		GachaCamera.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0f,180f,0f));
	}
	#endregion

	private void HideCamera()
	{
		GachaCamera.enabled = false;
	}

	public void DisableOnlyCardPackageEffect()
	{
		CurrentCardPackageController.DisableOnlyCardPackageEffect();
	}

	/// <summary>
	/// The unlock runs as soon as the coroutine starts. In STEP_UP_GACHA mode it then plays the OK
	/// show tween and notifies Delegate if one is set, and it finishes after one frame.
	/// </summary>
	private IEnumerator DisplayOKButton()
	{
		InputLock.Unlock();

		if (this.GachaMode == OpenGachaMode.STEP_UP_GACHA)
		{
			ButtonOK_Show.Play();
			if (Delegate != null)
			{
				Delegate.OnShowOKButton();
			}
		}
		yield return null;
	}

	/// <summary>
	/// Leaves the spawn point active but empty. Destroy is deferred to the end of the frame, so the
	/// old pack objects still exist for the rest of this frame.
	/// </summary>
	public void DisableSingleGacha()
	{
		CardPackageSpawnPoint.SetActive(true);
		foreach (Transform itemTransform in CardPackageSpawnPoint.transform)
		{
			Destroy(itemTransform.gameObject);
		}

		CardPackageTappingArea.SetActive(false);
		GuideText.SetActive(false);
		BottomBar.SetActive(false);
	}
		

    /// <summary>
    /// Clears any earlier pack under the default spawn point and shows the tapping area, the top
    /// bar and the guide text. Both bottom buttons start inactive.
    /// </summary>
    private void InitSingleGacha()
    {
        CardPackageSpawnPoint.SetActive(true);
        foreach (Transform itemTransform in CardPackageSpawnPoint.transform)
        {
			Destroy(itemTransform.gameObject);
        }

        CardPackageTappingArea.SetActive(true);
		TopScrollBar.SetActive(true);
        GuideText.SetActive(true);

		InitBottomButtons();
    }

	private void InitBottomButtons()
	{
		BottomBar.SetActive(true);
		ButtonSkip.SetActive(false);
		ButtonOK.SetActive(false);
	}

	private void DoShowSkipButton(CardPackController cardPackage)
	{
		if(this.GachaMode == OpenGachaMode.STEP_UP_GACHA)
		{
			StartCoroutine(ShowSkipButton(cardPackage));
		}
	}

	/// <summary>
	/// Waits 1.4 seconds after the pack data loads, then shows skip only if the superstar has not
	/// been revealed yet.
	/// </summary>
	private IEnumerator ShowSkipButton(CardPackController cardPackage)
	{
		yield return new WaitForSeconds(1.4f);
		if(!cardPackage.IsDoneRevealSuperStar)
		{
			ButtonSkip_Show.Play();
		}
		yield return null;
	}


    /// <summary>
    /// Instantiates at the spawn point's world position, then parents the pack and applies the
    /// rotation as a local rotation. It returns the component even when the pack was not populated,
    /// and a prefab without CardPackController yields null.
    /// </summary>
    private CardPackController SpawnCardPackage(GameObject spawnPoint, Vector3 roration)
    {
		
		GameObject CardPackageGameObject = Instantiate(CardPackagePrefab, spawnPoint.transform.position, Quaternion.identity) as GameObject;
			
		CardPackageGameObject.transform.SetParent(spawnPoint.transform);
		CardPackageGameObject.transform.localRotation = Quaternion.Euler(roration);

		CardPackController cardPackage = CardPackageGameObject.GetComponent<CardPackController>();
        if (cardPackage != null && IsDataReady)
        {
			cardPackage.Populate(CurrentRewardItem, GachaMode);

			// Each subscriber receives the pack's callbacks, and this controller is registered
			// first.
			cardPackage.Subscribe(this);

			Singleton<GachaClickArea>.Instance.Subscribe(cardPackage);
			cardPackage.Subscribe(Singleton<TopScrollBarController>.Instance);
			cardPackage.Subscribe(Singleton<StarBoxViewController>.Instance);
			cardPackage.timeOutDelegate = Singleton<GuideTextController>.Instance;
        }

        return cardPackage;
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
