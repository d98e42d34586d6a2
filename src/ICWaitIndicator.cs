using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "please wait" cover shown while the game waits (for the server, a download): a Background
/// in defaultBGColor (clear instead for the next show when ClearColorBG is set) with a Spinner,
/// holding input (InputLock) while shown. Show and Hide are not counted: one Hide takes it down.
/// While disabled is set the cover is not drawn (a screen shows its own progress), though input is
/// still held. The DarkPanel is a separate cover shown without holding input. A hide with fade set
/// fades the cover out; otherwise it goes at once. Parts left empty are made as children named
/// after their fields.
/// </summary>
public class ICWaitIndicator : Singleton<ICWaitIndicator>
{
	private const float FadeSeconds = 0.25f;

	public Color defaultBGColor = new Color(0f, 0f, 0f, 0.5f);

	/// <summary>
	/// Shows the next cover with a clear background; cleared when it is hidden.
	/// </summary>
	public bool ClearColorBG;

	public bool disabled;

	public Image Background;
	public Image Spinner;
	public Image DarkPanel;

	private bool mShown;
	private bool mLocked;
	private bool mDarkShown;
	private float mFadeLeft;
	private float mDarkFadeLeft;
	private Color mBackgroundColor;
	private Color mDarkColor;

	/// <summary>
	/// True from Show until Hide.
	/// </summary>
	public bool Shown
	{
		get { return mShown; }
	}

	protected override void Awake()
	{
		base.Awake();
		if (!KeepOnlyFirst())
		{
			return;
		}
		Background = Part(Background, "Background");
		Spinner = Part(Spinner, "Spinner");
		if (DarkPanel == null)
		{
			DarkPanel = Part(DarkPanel, "DarkPanel");
			DarkPanel.color = Color.black;
		}
		mDarkColor = DarkPanel.color;
		SetCoverActive(false);
		DarkPanel.gameObject.SetActive(false);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		ReleaseInput();
	}

	public void Show()
	{
		if (!mLocked)
		{
			InputLock.Lock();
			mLocked = true;
		}
		mShown = true;
		mFadeLeft = 0f;
		mBackgroundColor = ClearColorBG ? Color.clear : defaultBGColor;
		Background.color = mBackgroundColor;
		SetCoverActive(!disabled);
	}

	public void Hide(bool fade = false)
	{
		if (!mShown)
		{
			return;
		}
		mShown = false;
		ClearColorBG = false;
		ReleaseInput();
		if (fade && Background.gameObject.activeSelf)
		{
			mFadeLeft = FadeSeconds;
			Spinner.gameObject.SetActive(false);
		}
		else
		{
			SetCoverActive(false);
		}
	}

	/// <summary>
	/// Covers the screen (e.g. while the front end loads) and leaves input alone.
	/// </summary>
	public void ShowDarkPanelWithoutInputlock()
	{
		mDarkShown = true;
		mDarkFadeLeft = 0f;
		DarkPanel.color = mDarkColor;
		DarkPanel.gameObject.SetActive(true);
	}

	public void HideDarkPanelWithoutInputlock(bool fade = false)
	{
		if (!mDarkShown)
		{
			return;
		}
		mDarkShown = false;
		if (fade)
		{
			mDarkFadeLeft = FadeSeconds;
		}
		else
		{
			DarkPanel.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		if (mShown)
		{
			SetCoverActive(!disabled);
		}
		else if (mFadeLeft > 0f)
		{
			mFadeLeft -= Time.unscaledDeltaTime;
			if (mFadeLeft <= 0f)
			{
				SetCoverActive(false);
			}
			else
			{
				Background.color = Faded(mBackgroundColor, mFadeLeft);
			}
		}

		if (!mDarkShown && mDarkFadeLeft > 0f)
		{
			mDarkFadeLeft -= Time.unscaledDeltaTime;
			if (mDarkFadeLeft <= 0f)
			{
				DarkPanel.gameObject.SetActive(false);
			}
			else
			{
				DarkPanel.color = Faded(mDarkColor, mDarkFadeLeft);
			}
		}
	}

	private void SetCoverActive(bool active)
	{
		Background.gameObject.SetActive(active);
		Spinner.gameObject.SetActive(active);
	}

	private void ReleaseInput()
	{
		if (mLocked)
		{
			InputLock.Unlock();
			mLocked = false;
		}
	}

	private static Color Faded(Color color, float timeLeft)
	{
		color.a *= Mathf.Clamp01(timeLeft / FadeSeconds);
		return color;
	}

	private Image Part(Image current, string name)
	{
		if (current != null)
		{
			return current;
		}
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(transform, false);
		return go.AddComponent<Image>();
	}
}
