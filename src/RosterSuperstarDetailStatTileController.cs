using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One stat row of the superstar details: icon, title and value, an arrow with what the next
/// enhancement adds, and an info button when the row has details to show.
/// </summary>
public class RosterSuperstarDetailStatTileController : MonoBehaviour
{
	public Image Icon;
	public Text TitleText;
	public Text ValueText;
	public GameObject ArrowGroup;
	public Text DeltaText;
	public UITweenController ArrowTween;

	/// <summary>
	/// The info button; shown when the row has an info callback, which its click calls.
	/// </summary>
	public GameObject InfoButton;

	private Action mOnClickInfo;
	private bool mIsPercent;
	private Coroutine mAnimation;

	void Awake()
	{
		if (InfoButton != null)
		{
			Button button = InfoButton.GetComponent<Button>();
			if (button != null)
			{
				button.onClick.AddListener(OnClickInfo);
			}
		}
	}

	/// <summary>
	/// Shows the stat; a delta above 0 shows the arrow with "+delta". Percent values get a "%".
	/// </summary>
	public void Populate(Sprite icon, string title, int value, int delta, bool isPercent, Action onClickInfo = null)
	{
		StopAnimation();
		SetUp(icon, title, isPercent, onClickInfo);
		SetValue(value);
		ShowDelta(delta);
	}

	/// <summary>
	/// Shows the stat counting up (or down) from one value to another over duration seconds, with
	/// the arrow hidden; onDone is called when it ends.
	/// </summary>
	public void AnimateOriginalValue(Sprite icon, string title, int from, int to, bool isPercent, Action onClickInfo, float duration, Action onDone)
	{
		StopAnimation();
		SetUp(icon, title, isPercent, onClickInfo);
		ShowDelta(0);
		SetValue(from);
		mAnimation = StartCoroutine(AnimateValue(from, to, duration, onDone));
	}

	/// <summary>
	/// Shows the value and, for a delta above 0, plays the arrow tween with "+delta".
	/// </summary>
	public void PlayArrowTween(int value, int delta)
	{
		SetValue(value);
		ShowDelta(delta);
		if (delta > 0 && ArrowTween != null)
		{
			ArrowTween.Play();
		}
	}

	public void OnClickInfo()
	{
		if (mOnClickInfo != null)
		{
			mOnClickInfo();
		}
	}

	private IEnumerator AnimateValue(int from, int to, float duration, Action onDone)
	{
		float elapsed = 0f;
		while (elapsed < duration)
		{
			elapsed += Time.deltaTime;
			SetValue(Mathf.RoundToInt(Mathf.Lerp(from, to, Mathf.Clamp01(elapsed / duration))));
			yield return null;
		}
		SetValue(to);
		mAnimation = null;
		if (onDone != null)
		{
			onDone();
		}
	}

	private void StopAnimation()
	{
		if (mAnimation != null)
		{
			StopCoroutine(mAnimation);
			mAnimation = null;
		}
	}

	private void SetUp(Sprite icon, string title, bool isPercent, Action onClickInfo)
	{
		mIsPercent = isPercent;
		mOnClickInfo = onClickInfo;
		if (Icon != null)
		{
			Icon.sprite = icon;
		}
		if (TitleText != null)
		{
			TitleText.text = title;
		}
		if (InfoButton != null)
		{
			InfoButton.SetActive(onClickInfo != null);
		}
	}

	private void SetValue(int value)
	{
		if (ValueText != null)
		{
			ValueText.text = value.ToString() + (mIsPercent ? "%" : string.Empty);
		}
	}

	private void ShowDelta(int delta)
	{
		if (ArrowGroup != null)
		{
			ArrowGroup.SetActive(delta > 0);
		}
		if (DeltaText != null)
		{
			DeltaText.text = "+" + delta.ToString() + (mIsPercent ? "%" : string.Empty);
		}
	}
}
