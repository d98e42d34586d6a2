using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The download overlay: a progress bar, a message and a busy icon. While a progress callback is
/// set (the connect screen sets one), the bar and message show what it reports; otherwise they show
/// the asset bundle downloads that want a progress bar. The busy icon shows while forced busy or
/// while something loads, unless it is switched off. It stays across scene loads, so background
/// downloads keep their overlay.
/// </summary>
public class WPAssetBundleDownloaderUI : Singleton<WPAssetBundleDownloaderUI>
{
	/// <summary>
	/// Gives the message and the progress (0 to 1) to show; false when there is nothing to show.
	/// </summary>
	public delegate bool ProgressCallback(out string msg, out float progress);

	public GameObject progressBar;
	public Image progressBarFill;
	public Text messageLabel;
	public GameObject busyIcon;

	/// <summary>
	/// Keeps the busy icon up even when nothing reports a load.
	/// </summary>
	public bool forceBusy;

	public ProgressCallback getProgressCallback;

	/// <summary>
	/// Hides the progress bar whatever it would show (while a slideshow covers the screen).
	/// </summary>
	public bool ForceHideProgressBar { get; set; }

	private bool m_BusyIconEnabled = true;
	private bool m_MessageLabelHidden;

	protected override void Awake()
	{
		base.Awake();
		if (transform.parent == null)
		{
			DontDestroyOnLoad(gameObject);
		}
	}

	void Update()
	{
		UpdateMessage();
	}

	/// <summary>
	/// Shows the current progress and message at once.
	/// </summary>
	public void UpdateMessage()
	{
		string msg = null;
		float progress = 0f;
		bool showing = false;

		if (getProgressCallback != null)
		{
			showing = getProgressCallback(out msg, out progress);
		}
		else if (LORNETIASingleton<LORNETIAAssetBundleManager>.HasInstance && LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.IsBusy)
		{
			progress = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetLoadProgress(false, false);
			msg = LORNETIALocalization.Get("!!LOADING_ASSETS");
			showing = true;
		}

		if (progressBar != null)
		{
			progressBar.SetActive(showing && !ForceHideProgressBar);
		}
		if (progressBarFill != null)
		{
			progressBarFill.fillAmount = Mathf.Clamp01(progress);
		}
		if (messageLabel != null)
		{
			messageLabel.text = msg ?? string.Empty;
			messageLabel.gameObject.SetActive(showing && !m_MessageLabelHidden);
		}

		bool loading = showing || (LORNETIASingleton<LORNETIAAssetBundleManager>.HasInstance && LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.IsBusy);
		if (busyIcon != null)
		{
			busyIcon.SetActive(m_BusyIconEnabled && (forceBusy || loading));
		}
	}

	/// <summary>
	/// Switches the busy icon on or off; while off it never shows.
	/// </summary>
	public void EnableBusyIcon(bool enable)
	{
		m_BusyIconEnabled = enable;
		if (!enable && busyIcon != null)
		{
			busyIcon.SetActive(false);
		}
	}

	/// <summary>
	/// Hides (or shows again) the message under the progress bar.
	/// </summary>
	public void HideMessageLabel(bool hide)
	{
		m_MessageLabelHidden = hide;
		if (hide && messageLabel != null)
		{
			messageLabel.gameObject.SetActive(false);
		}
	}
}
