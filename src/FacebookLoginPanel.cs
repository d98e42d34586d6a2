/*
 * Drives a Unity panel that logs the player into Facebook as soon as it starts, shows progress and
 * the outcome, and reports the result. Start hides every control and calls FacebookLogin. The
 * manager's init and login callbacks then set loginDone, loginSuccess, loginError and message, and
 * Update polls these each frame to choose which controls to show. Button clicks, the autologin
 * path or a 120-second timeout end the flow. Done and SkipLogin hand the result to the callback
 * set by SetFacebookLoginCallback when there is one and otherwise call Close, as GoToPrevScreen
 * always does; Close destroys the panel and passes a result code and loginError to DoneCallback.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class FacebookLoginPanel : MonoBehaviour
{
    /// <summary>
    /// Signature for a caller that wants the outcome itself; when one is set, Done and SkipLogin
    /// call it instead of closing the panel.
    /// </summary>
    public delegate void FacebookLoginCallback (bool success,string err);

	public GameObject   NextScreen;
	public Text			labelMessage;
	public Button		buttonOK;
	public Button		buttonCancel;
	public UnityEngine.UI.Button		buttonLogout;
    public UnityEngine.UI.Button		buttonAltLogin;
    public UnityEngine.UI.Button		buttonSkipLogin;

    /// <summary>
    /// Receives the Close result code (0 for cancel, logout, failure or timeout, 1 for a completed
    /// login, 2 for a skip) together with the last login error.
    /// </summary>
    public System.Action<int,string> DoneCallback { get; set; }
	/// <summary>
	/// Passed through to the manager's Login call; the alternate-login button overwrites it with 5.
	/// </summary>
	public int LoginOrigin { get; set; }
    private FacebookLoginPanel.FacebookLoginCallback facebookLoginCallback = null;

	private bool	loginDone=false;
	private bool	loginSuccess=false;
	private string	loginError="";
	private string	message="";
	private GameObject nextScreen;
	/// <summary>
	/// Time.time of the previous polled frame, or -1 when there is no valid previous sample, so
	/// that the next frame adds nothing to timer.
	/// </summary>
	private float lastUpdate = -1.0f;
	/// <summary>
	/// Seconds spent waiting for login, summed frame by frame in Update; once it passes
	/// TIMEOUT_SECONDS the panel gives up.
	/// </summary>
	private float timer = 0;
	private static float TIMEOUT_SECONDS = 120.0f;

    /// <summary>
    /// When set, login results go straight to Done without waiting for OK, and the skip button is
    /// offered.
    /// </summary>
    private bool autologin = false;
    /// <summary>
    /// Set by Done and SkipLogin so that Update stops touching the panel once the result has been
    /// handed off.
    /// </summary>
    private bool done = false;
    private bool altLogin = false;
    public bool Autologin 
    { 
        set 
        {
            autologin = value;
        } 
    }
  
	void Start ()
	{
		if (labelMessage != null)
			labelMessage.gameObject.SetActive(false);
		if (buttonOK != null)
			buttonOK.gameObject.SetActive(false);
		if (buttonCancel != null)
			buttonCancel.gameObject.SetActive(false);
		if (buttonLogout != null)
			buttonLogout.gameObject.SetActive(false);
        if (buttonAltLogin != null)
            buttonAltLogin.gameObject.SetActive (false);
        if(buttonSkipLogin != null)
            buttonSkipLogin.gameObject.SetActive(false);

		// Resetting the timeout state here gives each new panel the full timeout.
		lastUpdate = -1.0f;
		timer = 0;

		FacebookLogin();
	}

	void GoToNextScreen(GameObject nextscreen) {
		nextScreen = nextscreen;
	}

    void Update() 
    {
        if(done) return;
		
		// A pending next screen takes priority over everything else: it is spawned and this panel
		// is removed.
		if (nextScreen != null) {
			Instantiate(nextScreen);
			Destroy(transform.gameObject);
			return;
		}

		// Result layout: show the message, OK and alternate login; show logout only after a
		// success, and skip only when autologin is on and the login failed.
		if (loginDone) {
			if (labelMessage != null) {
				labelMessage.gameObject.SetActive(true);
				labelMessage.text = message;
			}

			if (buttonOK != null)
				buttonOK.gameObject.SetActive(true);
			if (buttonCancel != null)
				buttonCancel.gameObject.SetActive(false);
			if (buttonLogout != null)
				buttonLogout.gameObject.SetActive(loginSuccess);
			if (buttonAltLogin != null)
				buttonAltLogin.gameObject.SetActive(true);
            if(buttonSkipLogin != null)
                buttonSkipLogin.gameObject.SetActive(autologin && !loginSuccess);
		} else {
			if (labelMessage != null) {
				labelMessage.gameObject.SetActive(true);
				labelMessage.text = LORNETIALocalization.Get ("!!FB_LOGGING");
			}

			if (buttonOK != null)
				buttonOK.gameObject.SetActive(false);
			if (buttonCancel != null)
				buttonCancel.gameObject.SetActive(true);
			if (buttonLogout != null)
				buttonLogout.gameObject.SetActive(false);
			if (buttonAltLogin != null)
				buttonAltLogin.gameObject.SetActive(false);
            if(buttonSkipLogin != null)
                buttonSkipLogin.gameObject.SetActive(autologin);

			// Check for timeout
			if (lastUpdate >= 0)
			{
				// Adds the time since the previous frame; for example, frames at 10.0 s and 10.5 s
				// add 0.5 s.
				float time = UnityEngine.Time.time - lastUpdate;
				timer += time;
			}
			lastUpdate = UnityEngine.Time.time;
			// On timeout the player sees a failure popup, the error is logged and the panel closes
			// with result 0.
			if (timer > TIMEOUT_SECONDS)
			{
				Singleton<SimplePopupController>.Instance.ShowMessage ( LORNETIALocalization.Get("!!FB_ERROR")
				                                                      , LORNETIALocalization.Get("!!FB_LOGIN_FAIL")
				                                                      , null
				                                                      , LORNETIALocalization.Get("!!OK")
                                                                      , SimplePopupController.PopupPriority.Normal );

				LORNETIADebug.LogCriticalError(LORNETIALocalization.Get("!!FB_ERROR") + " - " + LORNETIALocalization.Get("!!FB_LOGIN_FAIL"));
				GoToPrevScreen();
			}
		}
	}

	/// <summary>
	/// Pausing discards the previous sample, so time spent in the background does not count toward
	/// the timeout.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		lastUpdate = -1.0f;
	}

	/// <summary>
	/// Only records the alt flag and starts manager init; the actual login decision is made in
	/// FacebookInitCallback once init completes.
	/// </summary>
	void FacebookLogin(bool altlogin = false)
	{
		altLogin = altlogin;

		LORNETIAFacebookManager mgr = LORNETIAFacebookManager.Instance;

		mgr.Init(FacebookInitCallback);
	}

	void FacebookInitCallback()
	{
		LORNETIAFacebookManager mgr = LORNETIAFacebookManager.Instance;
		// An existing session counts as success and only needs the profile fetched; otherwise a
		// fresh login is requested with these permissions.
		if (mgr.IsLoggedIn()) {
			loginSuccess = true;
			loginError = null;
			mgr.GetMyInfo(getmyinfocallback);
		} else {
			string[] scope = {"email","public_profile","user_friends"};
			mgr.Login (LoginOrigin, scope, fblogincallback, altLogin);
		}
	}

	/// <summary>
	/// The error argument is not checked: loginSuccess was already set before GetMyInfo was called,
	/// so this always produces the logged-in message.
	/// </summary>
	void getmyinfocallback(string err, object obj) {
		loginDone = true;
		message = string.Format (LORNETIALocalization.Get("!!FB_LOGGED_AS"), LORNETIAFacebookManager.Instance.GetMyName());
		if (autologin) {
			loginDone = false;
			Done();
		}
	}

	/// <summary>
	/// Stores the outcome for Update to display; with autologin, either outcome is handed to Done
	/// at once.
	/// </summary>
	void fblogincallback(bool success, string err) {
		loginDone = true;
		loginSuccess = success;
		loginError = err;
		if (success) {
			message = string.Format (LORNETIALocalization.Get("!!FB_LOGGED_AS"), LORNETIAFacebookManager.Instance.GetMyName());
			if (autologin) {
				loginDone = false;
				Done();
			}
		} else {
			message = LORNETIALocalization.Get("!!FB_LOGIN_FAIL");
            if(autologin)
            {
                loginDone = false;
                Done();
            }
		}
	}

	public void OnButtonClicked(UnityEngine.UI.Button button)
	{
		if (button == buttonOK) {
            Done();
		} else if (button == buttonCancel) {
			GoToPrevScreen();
		} else if (button == buttonLogout) {
			// Logging out clears the result, marks the save as not using Facebook, saves it and
			// closes with 0.
			loginDone = false;
			loginSuccess = false;
			loginError = null;
			LORNETIAFacebookManager.Instance.Logout();

            PlayerInfoScript playerInfo = Singleton<PlayerInfoScript>.Instance;
            playerInfo.SaveData.PlayerData.UsingFacebook = false;
            playerInfo.SaveWP(null);

            GoToPrevScreen();
        } else if (button == buttonAltLogin) {
			// Logs out first, so the following login with the alternate flag starts without a
			// session.
			loginDone = false;
			loginSuccess = false;
			loginError = null;
			LORNETIAFacebookManager.Instance.Logout();

			LoginOrigin = 5;
			FacebookLogin(true);
        } else if (button == buttonSkipLogin) {
            SkipLogin();
        }
    }

    /// <summary>
    /// Notifies PlayerInfoScript only on success; without a callback, a failure closes with 0 and a
    /// success with 1.
    /// </summary>
    private void Done() {
        if (loginSuccess) {
            Singleton<PlayerInfoScript>.Instance.OnFacebookLogin();
        }

        if (facebookLoginCallback != null) {
            facebookLoginCallback(loginSuccess, loginError);
        } else {
            if (!loginSuccess)
                GoToPrevScreen();
            else
                Close(1);
        }
        done = true;
    }

    private void SkipLogin() {
        if (facebookLoginCallback != null) {
            facebookLoginCallback(loginSuccess, loginError);
        } else {
            Close(2);
        }
        // Whichever path ran, the save's Facebook flag follows whether a session currently exists.
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UsingFacebook = WPFacebookManager.Instance.IsLoggedIn();
        done = true;
    }

	void GoToPrevScreen()
	{
		Close(0);
	}

    public void SetFacebookLoginCallback(FacebookLoginPanel.FacebookLoginCallback cb) {
        facebookLoginCallback = cb;
    }

    /// <summary>
    /// Unity defers Destroy until the end of the frame, so DoneCallback still runs on this
    /// component.
    /// </summary>
    public void Close(int result) {
        if (gameObject != null)
            Destroy(gameObject);

        if(DoneCallback != null)
            DoneCallback(result, loginError);
    }
}
