/*
 * Drives the startup login screen and the Facebook settings panel, with InitLoginState or
 * InitSettingsState choosing which one runs. SDK, popup and server callbacks mostly just set
 * boolean flags or queue a PopupData, and Update acts on them on a later frame: it shows the
 * queued popup, saves the player name, writes the guest or fb local file, and starts the game
 * login or reloads or refreshes the panel. The login path runs Init, a Facebook login, an info
 * fetch and a checkAuth request. The settings path runs login, info fetch and CheckAuth, then
 * offers to link, load, override or log out.
 */
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using System;

public class FacebookController : MonoBehaviour
{
	/// <summary>
	/// Selects which branch of Update runs; None stops both the login and the settings handling.
	/// </summary>
	public enum FacebookUIState
	{
		None,
		Login,
		Settings
	}

	/// <summary>
	/// Set in Start, so Instance is null until this component has started.
	/// </summary>
	static FacebookController _instance;

	public GameObject FacebookUIRoot;
	public GameObject LoginUIContainer;
	public GameObject SettingsUIContainer;
	public UITweenController showTween;
	public UITweenController hideTween;

	FacebookUIState state;

	/// <summary>
	/// Holds one pending popup for Update; fullData picks ShowPrompt with the yes, no and close
	/// fields, otherwise ShowMessage with only okCallback.
	/// </summary>
	public class PopupData
	{
		public bool fullData;

		public string title;
		public string body;
		public SimplePopupController.PopupButtonCallback yesCallback;
		public SimplePopupController.PopupButtonCallback noCallback;
		public SimplePopupController.PopupButtonCallback okCallback;
		public SimplePopupController.PopupButtonCallback closeCallback;
		public string yesText;
		public string noText;
		public bool showClosed;

		public PopupData(string t, string b, SimplePopupController.PopupButtonCallback cb = null)
		{
			fullData = false;
			title = t;
			body = b;
			okCallback = cb;
		}

		public PopupData(string t, string b, SimplePopupController.PopupButtonCallback yCb, SimplePopupController.PopupButtonCallback nCb, string yT, string nT, bool sC, SimplePopupController.PopupButtonCallback cCb)
		{
			fullData = true;

			title = t;
			body = b;
			yesCallback = yCb;
			noCallback = nCb;
			closeCallback = cCb;
			yesText = yT;
			noText = nT;
			showClosed = sC;
		}
	}
	/// <summary>
	/// Only one popup can be pending: a second ShowMessageBox or ShowPromptDialog before Update
	/// shows the first replaces it.
	/// </summary>
	PopupData popup = null;

	public GameObject LoginDialog;

	bool showLogin;
	bool doLogin;
	/// <summary>
	/// checkingDeviceId makes the login branch of Update return early; checkingDeviceCallback, with
	/// checkingDeviceIdIsNew, tells Update whether to log in as a new guest or show the login
	/// dialog.
	/// </summary>
	bool checkingDeviceId;
	bool checkingDeviceIdIsNew;
	bool checkingDeviceCallback;

	public bool authFacebook;
	/// <summary>
	/// Set the first time getmyinfologincallback runs, so the checkAuth request goes out at most
	/// once while this controller exists; nothing in this class clears it.
	/// </summary>
	bool authorizedFacebook;

	/// <summary>
	/// Set by callbacks and cleared by Update right after it writes the guest or fb local file.
	/// </summary>
	bool writeGuestAccount;
	bool writeFBAccount;

	TFServer tfServer;

	public GameObject LoggedInDialog;
	public GameObject NotLoggedInDialog;
	public GameObject MultipleDevicesDialog;
	public UnityEngine.UI.Image facebookProfileImage;
	public LORNETIAText facebookProfileNameText;
	/// <summary>
	/// Settings-mode flags read by Update: reload saves the fb file and reloads the game, refresh
	/// saves the fb file and redraws the panel.
	/// </summary>
	bool doLinkAndReload;
	bool doLinkAndRefresh;
	bool savePlayerName;
	bool waitingForPortrait;
	/// <summary>
	/// Player name the server reports for an already linked Facebook account, used if the player
	/// picks load; cleared at the start of each FacebookLogin.
	/// </summary>
	string facebookPlayerName = string.Empty;

	public static FacebookController Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// True while the root object is itself active, regardless of its parents.
	/// </summary>
	public bool FacebookSettingsOpen
	{
		get
		{
			return FacebookUIRoot.activeSelf;
		}
	}

	/// <summary>
	/// Opens the login screen with the login dialog hidden; FacebookLoginPreCheck then decides
	/// whether to log in directly or show the dialog.
	/// </summary>
	public void InitLoginState()
	{
		showTween.Play();

		LoginUIContainer.SetActive(true);
		SettingsUIContainer.SetActive(false);

		LoginDialog.SetActive(false);

		state = FacebookUIState.Login;

		FacebookLoginPreCheck();
	}

	public void InitSettingsState()
	{
		// Points a Canvas on this object at the object named FrontEnd UI Camera; GameObject.Find
		// returns null when no active object has that name.
		Canvas c = gameObject.GetComponent<Canvas>();
		if (c != null)
		{
			c.worldCamera = GameObject.Find("FrontEnd UI Camera").GetComponent<Camera>();
		}

		showTween.Play();

		LoginUIContainer.SetActive(false);
		SettingsUIContainer.SetActive(true);

		// ProcessFacebookUI then picks the linked or unlinked view from the current login state.
		MultipleDevicesDialog.SetActive(false);

		state = FacebookUIState.Settings;

		ProcessFacebookUI();
	}

	void Start()
	{
		_instance = this;
	}

    void Update()
    {
        // Waits until the popup hide tween finishes so the queued popup is not shown while the
        // previous one is still closing.
        if (popup != null && !SimplePopupController.Instance.HideTween.AnyTweenPlaying())
        {
            if (!popup.fullData)
            {
                SimplePopupController.Instance.ShowMessage(popup.title, popup.body, popup.okCallback, SimplePopupController.PopupPriority.Normal);
            }
            else
            {
                SimplePopupController.Instance.ShowPrompt(popup.title, popup.body, popup.yesCallback, popup.noCallback, popup.yesText, popup.noText, SimplePopupController.PopupPriority.Normal, popup.showClosed, popup.closeCallback);
            }

            popup = null;
        }

        // Polled each frame until the portrait arrives, then the panel is redrawn with it.
        if (waitingForPortrait && LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyPortrait() != null)
        {
            ProcessFacebookUI();
            waitingForPortrait = false;
        }

		if (savePlayerName)
		{
			PlayerInfoScript.SavePlayerName();
			savePlayerName = false;
		}

		if (writeGuestAccount)
		{
			WPFacebookManager.Instance.Guest_SaveToLocalFile("guest");
			writeGuestAccount = false;
		}
		if (writeFBAccount)
		{
			WPFacebookManager.Instance.Guest_SaveToLocalFile("fb");
			writeFBAccount = false;
		}

		if (state == FacebookUIState.Login)
		{
			// While a device check is pending, the rest of the login handling is skipped this
			// frame.
			if (checkingDeviceId)
			{
				return;
			}
			else if (checkingDeviceCallback)
			{
				// A new device is saved as a guest and logged in; a known one gets the login
				// dialog.
				if (checkingDeviceIdIsNew)
				{
					WPFacebookManager.Instance.Guest_SaveToLocalFile("guest");
					showLogin = false;
					doLogin = true;
				}
				else
				{
					showLogin = true;
					doLogin = false;
					LoginDialog.SetActive(true);
				}
				checkingDeviceCallback = false;
			}
			
			
			if (doLogin)
			{
				// doLogin stays set and this check repeats each frame until
				// PlayerInfoScript.Instance exists.
				if (PlayerInfoScript.Instance == null)
				{
					return;
				}
				doLogin = false;
				showLogin = false;

				hideTween.Play();
				// Switching to None stops this branch, so DoLogin runs once per InitLoginState.
				state = FacebookUIState.None;

				PlayerInfoScript.Instance.DoLogin(false);
			}
		}
		else if (state == FacebookUIState.Settings)
		{
            if (doLinkAndReload)
            {
                // reload
                doLinkAndReload = false;
				// Both settings actions write the local account file as fb before acting.
				WPFacebookManager.Instance.Guest_SaveToLocalFile("fb");
				SessionManager.Instance.theSession.ReloadGame();
            }
            if (doLinkAndRefresh)
            {
                // refresh (login only)
                doLinkAndRefresh = false;
				WPFacebookManager.Instance.Guest_SaveToLocalFile("fb");			
                ProcessFacebookUI();
            }
		}


    }

	/// <summary>
	/// Creates a new TFServer with a fresh cookie container, used later by getmyinfologincallback,
	/// then starts Facebook init.
	/// </summary>
	void FacebookLoginPreCheck()
	{
		SQSettings.Init();

		CookieContainer Cookies = new CookieContainer();

		tfServer = new TFServer(Cookies);

		checkingDeviceId = false;

		
		WPFacebookManager.Instance.Init(FacebookInitCallback);
	}

	void FacebookInitCallback()
	{
        // Order matters: a guest logs straight in, a logged-out Facebook account gets the dialog,
        // a Facebook account logs in again, and anything else is treated as a new device.
        if (WPFacebookManager.Instance.IsGuestAccount())
        {
			showLogin = false;
			doLogin = true;
        }
		else if (WPFacebookManager.Instance.IsFacebookAccountLoggedOut())
		{
			showLogin = true;
			doLogin = false;
			LoginDialog.SetActive(true);
		}
		else if (WPFacebookManager.Instance.IsFacebookAccount())
        {
            FacebookLogin(FacebookLoginCallback);
        }
		else
        {
            // Same flags as a new-device answer in AuthDeviceIdCheckHandler, so Update saves a
            // guest file and logs in.
            checkingDeviceIdIsNew = true;
            checkingDeviceCallback = true;
        }
	}

	void FacebookLoginCallback(bool success, string err)
	{
		// Decides from the manager's logged-in state rather than from success, then still runs the
		// normal success or failure handling.
		if (WPFacebookManager.Instance.IsLoggedIn())
		{
			showLogin = false;
			doLogin = true;
		}
		else
		{
			showLogin = true;
			doLogin = false;
			LoginDialog.SetActive(true);
		}
		fblogincallback(success, err);
	}

	public void AuthFacebookHandler(Dictionary<string, object> dict, HttpStatusCode code)
	{
	}

	public void AuthDeviceIdHandler(Dictionary<string, object> dict, HttpStatusCode code)
	{
	}

	void AuthDeviceIdCheckHandler(Dictionary<string, object> dict, HttpStatusCode code)
	{
		// Without a data entry only checkingDeviceId is cleared, so the callback flags keep their
		// earlier values.
		bool hasdata = dict.ContainsKey("data");
		if (!hasdata)
		{
			checkingDeviceId = false;
			return;
		}

		Dictionary<string, object> data = (Dictionary<string, object>)dict["data"];

		if (data.ContainsKey("is_new"))
		{
			// Convert.ToBoolean takes a bool, a number (non-zero is true) or the strings true and
			// false; other values throw.
			bool isnew = Convert.ToBoolean(data["is_new"]);

			if (isnew)
			{
				checkingDeviceIdIsNew = true;
				checkingDeviceCallback = true;
			}
			else
			{
				checkingDeviceIdIsNew = false;
				checkingDeviceCallback = true;
			}
		}


		checkingDeviceId = false;
	}

	void facebookLoginSucceeded()
	{
		LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyInfo(getmyinfologincallback);
	}

	void getmyinfologincallback(string err, object obj)
	{
		LORNETIASingleton<LORNETIAFacebookManager>.Instance.TrackFacebookConnect(LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyFirstName()
																	,LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyLastName()
																	,LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyGender()
																	,LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyUserID()
																	,LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyEmail());
		
		
		if (!authorizedFacebook)
		{
			authorizedFacebook = true;
			// The account is looked up by FB.FbIdToken with type=1, and the reply goes to
			// AuthFacebookLoginHandler.
			tfServer.GetToJSON(SQSettings.SERVER_URL + "account/checkAuth/" + "?connect_id=" + FB.FbIdToken + "&type=1", AuthFacebookLoginHandler);
		}
	
	}


	void facebookLoginFailed(string error)
	{
		string title = LORNETIALocalization.Get("!!FB_LOGIN_FAIL");
		string body = LORNETIALocalization.Get("!!FB_LOGIN_FAIL_DESC");
		ShowMessageBox(title, body);
	}

	void AuthFacebookLoginHandler(Dictionary<string, object> dict, HttpStatusCode code)
	{
		
		bool hasdata = dict.ContainsKey("data");
		if (!hasdata)
		{
			return;
		}
		
		Dictionary<string, object> data = (Dictionary<string, object>)dict["data"];
		
		if (data.ContainsKey("is_new"))
		{
			bool isnew = Convert.ToBoolean(data["is_new"]);
			
			// A Facebook account unknown to the server only gets a notice; a known one takes the
			// server's player name and logs in, with the name save and fb file write left to
			// Update.
			if (isnew)
			{
				authFacebook = true;
				
				string title = LORNETIALocalization.Get("!!FB_ACCOUNT_NOTLINKED");
				string body = LORNETIALocalization.Get("!!FB_ACCOUNT_NOTLINKED_DESC");
				ShowMessageBox(title, body);
			}
			else
			{
				PlayerInfoScript.Instance.SaveData.PlayerData.PlayerName = (string)data["player_name"];
				savePlayerName = true;
				
				doLogin = true;
				
				writeFBAccount = true;
			}
		}
	}

	public void onLoginFacebookButtonClicked()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			string title = LORNETIALocalization.Get("!!NO_INTERNET_TITLE");
			string body = LORNETIALocalization.Get("!!NO_INTERNET_DESC");
			SimplePopupController.Instance.ShowMessage(title, body);
			LORNETIADebug.LogCriticalError(title + " - " + body);
			
			return;
		}

        // Unlike the startup path, this result goes straight to fblogincallback without the
        // IsLoggedIn check.
        FacebookLogin(fblogincallback);
	}

	void fblogincallback(bool success, string err)
	{
		if (success)
		{
			facebookLoginSucceeded();
		}
		else
		{
			facebookLoginFailed(err);
		}
	}
	
	/// <summary>
	/// Confirming starts a fresh guest game; No passes a null callback, so the prompt just closes.
	/// </summary>
	public void onLoginNewGameButtonClicked()
	{
		string title = LORNETIALocalization.Get("!!LOGIN_NEWGAME");
		string body = LORNETIALocalization.Get("!!LOGIN_NEWGAME_DESC");
		string btnYes = LORNETIALocalization.Get("!!YES");
		string btnNo = LORNETIALocalization.Get("!!NO");
		
		ShowPromptDialog(title, body, OnConfirmNewGame, null, btnYes, btnNo);
	}

	void OnConfirmNewGame()
	{
		// A new random GUID string becomes the player name; Update then saves it, writes the guest
		// file and logs in.
		PlayerInfoScript.Instance.SaveData.PlayerData.PlayerName = Guid.NewGuid().ToString();
		savePlayerName = true;

		doLogin = true;

		writeGuestAccount = true;
	}
	
	public void onLoginHelpButtonClicked()
	{
		string title = LORNETIALocalization.Get("!!LOGIN_HELP");
		string body = LORNETIALocalization.Get("!!LOGIN_HELP_DESC");
		
		ShowMessageBox(title, body);
	}


	/// <summary>
	/// Callers' callbacks kept between a request and its reply; each new FacebookLogin or
	/// ShowPromptDialog overwrites them.
	/// </summary>
	LORNETIAFacebookManager.LoginCallback loginCallback;
	SimplePopupController.PopupButtonCallback yesCallback;
	SimplePopupController.PopupButtonCallback noCallback;
	SimplePopupController.PopupButtonCallback closeCallback;

	void FacebookLogin(LORNETIAFacebookManager.LoginCallback callback)
	{
		facebookPlayerName = string.Empty;
		loginCallback = callback;
		WPFacebookManager.Instance.ShowLoginPopup(WPFacebookManager.LoginOrigin.FacebookController, FacebookLoginPopupDoneCallback, true);
	}

	void FacebookLoginPopupDoneCallback(int result, string err)
	{
		if (loginCallback != null)
		{
			// Only a result of 1 counts as success; 0, 2 or any other value is reported as
			// failure.
			loginCallback((result==1), err);
		}
	}

	void ShowMessageBox(string title, string body)
	{
		popup = new PopupData(title, body, MessageBoxCallback);
	}

	void MessageBoxCallback()
	{
		
	}
	
	void ShowPromptDialog(string title, string body, SimplePopupController.PopupButtonCallback yescallback, SimplePopupController.PopupButtonCallback nocallback, string yesText, string noText, bool showClosed = false, SimplePopupController.PopupButtonCallback closecallback = null)
	{
		yesCallback = yescallback;
		noCallback = nocallback;
		closeCallback = closecallback;
		// The popup gets the wrapper methods, which skip a null callback and call whichever
		// callbacks are stored in the fields when a button is pressed.
		popup = new PopupData(title, body, YesCallback, NoCallback, yesText, noText, showClosed, CloseCallback);
	
	}

	void YesCallback()
	{
		if (yesCallback != null)
		{
			yesCallback();
		}
	}

	void NoCallback()
	{
		if (noCallback != null)
		{
			noCallback();
		}
	}

	void CloseCallback()
	{
		if (closeCallback != null)
		{
			closeCallback();
		}
	}

	void ProcessFacebookUI()
	{
        if (WPFacebookManager.Instance.IsLoggedIn())
        {
            if (WPFacebookManager.Instance.GetMyPortrait() != null)
            {
                Texture2D portrait = (Texture2D)WPFacebookManager.Instance.GetMyPortrait();
                // Uses the whole texture with a centred pivot; overrideSprite replaces the shown
                // image without touching sprite.
                Sprite mySprite = Sprite.Create(portrait, new Rect(0, 0, portrait.width, portrait.height), new Vector2(0.5f, 0.5f));
                facebookProfileImage.overrideSprite = mySprite;
            }
            else
            {
                // Update redraws once the portrait exists; the name and dialogs are still set now.
                waitingForPortrait = true;
            }
            facebookProfileNameText.text = WPFacebookManager.Instance.GetMyName();

            LoggedInDialog.SetActive(true);
            NotLoggedInDialog.SetActive(false);
        }
        else
        {
            NotLoggedInDialog.SetActive(true);
            LoggedInDialog.SetActive(false);
        }
	}

	void fbsettingslogincallback(bool success, string err)
	{
		if (success)
		{
			facebookSettingsLoginSucceeded();
		}
		else
		{
			facebookSettingsLoginFailed(err);
		}
	}

	void facebookSettingsLoginSucceeded()
	{
		LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyInfo(getmyinfocallback);

    }

	void getmyinfocallback(string err, object obj)
	{
        LORNETIASingleton<LORNETIAFacebookManager>.Instance.TrackFacebookConnect(LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyFirstName(), LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyLastName(), LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyGender(), LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyUserID(), LORNETIASingleton<LORNETIAFacebookManager>.Instance.GetMyEmail());

		// Checks the account by the fb_ prefixed user ID through the session server, whereas the
		// login path sends the ID token.
		SessionManager.Instance.theSession.Server.CheckAuth("fb_" + WPFacebookManager.Instance.GetMyUserID(),
			SQServer.LoginType.FACEBOOK,AuthFacebookSettingsHandler);
	}

	public void AuthFacebookSettingsHandler(Dictionary<string, object> dict, HttpStatusCode code)
	{
		
		bool hasdata = dict.ContainsKey("data");
		if (!hasdata)
		{
			return;
		}
		Dictionary<string, object> data = (Dictionary<string, object>)dict["data"];
		
		if (data.ContainsKey("is_new"))
		{
			bool isnew = Convert.ToBoolean(data["is_new"]);
			
			if (isnew)
			{
				// first time login with fb
				// link facebook account to current account
				
				string title = LORNETIALocalization.Get("!!FB_SETTINGS_NOTLINKED");
				string body = LORNETIALocalization.Get("!!FB_SETTINGS_NOTLINKED_DESC");
				string btnYes = LORNETIALocalization.Get("!!YES");
				string btnNo = LORNETIALocalization.Get("!!NO");

				ShowPromptDialog(title, body, OnConfirmLinkAccount, null, btnYes, btnNo);
			}
			else
			{
				// Kept for OnConfirmLoadLinkedAccount; closing this prompt runs
				// OnLogoutLinkedAccount instead.
				facebookPlayerName = (string)data["player_name"];
				
				// facebook account is already linked to another account
				string title = LORNETIALocalization.Get("!!FB_SETTINGS_LINKED");
				string body = LORNETIALocalization.Get("!!FB_SETTINGS_LINKED_DESC");
				string btnYes = LORNETIALocalization.Get("!!LOAD_DATA");
				string btnNo = LORNETIALocalization.Get("!!OVERRIDE_DATA");

				ShowPromptDialog(title, body, OnConfirmLoadLinkedAccount, OnConfirmOverrideLinkedAccount, btnYes, btnNo, true, OnLogoutLinkedAccount);
			}
		}
		
	}

	void OnConfirmLoadLinkedAccount()
	{
		// The linked account's name replaces the local one; Update saves it, writes the fb file
		// and reloads the game.
		PlayerInfoScript.Instance.SaveData.PlayerData.PlayerName = facebookPlayerName;
		savePlayerName = true;

        doLinkAndReload = true;
	}

	void OnConfirmOverrideLinkedAccount()
	{
		// Remaps the Facebook token to the current session's account; only a 2xx reply continues.
		SessionManager.Instance.theSession.Auth.RemapAuthFacebook(SessionManager.Instance.theSession, FB.FbIdToken, AuthFacebookSettingsOverrideHandler);
	}
	
	/// <summary>
	/// Reached by closing the linked-account prompt: logs out and shows the unlinked view without
	/// reloading.
	/// </summary>
	void OnLogoutLinkedAccount()
	{
		WPFacebookManager.Instance.Logout();
		
		LoggedInDialog.SetActive(false);
		NotLoggedInDialog.SetActive(true);
	}

	void OnConfirmLinkAccount()
	{
		SessionManager.Instance.theSession.Auth.AuthFacebook(SessionManager.Instance.theSession, FB.FbIdToken, AuthFacebookSettingsConnectHandler);
	}

	void AuthFacebookSettingsConnectHandler(Dictionary<string, object> dict, HttpStatusCode code)
	{
		// The panel refreshes whatever status code came back.
		doLinkAndRefresh = true;
	}

	void AuthFacebookSettingsOverrideHandler(Dictionary<string, object> dict, HttpStatusCode code)
	{
		// Only 2xx codes pass: 204 continues, while 409 or 500 returns without refreshing or
		// showing the success message.
		if ((int)code < 200 || (int)code >= 300)
		{
			return;
		}

		doLinkAndRefresh = true;
		
		string successtitle = LORNETIALocalization.Get("!!FB_OVERRIDE_SUCCESS");
		string successbody = LORNETIALocalization.Get("!!FB_OVERRIDE_SUCCESS_DESC");
		ShowMessageBox(successtitle, successbody);
	}

	void facebookSettingsLoginFailed(string error)
	{
		string title = LORNETIALocalization.Get("!!FB_LOGIN_FAIL");
        string body = LORNETIALocalization.Get("!!FB_SETTINGS_FAILEDLOGIN_DESC");
		ShowMessageBox(title, body);
	}
	
	public void onFacebookConnectButtonPressed()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			string title = LORNETIALocalization.Get("!!NO_INTERNET_FB_TITLE");
			string body = LORNETIALocalization.Get("!!NO_INTERNET_FB_DESC");
			SimplePopupController.Instance.ShowMessage(title, body);
			LORNETIADebug.LogCriticalError(title + " - " + body);
			
			return;
		}

		
        FacebookLogin(fbsettingslogincallback);
    }

	public void onMultipleDevicesButtonPressed()
	{
		MultipleDevicesDialog.SetActive(true);
		LoggedInDialog.SetActive(false);
		NotLoggedInDialog.SetActive(false);
	}

	public void onFacebookLogoutButtonPressed()
	{
		string title = LORNETIALocalization.Get("!!FB_SETTINGS_LOGOUT");
		string body = LORNETIALocalization.Get("!!FB_SETTINGS_LOGOUT_DESC");
		string btnYes = LORNETIALocalization.Get("!!YES");
		string btnNo = LORNETIALocalization.Get("!!NO");
		
		ShowPromptDialog(title, body, OnFacebookLogoutConfirmed, null, btnYes, btnNo);
	}

	public void OnFacebookLogoutConfirmed()
	{
		WPFacebookManager.Instance.Logout();

		LoggedInDialog.SetActive(false);
		NotLoggedInDialog.SetActive(true);
		
		// Unlike closing the linked-account prompt, a confirmed logout also reloads the game.
		StartCoroutine(onFacebookConnectedDisconnected());
	}

	/// <summary>
	/// Input stays locked for two seconds of scaled time before the game reloads.
	/// </summary>
	public IEnumerator onFacebookConnectedDisconnected()
	{
		InputLock.Lock();
		
		yield return new WaitForSeconds(2.0f);
		
		InputLock.Unlock();
		
		SessionManager.Instance.theSession.ReloadGame();
	}
	
	public void onCloseMultipleDevicesButtonPressed()
	{
		MultipleDevicesDialog.SetActive(false);
		// Redraws the linked or unlinked view from the current login state.
		ProcessFacebookUI();
	}
	
	public void OnBackButtonPressed()
	{
		hideTween.Play();
	}
}
