using System.Collections;
using UnityEngine;

/// <summary>
/// The loading screen over a scene that is getting ready; while it exists, loading is still going
/// on. It shows itself (ShowTween) and preloads the UI prefabs named in PreloadPrefabs; from then on
/// IsPreloadDone is true and the scene under it may load its own things. Once it has been up for
/// MinimumShowTime and is not locked (SetLock, which also holds input), ReadyToMoveForward is true
/// and it hides (HideTween) and destroys itself; with WaitForHideWaitIndicator set (the battle's,
/// which stays up until the wrestlers' entrance has loaded) it first waits for HideWaitIndicator.
/// </summary>
public class LoadingScreenController : Singleton<LoadingScreenController>
{
	public UITweenController ShowTween;
	public UITweenController HideTween;

	/// <summary>
	/// The spinner shown while the screen is up; HideWaitIndicator hides it.
	/// </summary>
	public GameObject WaitIndicator;

	/// <summary>
	/// Short names of the UI prefabs loaded before IsPreloadDone.
	/// </summary>
	public string[] PreloadPrefabs;

	/// <summary>
	/// Seconds the screen stays up at the least, so it does not flash.
	/// </summary>
	public float MinimumShowTime = 1f;

	public bool WaitForHideWaitIndicator;

	private bool mPreloadDone;
	private bool mLocked;
	private bool mWaitIndicatorHidden;
	private float mShownAt;

	public bool ReadyToMoveForward
	{
		get { return mPreloadDone && !mLocked && Time.unscaledTime - mShownAt >= MinimumShowTime; }
	}

	public bool IsPreloadDone()
	{
		return mPreloadDone;
	}

	/// <summary>
	/// Holds the screen up, and input with it, until unlocked.
	/// </summary>
	public void SetLock(bool locked)
	{
		if (locked == mLocked)
		{
			return;
		}
		mLocked = locked;
		if (locked)
		{
			InputLock.Lock();
		}
		else
		{
			InputLock.Unlock();
		}
	}

	/// <summary>
	/// What the screen waited for has loaded: its spinner goes, and the screen goes once it is
	/// ready. Nothing happens when there is no loading screen.
	/// </summary>
	public static void HideWaitIndicator()
	{
		if (HasInstance)
		{
			Instance.OnHideWaitIndicator();
		}
	}

	private void Start()
	{
		mShownAt = Time.unscaledTime;
		if (WaitIndicator != null)
		{
			WaitIndicator.SetActive(true);
		}
		StartCoroutine(Run());
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		SetLock(false);
	}

	private void OnHideWaitIndicator()
	{
		mWaitIndicatorHidden = true;
		if (WaitIndicator != null)
		{
			WaitIndicator.SetActive(false);
		}
	}

	private IEnumerator Run()
	{
		yield return UITweenController.PlayAndWait(ShowTween);
		if (PreloadPrefabs != null)
		{
			foreach (string shortName in PreloadPrefabs)
			{
				yield return StartCoroutine(UIPrefabs.PreloadPrefab(shortName));
			}
		}
		mPreloadDone = true;

		while (!ReadyToMoveForward || (WaitForHideWaitIndicator && !mWaitIndicatorHidden))
		{
			yield return null;
		}
		yield return UITweenController.PlayAndWait(HideTween);
		Destroy(gameObject);
	}
}
