/*
 * Signs the player into Google Play Games through Unity's Social API and reports the outcome
 * through OnLoginResponse. Start turns on Play Games debug logging and activates the platform.
 * SignIn reports false off Android or when IsGameCenterAvailable returns false, which it always
 * does in this class. It reports true at once for a user who is already authenticated, and
 * otherwise reports the result of Authenticate.
 */
using System;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Serialization;

public class LORNETIAGameCenterManager : LORNETIASingleton<LORNETIAGameCenterManager>
{
    public event Action<bool> OnLoginResponse;

    /// <summary>
    /// With no subscriber the result is not delivered. Instead the PlayerPrefs key
    /// DeclineGooglePlaySignIn is set to 1 if it is absent, whether the sign-in succeeded or
    /// failed.
    /// </summary>
    private void callOnLoginResponse(bool success)
    {
        if (this.OnLoginResponse != null)
        {
            this.OnLoginResponse(success);
            return;
        }

        if (PlayerPrefs.HasKey("DeclineGooglePlaySignIn"))
        {
            return;
        }

        PlayerPrefs.SetInt("DeclineGooglePlaySignIn", 1);
    }

    public virtual void Awake()
    {
    }

    public virtual void Start()
    {
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
    }

    public void Init()
    {
        this.SignIn();
    }

    public void SignIn()
    {
        RuntimePlatform platform = Application.platform;
        if (platform != RuntimePlatform.Android)
        {
            this.callOnLoginResponse(false);
            return;
        }

        if (this.IsGameCenterAvailable())
        {
            if (Social.localUser.authenticated)
            {
                this.callOnLoginResponse(true);
                return;
            }
            else
            {
                Social.localUser.Authenticate(this.UserAuthenticatedCallback);
                return;
            }
        }
        this.callOnLoginResponse(false);
    }

    protected virtual void UserAuthenticatedCallback(bool success)
    {
        this.callOnLoginResponse(success);
    }

    /// <summary>
    /// Returns true only on Android with an authenticated Play Games user, after signing that user
    /// out.
    /// </summary>
    public virtual bool SignOut()
    {
        RuntimePlatform platform = Application.platform;
        if (platform != RuntimePlatform.Android)
        {
            return false;
        }

        if (this.IsSignedIn(false))
        {
            PlayGamesPlatform.Instance.SignOut();
            return true;
        }

        return false;
    }

    public virtual void OnEnable()
    {
    }

    public virtual void OnDisable()
    {
    }

    public virtual bool IsGameCenterAvailable()
    {
        return false;
    }

    /// <summary>
    /// Reports the Play Games authentication state directly.
    /// </summary>
    public bool IsSignedIn(bool checkJailBreak = false)
    {
        return PlayGamesPlatform.Instance.IsAuthenticated();
    }
}
