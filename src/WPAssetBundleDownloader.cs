using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MiniJSON;

/// <summary>
/// Sets up the game's use of asset bundles and downloads the character bundles while the connect
/// screen waits. Its settings are read from StreamingAssets/asset_bundle_settings.json (the file the
/// smart bundle reads its own keys from):
///   "asset_bundle_url": base URL of the bundles; when missing or empty no bundles are used and
///     resources load locally,
///   "odl_url", "odb_url": base URLs of the on-demand loose and on-demand bundles (by default
///     asset_bundle_url),
///   "resource_path_prefix", "hirez_resource_path_prefix": where resources sit inside the bundles,
///   "character_asset_bundles": the bundles LoadCharacterAssetBundles downloads.
/// It also carries the game's master audio mixer and shows the download and connection errors.
/// </summary>
public class WPAssetBundleDownloader : LORNETIASingleton<WPAssetBundleDownloader>
{
	private const string SETTINGS_FILE = "asset_bundle_settings.json";

	/// <summary>
	/// Where the master mixer is loaded from when the downloader was made without one.
	/// </summary>
	private const string MASTER_MIXER_PATH = "Audio/MasterMixer";

	private enum State
	{
		NotStarted,
		Running,
		Done
	}

	private class Message
	{
		public string title;
		public string body;
		public SimplePopupController.PopupButtonCallback callback;
		public string buttonText;
	}

	public AudioMixer masterMixer;

	/// <summary>
	/// Set when the front end should run the post-tutorial download once it loads.
	/// </summary>
	public bool ShouldTriggerAfterFTUEDownload { get; set; }

	/// <summary>
	/// Set when the front end should show the tips slideshow during that download.
	/// </summary>
	public bool ShouldTriggerSlideShow { get; set; }

	/// <summary>
	/// The resource path prefix of the high-resolution assets, used when high resolution is forced.
	/// </summary>
	public string Hirez_ResourcePathPrefix { get; private set; }

	private State m_SettingsState = State.NotStarted;
	private State m_CharacterState = State.NotStarted;

	private List<string> m_CharacterAssetBundles = new List<string>();
	private int m_CharacterBundlesLoaded;

	private Queue<Message> m_Messages = new Queue<Message>();
	private bool m_ShowingMessage;

	public override void Awake()
	{
		base.Awake();
		if (masterMixer == null)
		{
			masterMixer = Resources.Load(MASTER_MIXER_PATH, typeof(AudioMixer)) as AudioMixer;
		}
	}

	void Start()
	{
		// A downloader that was in the scene before the resource manager started reads its
		// settings itself.
		if (m_SettingsState == State.NotStarted)
		{
			StartCoroutine(GetAssetBundleURLCoroutine());
		}
	}

	/// <summary>
	/// Reads the bundle settings and hands the base URLs and path prefixes to the resource manager,
	/// turning bundle use on when a bundle URL is set. Runs once; a second call waits for the first.
	/// </summary>
	public IEnumerator GetAssetBundleURLCoroutine()
	{
		if (m_SettingsState != State.NotStarted)
		{
			while (m_SettingsState == State.Running)
			{
				yield return null;
			}
			yield break;
		}
		m_SettingsState = State.Running;

		string json = null;
		string path = TFUtils.GetStreamingAssetsFile(SETTINGS_FILE);
		if (path.Contains("://"))
		{
			// Inside a device package the streaming assets are read through WWW.
			KFFWWWManager wwwManager = LORNETIASingleton<KFFWWWManager>.Instance;
			KFFWWWManager.WWWInfo info = wwwManager.newWWW(path);
			yield return wwwManager.StartCoroutine(wwwManager.WaitForWWWCoroutine(info));
			if (info.www != null && string.IsNullOrEmpty(info.www.error))
			{
				json = info.www.text;
			}
		}
		else if (File.Exists(path))
		{
			json = File.ReadAllText(path);
		}

		ApplySettings(Json.Deserialize(json) as Dictionary<string, object>);
		m_SettingsState = State.Done;
	}

	private void ApplySettings(Dictionary<string, object> settings)
	{
		if (settings == null)
		{
			settings = new Dictionary<string, object>();
		}

		m_CharacterAssetBundles = new List<string>();
		object bundles;
		if (settings.TryGetValue("character_asset_bundles", out bundles) && bundles is List<object>)
		{
			foreach (object bundleName in (List<object>)bundles)
			{
				if (bundleName is string && !string.IsNullOrEmpty((string)bundleName))
				{
					m_CharacterAssetBundles.Add((string)bundleName);
				}
			}
		}

		Hirez_ResourcePathPrefix = GetSetting(settings, "hirez_resource_path_prefix");

		LORNETIAResourceManager resourceManager = LORNETIASingleton<LORNETIAResourceManager>.Instance;
		string url = GetSetting(settings, "asset_bundle_url");
		string odlURL = GetSetting(settings, "odl_url");
		string odbURL = GetSetting(settings, "odb_url");

		resourceManager.assetBundleBaseURL = url;
		resourceManager.ODLassetBundleBaseURL = odlURL ?? url;
		resourceManager.ODBassetBundleBaseURL = odbURL ?? url;
		resourceManager.resourcePathPrefix = GetSetting(settings, "resource_path_prefix");

		if (url != null)
		{
			resourceManager.SetUsingAssetBundles(true);
		}
	}

	/// <summary>
	/// The setting's text, or null when it is missing or empty.
	/// </summary>
	private static string GetSetting(Dictionary<string, object> settings, string key)
	{
		object value;
		if (settings.TryGetValue(key, out value))
		{
			string text = value as string;
			if (!string.IsNullOrEmpty(text))
				return text;
		}
		return null;
	}

	/// <summary>
	/// The base URL of the on-demand loose bundles.
	/// </summary>
	public string GetODLAssetBundleBaseURL()
	{
		return LORNETIASingleton<LORNETIAResourceManager>.Instance.ODLassetBundleBaseURL;
	}

	/// <summary>
	/// The name of the on-demand loose bundle that holds the asset at path: the path in lower case
	/// with its folders joined by '_', e.g. "UI/Tips/Tip_01" gives "ui_tips_tip_01".
	/// </summary>
	public static string GetOnDemandLooseAssetBundleName(string path)
	{
		if (string.IsNullOrEmpty(path))
			return string.Empty;

		return path.Replace('\\', '/').Trim('/').Replace('/', '_').Replace(' ', '_').ToLowerInvariant();
	}

	/// <summary>
	/// Starts downloading the character bundles named in the settings, one after another; a failed
	/// download asks the player to retry. With none to download it is done at once. A call while
	/// the download runs does nothing.
	/// </summary>
	public void LoadCharacterAssetBundles()
	{
		if (m_CharacterState == State.Running)
			return;

		m_CharacterState = State.Running;
		m_CharacterBundlesLoaded = 0;
		StartCoroutine(LoadCharacterAssetBundlesCoroutine());
	}

	private IEnumerator LoadCharacterAssetBundlesCoroutine()
	{
		if (m_SettingsState != State.Done)
		{
			yield return StartCoroutine(GetAssetBundleURLCoroutine());
		}

		string baseURL = LORNETIASingleton<LORNETIAResourceManager>.Instance.assetBundleBaseURL;
		for (int i = 0; i < m_CharacterAssetBundles.Count; i++)
		{
			string assetBundleName = m_CharacterAssetBundles[i];
			bool loaded = false;
			while (!loaded)
			{
				yield return StartCoroutine(LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.LoadAssetBundleCoroutine(false, baseURL, assetBundleName,
					(bool success, string errMsg, AssetBundle assetBundle, object param) => { loaded = success; }, null,
					cacheAssetBundle: true, showProgressBar: true, bundleType: AssetBundleType.None));

				if (!loaded)
				{
					bool answered = false;
					ShowMessage(LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_TITLE"), LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_BODY"),
						() => { answered = true; }, LORNETIALocalization.Get("!!BUTTON_RETRY"));
					while (!answered)
					{
						yield return null;
					}
				}
			}
			m_CharacterBundlesLoaded = i + 1;
		}

		m_CharacterState = State.Done;
	}

	/// <summary>
	/// How much of the character download is done, from 0 to 1; 1 once it is done.
	/// </summary>
	public float GetCharacterAssetBundleProgress()
	{
		if (m_CharacterState == State.Done)
			return 1f;
		if (m_CharacterState == State.NotStarted || m_CharacterAssetBundles.Count == 0)
			return 0f;

		float current = 0f;
		if (LORNETIASingleton<LORNETIAAssetBundleManager>.HasInstance && LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.IsBusy)
		{
			current = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetLoadProgress(false, false);
		}
		return Mathf.Clamp01((m_CharacterBundlesLoaded + current) / m_CharacterAssetBundles.Count);
	}

	/// <summary>
	/// True once the character download has finished.
	/// </summary>
	public bool IsDone()
	{
		return m_CharacterState == State.Done;
	}

	/// <summary>
	/// True while the character download runs.
	/// </summary>
	public bool IsBusyDownloadingCharacterAssetBundles()
	{
		return m_CharacterState == State.Running;
	}

	/// <summary>
	/// Shows an error message with one button whose callback runs when it is pressed. Messages are
	/// shown one at a time: a message given while another is up waits until that one is answered,
	/// so every waiting download gets its answer.
	/// </summary>
	public void ShowMessage(string titleText, string bodyText, SimplePopupController.PopupButtonCallback callback, string buttonText)
	{
		Message message = new Message();
		message.title = titleText;
		message.body = bodyText;
		message.callback = callback;
		message.buttonText = buttonText;
		m_Messages.Enqueue(message);

		if (!m_ShowingMessage)
		{
			ShowNextMessage();
		}
	}

	private void ShowNextMessage()
	{
		if (m_Messages.Count == 0)
		{
			m_ShowingMessage = false;
			return;
		}

		m_ShowingMessage = true;
		Message message = m_Messages.Dequeue();
		LORNETIADebug.LogCriticalError(message.title + " - " + message.body);
		SimplePopupController.Instance.ShowMessage(message.title, message.body, () =>
		{
			if (message.callback != null)
			{
				message.callback();
			}
			ShowNextMessage();
		}, message.buttonText);
	}
}
