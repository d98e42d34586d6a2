using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hint over a card pack that waits for the player's taps. The pack (CardPackController)
/// clears it when it is set up and at each tap, and shows it when no tap has come for a while:
/// "tap to open" before the first tap, "keep tapping" after it, "tap to reveal" once the superstar
/// is being revealed. The texts are localization keys. Root (which holds the hint) and GuideText,
/// left empty, are made as children.
/// </summary>
public class GuideTextController : Singleton<GuideTextController>, ITimeOutDelegate
{
	public GameObject Root;
	public Text GuideText;
	public UITweenController ShowTween;
	public UITweenController HideTween;

	public string TapToOpenKey = "!!GACHA_GUIDE_TAP_TO_OPEN";
	public string KeepTappingKey = "!!GACHA_GUIDE_KEEP_TAPPING";
	public string TapToRevealKey = "!!GACHA_GUIDE_TAP_TO_REVEAL";

	private bool mShown;

	protected override void Awake()
	{
		base.Awake();
		if (Root == null)
		{
			Root = new GameObject("Root", typeof(RectTransform));
			Root.transform.SetParent(transform, false);
		}
		if (GuideText == null)
		{
			GameObject text = new GameObject("GuideText", typeof(RectTransform));
			text.transform.SetParent(Root.transform, false);
			GuideText = text.AddComponent<Text>();
		}
		Root.SetActive(false);
	}

	/// <summary>
	/// A new pack: the hint is cleared at once.
	/// </summary>
	public void InitGuideText()
	{
		mShown = false;
		if (ShowTween != null)
		{
			ShowTween.StopAndReset();
		}
		Root.SetActive(false);
	}

	public void OnShowGuideText(bool firstTime, bool isRevealSuperStar)
	{
		// The gacha turns the whole hint off when it skips to the end; it stays off.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		string key = isRevealSuperStar ? TapToRevealKey : (firstTime ? TapToOpenKey : KeepTappingKey);
		if (GuideText != null)
		{
			GuideText.text = LORNETIALocalization.Get(key);
		}
		Root.SetActive(true);
		if (!mShown && ShowTween != null)
		{
			ShowTween.Play();
		}
		mShown = true;
	}

	public void OnHideGuideText()
	{
		if (!mShown)
		{
			return;
		}
		mShown = false;
		if (HideTween != null && gameObject.activeInHierarchy)
		{
			HideTween.PlayWithCallback(HideRoot);
		}
		else
		{
			HideRoot();
		}
	}

	/// <summary>
	/// Deactivates Root when the hint is still hidden (a show may have come during the hide).
	/// </summary>
	private void HideRoot()
	{
		if (!mShown)
		{
			Root.SetActive(false);
		}
	}
}
