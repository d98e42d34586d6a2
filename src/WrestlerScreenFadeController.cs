using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The black cover over the front end's wrestler view, faded in while a wrestler model is swapped
/// and out again once the new one stands there. Each fade takes the seconds it is given and calls
/// back when it has finished; with lockInput it holds input (InputLock) until then. BlackPanel,
/// left empty, is made as a child.
/// </summary>
public class WrestlerScreenFadeController : Singleton<WrestlerScreenFadeController>
{
	public Image BlackPanel;

	private ScreenFadeController.Fader mFader;

	protected override void Awake()
	{
		base.Awake();
		BlackPanel = ScreenFadeController.Fader.MakePanel(BlackPanel, "BlackPanel", transform);
		mFader = new ScreenFadeController.Fader(this, BlackPanel);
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
	/// Fades the cover in to full black over duration seconds, then calls back.
	/// </summary>
	public void ShowBlackFade(EventDelegate.Callback callback, bool lockInput, float duration)
	{
		mFader.FadeTo(1f, callback, lockInput, duration);
	}

	/// <summary>
	/// Fades the cover out over duration seconds, then calls back.
	/// </summary>
	public void HideBlackFade(EventDelegate.Callback callback, bool lockInput, float duration)
	{
		mFader.FadeTo(0f, callback, lockInput, duration);
	}
}
