using System.Security.Cryptography;

#if UNITY_IPHONE
#endif

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

using Cymetec;

public class MoreMenuController : Singleton<MoreMenuController>
{
	public UITweenController ShowTween;
	public UITweenController HideTween;

	private bool mPanelShown;

	public AudioMixer masterMixer;

	public float SFXVolume;
	public float MusicVolume;

	[SerializeField]
	Text mVersionNo;

	[SerializeField]
	Slider mSliderMusic;

	[SerializeField]
	Slider mSliderSFX;

	[SerializeField]
	LORNETIAText mGP_Button;

	public Text UserId;
	public Text UserName;

	public Button facebookLoginButton;
	public Button facebookLogoutButton;

	public Button googlePlayLoginButton;

	private enum FacebookLoginStatus
	{
		Uninitialized = -1,
		NotLoggedIn = 0,
		LoggedIn = 1,
	}

	private FacebookLoginStatus facebookLoginStatus = FacebookLoginStatus.Uninitialized;		

	public GameObject helpNotificationCountBadge;
	public Text helpNotificationCountBadgeLabel;
	public GameObject showWarningButtonObj;

	Cymetec.CymetecPlatform cymetecPlatform;
	bool bVolumeUpdated = false;
	private float lastHelpNotificationCountUpdate = -1f;
	bool mNameSet;

	public GameObject root;

	string PRIVACY_URL = "http://publisher.example/privacy/";
	string TOS_URL = "http://publisher.example/tos/";

	void Start()
	{
		if(Application.isPlaying && LORNETIAResourceManager.Instance.IsUsingAssetBundles())
		{
			masterMixer = LORNETIASingleton<WPAssetBundleDownloader>.Instance.masterMixer;
		}

		string build = LORNETIAAndroidPlugin.GetManifestVersionCode().ToString();
		string version = LORNETIAAndroidPlugin.GetManifestVersionName();

		UpdateGooglePlayButton();

		//SOUND
		mSliderMusic.minValue = 0;
		mSliderSFX.minValue = 0;

		mSliderMusic.maxValue = 1.0f;
		mSliderSFX.maxValue = 1.0f;

		mVersionNo.text = version + "." + build;

		if(!PlayerPrefs.HasKey("SFX_Volume"))
		{
			SetSfxVolume(1.0f);
			mSliderSFX.value = 1.0f;
		}
		else
		{
			float value = PlayerPrefs.GetFloat("SFX_Volume");
			SetSfxVolume(value);
		}
		
		//NOTE: when we were saving 0-1 based values, it would not properly restore all settings.  Invalid data in Unity player prefs could cause the app to crash.
		// Now we are saving the original amplitude values.
		// if the amplitude values are not found in player prefs, the defaults should be set here.
		if(!PlayerPrefs.HasKey("Music_Volume"))
		{
			SetMusicVolume(1.0f);
			mSliderMusic.value = 1.0f;
		}
		else
		{
			float value = PlayerPrefs.GetFloat("Music_Volume");
			SetMusicVolume(value);
		}
	}

	private void UpdateGooglePlayButton()
	{
		bool isGPAvailable = WPGameCenterManager.Instance.IsGameCenterAvailable();
		bool isGPLoggedIn = WPGameCenterManager.Instance.IsSignedIn();
		googlePlayLoginButton.gameObject.SetActive(isGPAvailable);
		if(isGPAvailable)
		{
			if(isGPLoggedIn)
			{
				mGP_Button.text = LORNETIALocalization.Get("!!GOOGLE_PLAY_SIGNOUT");
			}
			else
			{
				mGP_Button.text = LORNETIALocalization.Get("!!GOOGLE_PLAY");
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if(cymetecPlatform != null)
		{
			cymetecPlatform.OnHelpNotificationCountReceived -= OnHelpNotificationCountReceived;
			cymetecPlatform = null;
		}

		SaveVolumeSettings();
	}


	//SOUND
	public void SetSfxVolume(float sfxLvl)
	{
		float decibelVol = LORNETIAMusicController.LinearToDecibel(sfxLvl);

		masterMixer.SetFloat("sfxVol", decibelVol);

		// store the amplitude values in player prefs rather than calculated exponential values.	
		SFXVolume = mSliderSFX.value = sfxLvl;
		bVolumeUpdated = true;


	}

	public void SetMusicVolume(float musicLvl)
	{
		Singleton<LORNETIAMusicController>.Instance.SetMusicVolume(musicLvl);

		// store the amplitude values in player prefs rather than calculated exponential values.
		MusicVolume = mSliderMusic.value = musicLvl;
		bVolumeUpdated = true;
	}

	public void OnClickBack()
	{
		MenuHideFunc();
	}

	public void CloseScreen()
	{
		//close screen if the display is more menu
		UIScreen topScreen = Singleton<UIManager>.Instance.TopScreen();
		if(topScreen.m_PrefabShortName == "frontEnd_more_menu")
		{
			topScreen.Back();
		}
	}

	public void MenuShowFunc()  //Called when displayed
	{
		bVolumeUpdated = false;

		lastHelpNotificationCountUpdate = -1f;
		SetHelpNotificationCount(0);

		if (cymetecPlatform == null)
		{
			cymetecPlatform = Cymetec.CymetecPlatform.Instance;
			cymetecPlatform.OnHelpNotificationCountReceived += OnHelpNotificationCountReceived;
		}
		UpdateHelpNotificationCount();

		showWarningButtonObj.SetActive(false);
		foreach (bool disable in PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings)
		{
			if (disable == true)
			{
				showWarningButtonObj.SetActive(true);
				break;
			}
		}

		UpdateUserInfo();
	}

	public void MenuHideFunc()
	{
		if(cymetecPlatform != null)
		{
			cymetecPlatform.OnHelpNotificationCountReceived -= OnHelpNotificationCountReceived;
			cymetecPlatform = null;
		}

		SaveVolumeSettings();
	}

	private void SaveVolumeSettings()
	{
		if(bVolumeUpdated)
		{
			bVolumeUpdated = false;
			PlayerPrefs.SetFloat("SFX_Volume", SFXVolume);
			PlayerPrefs.SetFloat("Music_Volume", MusicVolume);
			PlayerPrefs.Save();
		}
	}

	private void UpdateUserInfo()
	{
		UserId.text = PlayerInfoScript.Instance.SaveData.PlayerData.ID;
		UserName.text = PlayerInfoScript.Instance.SaveData.PlayerData.Name;
	}

	private void Update()
	{
		if(root != null && !root.activeInHierarchy)
		{
			return;
		}

		if (!SessionManager.Instance.IsReady())
		{
			return;
		}

		if (!mNameSet)
		{
			UserId.text = PlayerInfoScript.Instance.SaveData.PlayerData.ID;
			UserName.text = PlayerInfoScript.Instance.SaveData.PlayerData.Name;
			mNameSet = true;
		}

		FacebookLoginStatus flag = WPFacebookManager.Instance.IsLoggedIn() ? FacebookLoginStatus.LoggedIn : FacebookLoginStatus.NotLoggedIn;
		if (facebookLoginStatus != flag)
		{
			facebookLoginStatus = flag;
			UpdateFacebookLoginButton();
		}
		
		UpdateHelpNotificationCount();
		UpdateGooglePlayButton();
	}

	private void UpdateFacebookLoginButton()
	{
		if(facebookLoginButton != null)
		{
			facebookLoginButton.gameObject.SetActive(facebookLoginStatus == FacebookLoginStatus.NotLoggedIn);
		}
		
		if(facebookLogoutButton != null)
		{
			facebookLogoutButton.gameObject.SetActive(facebookLoginStatus == FacebookLoginStatus.LoggedIn);
		}

		facebookLogoutButton.interactable = facebookLoginButton.interactable = MiscParams.AllowFacebookConnect;
	}

	public void OnGPLoginClicked()
	{
		PlayerPrefs.DeleteKey("DeclineGooglePlaySignIn");
		if(!WPGameCenterManager.Instance.IsSignedIn())
		{
			LORNETIAGameCenterManager.Instance.SignIn();
		}
		else
		{
			LORNETIAGameCenterManager.Instance.SignOut();
		}
	}

	public void OnFacebookLoginButtonClicked()
	{
		WPFacebookManager.Instance.Link();
	}

	public void OnBlockedUsersClicked()
	{
		PlayHideTween(()=> {
			UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
			info.Add("MenuType", MenuType.Blocked_Users);
			Singleton<UIManager>.Instance.QueuePush
				(UIPrefabs.GetPrefab<UIScreen>("frontEnd_blocked_user"), info);
		});
	}

	void FacebookLoginPopupCallback(int result)
	{
	}

	public void OnFacebookLogoutButtonClicked()
	{	
		if(!WPFacebookManager.Instance.IsLoggedIn())
		{
			return;
		}

		string title = LORNETIALocalization.Get("!!FB_SETTINGS_LOGOUT");
		string message = LORNETIALocalization.Get("!!FB_SETTINGS_LOGOUT_DESC");
		string okButtonText = LORNETIALocalization.Get("!!YES");
		string cancelButtonText = LORNETIALocalization.Get("!!NO");
		
		SimplePopupController.Instance.ShowPrompt (
			title,
			message,
			OnLogoutConfirmed,
			null,
			okButtonText, 
			cancelButtonText);
	}

	void OnLogoutConfirmed()
	{
		if(WPFacebookManager.Instance.IsLoggedIn())
		{
			WPFacebookManager.Instance.Unlink(()=>{
				PlayerInfoScript.Instance.SaveData.PlayerData.UsingFacebook = false;
				Singleton<PlayerInfoScript>.Instance.SaveWP(null);
				LORNETIAHttpHealthMonitor.Disable();
				SessionManager.Instance.theSession.ReloadGame();
			});
		}
	}

	void PlayHideTween(EventDelegate.Callback onFinish)
	{
		MenuBaseScript menu = BottomMenuController.Instance.GetMenuBase(MenuType.More);
		if (menu != null)
		{
			menu.HideWithCallback(onFinish);
		}
		else
		{
			onFinish();
		}
	}

	public void OnClickDailyReward()
	{
		if (Singleton<PlayerInfoScript>.Instance.StateData.ActiveTutorialState != null)
		{
			// Cannot show daily rewards while a tutorial is active
			return;
		}

		int dailyRewarded = PlayerInfoScript.Instance.SaveData.PlayerData.DailyRewardNotificationProgress;
		if(dailyRewarded >= 0)
		{
			PlayHideTween(delegate{
				UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_daily_reward"), null);
			});
		}
	}

	public void OnCreditsButtonClicked()
	{
		PlayHideTween(()=>{Singleton<UIManager>.Instance.QueuePush
				("frontEnd_credits", null);	});
	}

	public void OnHelpButtonClicked()
	{
		string playerID = PlayerInfoScript.Instance.SaveData.PlayerData.ID;
		string playerName = PlayerInfoScript.Instance.SaveData.PlayerData.Name;
		string hardCurrency = PlayerInfoScript.Instance.SaveData.ResourcesData.HardCurrency.ToString();
		string softCurrency = PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency.ToString();
		
		CymetecPlatform.Instance.AddCustomHelpMetadata("UserID", playerID);
		CymetecPlatform.Instance.AddCustomHelpMetadata("UserName", playerName);
		CymetecPlatform.Instance.AddCustomHelpMetadata("HardCurrency", hardCurrency);
		CymetecPlatform.Instance.AddCustomHelpMetadata("SoftCurrency", softCurrency);

		CymetecPlatform.Instance.ShowHelp();
	}

	public void OnHelpNotificationCountReceived(int count)
	{
		SetHelpNotificationCount(count);
	}

	private void SetHelpNotificationCount(int count)
	{
		if (helpNotificationCountBadge != null)
		{
			bool isVisible = (count > 0);
			helpNotificationCountBadge.SetActive(isVisible);
			
			if(isVisible == true 
			   && helpNotificationCountBadgeLabel != null)
			{
				helpNotificationCountBadgeLabel.text = count.ToString();
			}
		}
	}
	
	private void UpdateHelpNotificationCount()
	{
		if (lastHelpNotificationCountUpdate < 0 || Time.realtimeSinceStartup - lastHelpNotificationCountUpdate >= 60)
		{
			lastHelpNotificationCountUpdate = Time.realtimeSinceStartup;
			CymetecPlatform.Instance.UpdateHelpNotificationCount();
		}
	}

	public void OnAchievementButtonClicked()
	{
		WPGameCenterManager.Instance.ShowAchievementsUI();
	}

	public void OnPrivacyPolicyClick()
	{
		if(PRIVACY_URL != string.Empty)
		{
			Application.OpenURL(PRIVACY_URL);
		}
	}

	public void OnTOSClick()
	{
		if(TOS_URL != string.Empty)
		{
			Application.OpenURL(TOS_URL);
		}
	}

	public void OnEnableWarningsClick()
	{
		for (int i = 0; i < PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings.Length; ++i)
		{
			PlayerInfoScript.Instance.SaveData.PlayerData.DisableWarnings[i] = false;
		}
		SimplePopupController.Instance.ShowMessage(
			LORNETIALocalization.Get("!!SHOW_WARNINGS_TITLE"),
			LORNETIALocalization.Get("!!SHOW_WARNINGS_MESSAGE")
    	);
		showWarningButtonObj.SetActive(false);
		// some data changed, save
		PlayerInfoScript.Instance.SaveWP(null);
	}
}
