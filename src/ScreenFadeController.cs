using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The black cover over the whole screen, faded in before a scene change or a full-screen switch
/// and out again after it. Each fade calls back when it has finished; with lockInput it holds
/// input (InputLock) until then. The cover lives in the scene it is shown in, so a scene change
/// takes it down (the next scene's loading screen covers from there). BlackPanel, left empty, is
/// made as a child.
/// </summary>
public class ScreenFadeController : Singleton<ScreenFadeController>
{
	public Image BlackPanel;

	/// <summary>
	/// Seconds each fade takes.
	/// </summary>
	public float FadeDuration = 0.5f;

	private Fader mFader;

	protected override void Awake()
	{
		base.Awake();
		BlackPanel = Fader.MakePanel(BlackPanel, "BlackPanel", transform);
		mFader = new Fader(this, BlackPanel);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (mFader != null)
		{
			mFader.ReleaseInput();
		}
	}

	/// <summary>
	/// Fades the cover in to full black, then calls back.
	/// </summary>
	public void ShowBlackFade(EventDelegate.Callback callback, bool lockInput = true)
	{
		mFader.FadeTo(1f, callback, lockInput, FadeDuration);
	}

	/// <summary>
	/// Fades the cover out, then calls back.
	/// </summary>
	public void HideBlackFade(EventDelegate.Callback callback, bool lockInput)
	{
		mFader.FadeTo(0f, callback, lockInput, FadeDuration);
	}

	/// <summary>
	/// Fades one panel's alpha toward a target over the unscaled time, for the fade controllers. A
	/// new fade takes over from a running one where it is; the callbacks of every fade started so
	/// far run when the panel has settled, after the input lock (held while any of them asked for
	/// it) is released. The panel is deactivated when it has faded out.
	/// </summary>
	internal class Fader
	{
		private readonly MonoBehaviour mHost;
		private readonly Graphic mPanel;
		private readonly List<EventDelegate.Callback> mCallbacks = new List<EventDelegate.Callback>();
		private Coroutine mRoutine;
		private bool mInputLocked;

		public Fader(MonoBehaviour host, Graphic panel)
		{
			mHost = host;
			mPanel = panel;
			mPanel.SetAlpha(0f);
			mPanel.gameObject.SetActive(false);
		}

		/// <summary>
		/// The panel, or a black one made as a child of parent when it is empty.
		/// </summary>
		public static Image MakePanel(Image panel, string name, Transform parent)
		{
			if (panel != null)
			{
				return panel;
			}
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			Image image = go.AddComponent<Image>();
			image.color = Color.black;
			return image;
		}

		/// <summary>
		/// Fades from where the panel is to alpha over duration seconds.
		/// </summary>
		public void FadeTo(float alpha, EventDelegate.Callback callback, bool lockInput, float duration)
		{
			if (callback != null)
			{
				mCallbacks.Add(callback);
			}
			if (lockInput && !mInputLocked)
			{
				InputLock.Lock();
				mInputLocked = true;
			}
			if (mRoutine != null)
			{
				mHost.StopCoroutine(mRoutine);
				mRoutine = null;
			}
			mPanel.gameObject.SetActive(true);
			if (duration <= 0f || !mHost.isActiveAndEnabled)
			{
				mPanel.SetAlpha(alpha);
				Finish(alpha);
				return;
			}
			mRoutine = mHost.StartCoroutine(Run(alpha, duration));
		}

		public void ReleaseInput()
		{
			if (mInputLocked)
			{
				InputLock.Unlock();
				mInputLocked = false;
			}
		}

		private IEnumerator Run(float target, float duration)
		{
			float alpha = mPanel.color.a;
			float speed = Mathf.Abs(target - alpha) / duration;
			while (alpha != target)
			{
				yield return null;
				alpha = Mathf.MoveTowards(alpha, target, speed * Time.unscaledDeltaTime);
				mPanel.SetAlpha(alpha);
			}
			mRoutine = null;
			Finish(target);
		}

		private void Finish(float alpha)
		{
			if (alpha <= 0f)
			{
				mPanel.gameObject.SetActive(false);
			}
			ReleaseInput();
			EventDelegate.Callback[] callbacks = mCallbacks.ToArray();
			mCallbacks.Clear();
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
		}
	}
}
