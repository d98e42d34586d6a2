using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a group of tweens together: the UITweener components listed in Tweens, or, when the list
/// is left empty, those on this object. The tweens wait for Play (they are stopped on Awake), and a
/// play is finished once none of its run-once tweens is still running; then OnFinished and the
/// play's callbacks run. Looping tweens keep going until ForceEnd or StopAndReset.
/// </summary>
public class UITweenController : MonoBehaviour
{
	[SerializeField]
	private UITweener[] m_Tweens;

	/// <summary>
	/// Run each time a play finishes.
	/// </summary>
	public List<EventDelegate> OnFinished = new List<EventDelegate>();

	/// <summary>
	/// Objects a play shows: set active as it starts. (A panel whose open state is its own active
	/// state, such as the battle's pause menu.)
	/// </summary>
	[SerializeField]
	private GameObject[] m_ActivateOnPlay;

	/// <summary>
	/// Objects a play hides: set inactive once it has finished, before OnFinished runs.
	/// </summary>
	[SerializeField]
	private GameObject[] m_DeactivateOnFinish;

	private bool mPlaying;
	private bool mFinishing;
	private bool mFinishDeferred;
	private readonly List<EventDelegate.Callback> mCallbacks = new List<EventDelegate.Callback>();
	private readonly List<KeyValuePair<Action<object>, object>> mParamCallbacks = new List<KeyValuePair<Action<object>, object>>();

	public UITweener[] Tweens
	{
		get
		{
			if (m_Tweens == null || m_Tweens.Length == 0)
			{
				m_Tweens = GetComponents<UITweener>();
			}
			return m_Tweens;
		}
	}

	private void Awake()
	{
		if (mPlaying)
		{
			return;
		}
		foreach (UITweener tween in Tweens)
		{
			if (tween != null)
			{
				tween.enabled = false;
			}
		}
	}

	private void LateUpdate()
	{
		if (mFinishDeferred)
		{
			mFinishDeferred = false;
			CheckFinished();
		}
		else if (mPlaying)
		{
			CheckFinished();
		}
	}

	/// <summary>
	/// Plays every tween from its beginning.
	/// </summary>
	public void Play()
	{
		StartTweens(true);
	}

	/// <summary>
	/// Plays every tween from its beginning and calls back when the play has finished. The
	/// callbacks of a play that is restarted before it finished run when the new one finishes.
	/// playSounds also starts the AudioSources on this object.
	/// </summary>
	public void PlayWithCallback(EventDelegate.Callback callback, bool playSounds = true)
	{
		if (callback != null)
		{
			mCallbacks.Add(callback);
		}
		StartTweens(playSounds);
	}

	public void PlayWithCallbackAndParam(Action<object> callback, object param)
	{
		if (callback != null)
		{
			mParamCallbacks.Add(new KeyValuePair<Action<object>, object>(callback, param));
		}
		StartTweens(true);
	}

	/// <summary>
	/// True while a run-once tween is running (enabled on an active object).
	/// </summary>
	/// <summary>
	/// Plays the tween and waits until it has finished (or stopped); a missing tween ends at once.
	/// </summary>
	public static IEnumerator PlayAndWait(UITweenController tween)
	{
		if (tween == null)
		{
			yield break;
		}
		bool done = false;
		tween.PlayWithCallback(delegate { done = true; });
		while (!done && tween != null && tween.AnyTweenPlaying())
		{
			yield return null;
		}
	}

	public bool AnyTweenPlaying()
	{
		foreach (UITweener tween in Tweens)
		{
			if (tween != null && tween.style == UITweener.Style.Once && tween.isActiveAndEnabled)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Puts the run-once tweens at their end at once; a play under way finishes (its callbacks
	/// run). Looping tweens go on.
	/// </summary>
	public void End()
	{
		foreach (UITweener tween in Tweens)
		{
			if (tween != null && tween.style == UITweener.Style.Once)
			{
				EndTween(tween);
			}
		}
		CheckFinished();
	}

	/// <summary>
	/// Puts every tween, looping ones too, at its end at once, played or not; a play under way
	/// finishes (its callbacks run).
	/// </summary>
	public void ForceEnd()
	{
		foreach (UITweener tween in Tweens)
		{
			if (tween != null)
			{
				EndTween(tween);
			}
		}
		CheckFinished();
	}

	/// <summary>
	/// Sets every tween to its beginning; running ones start over.
	/// </summary>
	public void ResetToBeginning()
	{
		foreach (UITweener tween in Tweens)
		{
			if (tween != null)
			{
				tween.ResetToBeginning();
			}
		}
	}

	/// <summary>
	/// Stops every tween at its beginning; the play under way is dropped without its callbacks.
	/// </summary>
	public void StopAndReset()
	{
		mPlaying = false;
		mFinishDeferred = false;
		mCallbacks.Clear();
		mParamCallbacks.Clear();
		foreach (UITweener tween in Tweens)
		{
			if (tween != null)
			{
				tween.enabled = false;
				tween.ResetToBeginning();
			}
		}
	}

	private void StartTweens(bool playSounds)
	{
		mPlaying = true;
		SetActive(m_ActivateOnPlay, true);
		foreach (UITweener tween in Tweens)
		{
			if (tween != null)
			{
				EventDelegate.Add(tween.onFinished, OnTweenFinished);
				tween.ResetToBeginning();
				tween.PlayForward();
			}
		}
		if (playSounds)
		{
			foreach (AudioSource source in GetComponents<AudioSource>())
			{
				if (source.clip != null)
				{
					source.Play();
				}
			}
		}
		// A play finishes in a later update, as a running tween's does, so its caller's own state
		// is set before the callbacks run; on an object that gets no updates it finishes now.
		if (isActiveAndEnabled)
		{
			mFinishDeferred = true;
		}
		else
		{
			CheckFinished();
		}
	}

	private static void SetActive(GameObject[] objects, bool active)
	{
		if (objects == null)
		{
			return;
		}
		foreach (GameObject obj in objects)
		{
			if (obj != null)
			{
				obj.SetActive(active);
			}
		}
	}

	private static void EndTween(UITweener tween)
	{
		tween.enabled = false;
		tween.tweenFactor = 1f;
		tween.Sample(1f, true);
	}

	private void OnTweenFinished()
	{
		CheckFinished();
	}

	private void CheckFinished()
	{
		if (!mPlaying || AnyTweenPlaying())
		{
			return;
		}
		if (mFinishing)
		{
			// A play started and ended inside a finish callback: it finishes next frame, so a
			// callback that plays again cannot recurse.
			mFinishDeferred = true;
			return;
		}
		mPlaying = false;
		EventDelegate.Callback[] callbacks = mCallbacks.ToArray();
		KeyValuePair<Action<object>, object>[] paramCallbacks = mParamCallbacks.ToArray();
		mCallbacks.Clear();
		mParamCallbacks.Clear();

		mFinishing = true;
		SetActive(m_DeactivateOnFinish, false);
		EventDelegate.Execute(OnFinished);
		foreach (EventDelegate.Callback callback in callbacks)
		{
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
		foreach (KeyValuePair<Action<object>, object> pair in paramCallbacks)
		{
			try
			{
				pair.Key(pair.Value);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
		mFinishing = false;
	}
}
