using System;
using UnityEngine;

/// <summary>
/// The interface over the recruit presentation (part of the recruit scene that
/// WrestlerRecruitSceneLoader makes): the recruited wrestler's name and title, and the continue and
/// skip buttons. Continue ends the presentation with completeCallback, skip with skipCallback,
/// both set by whoever started it (they stay until replaced).
/// </summary>
public class WrestlerRecruitDisplayController : MonoBehaviour
{
	private static WrestlerRecruitDisplayController s_Instance;

	/// <summary>
	/// Runs when the player continues past the presentation.
	/// </summary>
	public Action completeCallback;

	/// <summary>
	/// Runs when the player skips the presentation.
	/// </summary>
	public Action skipCallback;

	public GameObject displayRoot;

	public LORNETIAText nameText;

	public LORNETIAText titleText;

	private Action m_OnFinished;

	/// <summary>
	/// The display of the recruit scene, making the scene when it is not there yet (a bare display
	/// when there is no scene to make).
	/// </summary>
	public static WrestlerRecruitDisplayController Instance
	{
		get
		{
			if (s_Instance == null)
			{
				WrestlerRecruitSequenceController sequence = WrestlerRecruitSequenceController.Instance;
				s_Instance = sequence.GetComponentInChildren<WrestlerRecruitDisplayController>(true);
				if (s_Instance == null)
				{
					s_Instance = sequence.gameObject.AddComponent<WrestlerRecruitDisplayController>();
				}
			}
			return s_Instance;
		}
	}

	/// <summary>
	/// Whether a display is there, without making one.
	/// </summary>
	public static bool HasInstance
	{
		get { return s_Instance != null; }
	}

	private void Awake()
	{
		if (s_Instance == null)
		{
			s_Instance = this;
		}
	}

	private void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}

	/// <summary>
	/// Shows the wrestler; onFinished runs when the player continues or skips, before the
	/// caller's callback.
	/// </summary>
	public void Show(WrestlerData wrestler, Action onFinished)
	{
		m_OnFinished = onFinished;
		if (nameText != null)
		{
			nameText.text = wrestler != null ? wrestler.Name : string.Empty;
		}
		if (titleText != null)
		{
			titleText.text = wrestler != null ? wrestler.Title : string.Empty;
		}
		if (displayRoot != null)
		{
			displayRoot.SetActive(true);
		}
	}

	public void OnClickContinue()
	{
		Finish(completeCallback);
	}

	public void OnClickSkip()
	{
		Finish(skipCallback);
	}

	private void Finish(Action callback)
	{
		if (displayRoot != null)
		{
			displayRoot.SetActive(false);
		}
		Action onFinished = m_OnFinished;
		m_OnFinished = null;
		if (onFinished != null)
		{
			onFinished();
		}
		if (callback != null)
		{
			callback();
		}
	}
}
