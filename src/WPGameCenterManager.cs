/*
 * Keeps one persistent service manager that remembers in PlayerPrefs whether the player uses the
 * platform's game service. The UsingGooglePlay flag starts at 1, is set from each authentication
 * result and is cleared by a successful sign-out. At start-up, Init runs only while the flag is
 * above 0. Achievements are shown at once when signed in. Otherwise iPhone shows a not-signed-in
 * message, and other platforms sign in first through a one-shot handler.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;

public class WPGameCenterManager : LORNETIAGameCenterManager
{
    public static new WPGameCenterManager Instance
    {
        get
        {
            return LORNETIASingleton<LORNETIAGameCenterManager>.Instance as WPGameCenterManager;
        }
    }

    public override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        // When more than one instance exists, this one destroys itself instead of persisting and
        // initialising.
        var ins = FindObjectsOfType(typeof(WPGameCenterManager));
        if (ins.Length > 1)
        {
            Destroy(gameObject);
        }
        else
        {
            if (!PlayerPrefs.HasKey("UsingGooglePlay"))
            {
                // On the first run the flag defaults to using the service, so Init runs on the
                // first start.
                PlayerPrefs.SetInt("UsingGooglePlay", 1);
            }

            DontDestroyOnLoad(gameObject);

            base.Start();

            StartCoroutine(InitCoroutine());
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public override void OnDisable()
    {
        base.OnDisable();
    }

    protected override void UserAuthenticatedCallback(bool success)
    {
        // A failed authentication stores 0, so later starts skip Init until a sign-in succeeds
        // again.
        if (success)
        {
            PlayerPrefs.SetInt("UsingGooglePlay", 1);
        }
        else
        {
            PlayerPrefs.SetInt("UsingGooglePlay", 0);
        }

        PlayerPrefs.Save();

        base.UserAuthenticatedCallback(success);
    }

    IEnumerator InitCoroutine()
    {
        // Waits one frame after Start before reading the flag, and a missing key also counts as 1.
        yield return null;

        int usingGooglePlay = 1;
        if (PlayerPrefs.HasKey("UsingGooglePlay"))
        {
            usingGooglePlay = PlayerPrefs.GetInt("UsingGooglePlay");
        }
        if(usingGooglePlay > 0)
        {
            Init();
        }
    }
    
    /// <summary>
    /// Determines whether new APIs are available for interfacing with Game Center or
    /// Google Play.
    /// </summary>
    /// <returns><c>true</c>, if game center is available, <c>false</c> otherwise.</returns>
    public override bool IsGameCenterAvailable() { return true; }

    /// <summary>
    /// Signs out and remembers that the service is no longer in use.
    /// </summary>
    public override bool SignOut()
    {
        // The flag is cleared only when the base sign-out reports success.
        if (base.SignOut())
        {
            PlayerPrefs.SetInt("UsingGooglePlay", 0);
            PlayerPrefs.Save();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shows the achievements UI.
    /// </summary>
    public void ShowAchievementsUI()
    {
        if (Instance.IsSignedIn())
        {
            Social.ShowAchievementsUI();
        }
        else if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            ShowNotLoggedInPrompt();
        }
        else
        {
            // Removing before adding keeps the handler subscribed only once, even if this is
            // called again during a pending sign-in.
            OnLoginResponse -= OnSignInShowAchievements;
            OnLoginResponse += OnSignInShowAchievements;
            Singleton<ICWaitIndicator>.Instance.Show();
            Instance.SignIn();
        }
    }

    void OnSignInShowAchievements(bool success)
    {
        // Unsubscribes itself so it runs for this one sign-in only, and hides the wait indicator
        // shown before SignIn.
        OnLoginResponse -= OnSignInShowAchievements;
        Singleton<ICWaitIndicator>.Instance.Hide();

        if (success)
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            ShowNotLoggedInPrompt();
        }
    }

    // Show a message telling the user that they are not signed in and suggesting they sign in
    void ShowNotLoggedInPrompt()
    {
        string title = LORNETIALocalization.Get("!!ACHIEVEMENTS_NOT_LOGGED_IN_TITLE");
        string body = LORNETIALocalization.Get("!!ACHIEVEMENTS_NOT_LOGGED_IN_BODY");
        // The account name is chosen by platform and fills the placeholder in both the title and
        // the body.
        string accountString = LORNETIALocalization.Get((Application.platform == RuntimePlatform.IPhonePlayer)?"!!GAME_CENTER":"!!GOOGLE_PLAY");
        title = string.Format(title, accountString);
        body = string.Format(body, accountString);
        Singleton<SimplePopupController>.Instance.ShowMessage(title, body, false);
        // The decline key is written only the first time this message shows, and later calls leave
        // its value unchanged.
        if (!PlayerPrefs.HasKey("DeclineGooglePlaySignIn"))
        {
            PlayerPrefs.SetInt("DeclineGooglePlaySignIn", 1);
        }
    }
}
