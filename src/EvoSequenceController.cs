using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The front end's level-up and evolution presentation: a banner shown while the server works
/// on a level-up, evolution or fusion, and the enhance sequence played once it is done. It also
/// lends the poster art and the parent for the flying tokens and burning posters.
/// </summary>
public class EvoSequenceController : Singleton<EvoSequenceController>
{
	/// <summary>
	/// Parent of the tokens and posters that fly and burn during the sequence.
	/// </summary>
	public GameObject FlyingTokenParent;

	/// <summary>
	/// The poster art the burning posters are drawn with.
	/// </summary>
	public Sprite PosterSprite;

	[Header("Banner")]
	public GameObject LevelUpBanner;
	public Text BannerLabel;
	public UITweenController ShowBannerTween;
	public UITweenController HideBannerTween;

	[Header("Enhance sequence")]
	public UITweenController EnhanceTween;
	public AudioClip EnhanceSound;

	/// <summary>
	/// What the banner or sequence shows now; None when neither runs.
	/// </summary>
	public EvoSequenceMode CurrentEvoMode = EvoSequenceMode.None;

	/// <summary>
	/// Shows the banner for mode (its text is "!!EVO_BANNER_" and the mode's name).
	/// </summary>
	public void ShowLevelUpBanner(EvoSequenceMode mode)
	{
		CurrentEvoMode = mode;
		if (BannerLabel != null)
		{
			BannerLabel.text = LORNETIALocalization.Get("!!EVO_BANNER_" + mode.ToString().ToUpperInvariant());
		}
		if (LevelUpBanner != null)
		{
			LevelUpBanner.SetActive(true);
		}
		if (ShowBannerTween != null)
		{
			ShowBannerTween.Play();
		}
	}

	/// <summary>
	/// Hides the banner; onHidden runs once it is gone (at once without a hide tween).
	/// </summary>
	public void HideLevelUpBanner(Action onHidden)
	{
		EventDelegate.Callback done = delegate
		{
			if (LevelUpBanner != null)
			{
				LevelUpBanner.SetActive(false);
			}
			if (onHidden != null)
			{
				onHidden();
			}
		};
		if (HideBannerTween != null && HideBannerTween.isActiveAndEnabled)
		{
			HideBannerTween.PlayWithCallback(done);
		}
		else
		{
			done();
		}
	}

	/// <summary>
	/// Plays the enhance sequence after previous (the wrestler as it was before) was enhanced,
	/// evolved or fused; onFinished runs at its end, when CurrentEvoMode goes back to None.
	/// </summary>
	public void StartEvoEnhanceSequence(WrestlerItem previous, Action onFinished, EvoSequenceMode mode)
	{
		CurrentEvoMode = mode;
		StartCoroutine(EnhanceSequence(onFinished));
	}

	private IEnumerator EnhanceSequence(Action onFinished)
	{
		if (EnhanceSound != null)
		{
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(EnhanceSound);
		}
		yield return StartCoroutine(UITweenController.PlayAndWait(EnhanceTween));

		CurrentEvoMode = EvoSequenceMode.None;
		if (onFinished != null)
		{
			onFinished();
		}
	}
}
