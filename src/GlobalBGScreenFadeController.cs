using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The dark panel over the front end's global background. DarkenPanel dims the background for a
/// moment while a screen opens over it: the panel darkens to DarkAlpha, the callback runs, and the
/// panel clears again, each way over the seconds given. DarkPanel, left empty, is made as a child.
/// </summary>
public class GlobalBGScreenFadeController : Singleton<GlobalBGScreenFadeController>
{
	public Image DarkPanel;

	/// <summary>
	/// How dark the panel gets (its alpha at the darkest).
	/// </summary>
	public float DarkAlpha = 0.6f;

	private ScreenFadeController.Fader mFader;

	protected override void Awake()
	{
		base.Awake();
		DarkPanel = ScreenFadeController.Fader.MakePanel(DarkPanel, "DarkPanel", transform);
		mFader = new ScreenFadeController.Fader(this, DarkPanel);
	}

	public void DarkenPanel(EventDelegate.Callback callback, float duration)
	{
		mFader.FadeTo(DarkAlpha, delegate
		{
			if (callback != null)
			{
				callback();
			}
			mFader.FadeTo(0f, null, false, duration);
		}, false, duration);
	}
}
