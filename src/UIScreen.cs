using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the screens UIManager stacks. A push calls Setup, then runs PushRoutine (which plays the
/// intro tween and then PostTween), then PostPush. A screen covered by a newer one gets OnLostFocus
/// and, when that one is popped, OnFocus again. A pop runs PopRoutine (the outro tween) before the
/// screen is destroyed. The intro and outro play only while TweenAutomatically is set and
/// PreventTweens is not.
/// </summary>
public class UIScreen : MonoBehaviour
{
	/// <summary>
	/// Values handed to a screen when it is pushed, by key.
	/// </summary>
	public class ScreenInfo
	{
		private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

		/// <summary>
		/// Adds a new key; a key already there throws (Replace changes one).
		/// </summary>
		public void Add(string key, object value)
		{
			mValues.Add(key, value);
		}

		/// <summary>
		/// Sets the key's value, whether or not it was there.
		/// </summary>
		public void Replace(string key, object value)
		{
			mValues[key] = value;
		}

		public bool KeyExists(string key)
		{
			return mValues.ContainsKey(key);
		}

		/// <summary>
		/// The key must be there: a missing key throws.
		/// </summary>
		public T Get<T>(string key)
		{
			object value;
			if (!mValues.TryGetValue(key, out value))
			{
				throw new KeyNotFoundException("ScreenInfo has no key " + key);
			}
			return (T)value;
		}

		/// <summary>
		/// The key's value, or the type's default when the key is missing or holds another type.
		/// </summary>
		public T TryGet<T>(string key)
		{
			object value;
			if (mValues.TryGetValue(key, out value) && value is T)
			{
				return (T)value;
			}
			return default(T);
		}
	}

	/// <summary>
	/// The short name of the prefab the screen was made from, set when it is loaded or pushed.
	/// </summary>
	public string m_PrefabShortName;

	/// <summary>
	/// The localization key of the title the top bar shows for this screen; empty for none.
	/// </summary>
	public string m_TitleKey;

	/// <summary>
	/// Played on push and when focus comes back; PostTween runs when it ends.
	/// </summary>
	public UITweenController IntroTween;

	/// <summary>
	/// Played on pop (the screen is destroyed when it ends) and when focus is lost.
	/// </summary>
	public UITweenController OutroTween;

	/// <summary>
	/// When clear, the screen plays its own tweens and the base ones play none.
	/// </summary>
	public bool TweenAutomatically = true;

	/// <summary>
	/// Holds the intro and outro back for a while, e.g. across a popup the screen stays under.
	/// </summary>
	public bool PreventTweens;

	/// <summary>
	/// When set, losing focus deactivates hideFocusRoot (the screen's own object when that is
	/// empty) until focus comes back.
	/// </summary>
	public bool hideOnFocusLost;

	public GameObject hideFocusRoot;

	/// <summary>
	/// Set once CloseScreen has queued the pop of this screen, so it is queued once.
	/// </summary>
	internal bool mCloseQueued;

	/// <summary>
	/// Set once the screen's pop has begun, so it is popped once.
	/// </summary>
	internal bool mRemoved;

	/// <summary>
	/// Set by UIManager for a pop without the outro tween.
	/// </summary>
	internal bool mSkipOutro;

	/// <summary>
	/// The object OnLostFocus deactivated, which OnFocus activates again.
	/// </summary>
	private GameObject mFocusHiddenRoot;

	/// <summary>
	/// Runs after the screen is made and before PushRoutine.
	/// </summary>
	public virtual void Setup()
	{
	}

	public virtual IEnumerator PushRoutine(ScreenInfo info)
	{
		if (TweenAutomatically && !PreventTweens)
		{
			yield return UITweenController.PlayAndWait(IntroTween);
			PostTween();
		}
	}

	/// <summary>
	/// Runs once PushRoutine has finished.
	/// </summary>
	public virtual void PostPush()
	{
	}

	/// <summary>
	/// Runs when the automatic intro tween has finished.
	/// </summary>
	public virtual void PostTween()
	{
	}

	public virtual IEnumerator PopRoutine()
	{
		if (TweenAutomatically && !PreventTweens && !mSkipOutro)
		{
			yield return UITweenController.PlayAndWait(OutroTween);
		}
	}

	/// <summary>
	/// The screen is the top one again: what OnLostFocus hid comes back and the intro plays.
	/// </summary>
	public virtual void OnFocus()
	{
		if (mFocusHiddenRoot != null)
		{
			mFocusHiddenRoot.SetActive(true);
		}
		mFocusHiddenRoot = null;

		if (TweenAutomatically && !PreventTweens)
		{
			if (IntroTween != null)
			{
				IntroTween.PlayWithCallback(PostTween);
			}
			else
			{
				PostTween();
			}
		}
	}

	/// <summary>
	/// A newer screen covers this one: the outro plays, and the screen is hidden if it asks to be.
	/// </summary>
	public virtual void OnLostFocus()
	{
		if (TweenAutomatically && !PreventTweens && OutroTween != null)
		{
			OutroTween.Play();
		}

		if (hideOnFocusLost)
		{
			GameObject root = hideFocusRoot != null ? hideFocusRoot : gameObject;
			if (root.activeSelf)
			{
				root.SetActive(false);
				mFocusHiddenRoot = root;
			}
		}
	}

	/// <summary>
	/// Queues the pop of this screen (and of any screen above it).
	/// </summary>
	public virtual void CloseScreen()
	{
		Singleton<UIManager>.Instance.QueueClose(this);
	}

	/// <summary>
	/// The back button: closes the screen.
	/// </summary>
	public virtual void Back()
	{
		CloseScreen();
	}

	/// <summary>
	/// The home button: pops every screen above the bottom one of the stack (the home screen).
	/// </summary>
	public virtual void Home()
	{
		Singleton<UIManager>.Instance.QueueHome();
	}

}
