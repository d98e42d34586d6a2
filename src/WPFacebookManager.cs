using System;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using System.IO;
using Facebook.Unity;

public class WPFacebookManager : LORNETIAFacebookManager
{
    public static WPFacebookManager Instance
    {
        get
        {
            return LORNETIASingleton<LORNETIAFacebookManager>.Instance as WPFacebookManager;
        }
    }

    // Permission requests for FB SDK
    private readonly string[] PERMISSIONS = new string[]
    {
        "email", "public_profile", "user_friends"
    };

    public override string GetURLSchemeSuffix()
    {
        string URLScheme = null;

        switch(KFFCSUtils.GetBundleID())
        {
        case "com.cymetec.whiplash":
            URLScheme = "live";
            break;
        case "com.selrito.whiplash-IAP":
            URLScheme = "iap";
            break;
        case "com.selrito.whiplash-enterprise":
            URLScheme = "enterprise";
            break;
        }

        return URLScheme;
    }

    private System.Action unlinkCallback = null;

    /// <summary>
    /// Logs out of the social network first, then asks the server to drop the link if a game
    /// session exists.
    /// </summary>
    public void Unlink(System.Action callback)
    {
        // The token is read before Logout so the server can still be told which account to
        // disconnect.
        string fbId = FbIdToken;

        Logout();

        if(Singleton<SessionManager>.Instance.IsLoggedIn())
        {
            // Only one pending unlink is kept; a second Unlink before the reply replaces the first
            // callback.
            unlinkCallback = callback;
            Singleton<SessionManager>.Instance.theSession.Auth.DisconnectAuthFacebook(Singleton<SessionManager>.Instance.theSession, fbId, DisconnectAuthFacebookCallback);
        }
        else
        {
            // With no game session there is nothing to disconnect on the server, so the caller is
            // told at once.
            callback();
        }
    }

    private void DisconnectAuthFacebookCallback(Dictionary<string, object> dict, HttpStatusCode status)
    {
        // The server reply may arrive off the main thread, so the callback is marshalled back
        // before touching game state.
        Singleton<MainThread>.Instance.Call(delegate()
        {
            unlinkCallback();
            unlinkCallback = null;
        });
    }

    public void Link()
    {
        Login(0, PERMISSIONS, LoginCallback);
    }

    /// <summary>
    /// A failed login is silently ignored, so nothing is tracked or checked on the server.
    /// </summary>
    private void LoginCallback(bool success, string err)
    {
        if (success)
        {
            Singleton<MainThread>.Instance.Call(delegate()
            {
                TrackFacebookConnect(GetMyFirstName(), GetMyLastName(), GetMyGender(), GetMyUserID(), GetMyEmail());
                Singleton<SessionManager>.Instance.theSession.Server.CheckAuth(FbIdToken, SQServer.LoginType.FACEBOOK, LoginCheckAuthCallback);
            });
        }
    }

    /// <summary>
    /// Decides what to do with a freshly logged-in social account: link it if new, do nothing if it
    /// already belongs to this player, otherwise let the player choose between the two saves.
    /// </summary>
    public void LoginCheckAuthCallback(Dictionary<string, object> dict, HttpStatusCode status)
    {
        // Replies without "data" or "is_new" end the flow with no prompt and no link.
        if (dict.ContainsKey("data"))
        {
            Dictionary<string, object> data_dict = (Dictionary<string, object>)dict["data"];
            if (data_dict.ContainsKey("is_new"))
            {
                bool isNew = Convert.ToBoolean(data_dict["is_new"]);
                if (!isNew)
                {
                    var remote_user_id = (string)data_dict["user_id"];
                    // The social account is already tied to this same player, so nothing needs to
                    // change.
                    if (remote_user_id == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId)
                    {
                        Singleton<MainThread>.Instance.Call(delegate()
                        {
                            // no prompt needed
                        });
                    }
                    else
                    {
                        // The social account belongs to another player, so the player must choose
                        // which save to keep.
                        Singleton<MainThread>.Instance.Call(ShowPromptDialog);
                    }
                }
                else
                {
                    // No account exists for this social login yet, so it is attached to the
                    // current player.
                    Singleton<MainThread>.Instance.Call(AuthFacebook);
                }
            }
        }
    }

    private void ShowPromptDialog()
    {
        var title = LORNETIALocalization.Get("!!FB_SETTINGS_LINKED");
        var body = LORNETIALocalization.Get("!!FB_SETTINGS_LINKED_DESC");
        var confirmText = LORNETIALocalization.Get("!!LOAD_DATA");
        var cancelText = LORNETIALocalization.Get("!!OVERRIDE_DATA");
        // Dismissing the prompt logs out of the social network, so the link is not left half made.
        Singleton<SimplePopupController>.Instance.ShowPrompt(title, body, OnConfirmLoadLinkedAccount, OnConfirmOverrideLinkedAccount, confirmText, cancelText,
            SimplePopupController.PopupPriority.Normal, true, Logout);
    }

    private void AuthFacebook()
    {
        Singleton<SessionManager>.Instance.theSession.Auth.AuthFacebook(Singleton<SessionManager>.Instance.theSession, FbIdToken,
            delegate(Dictionary<string, object> dict, HttpStatusCode status)
            {
                Singleton<MainThread>.Instance.Call(AuthFacebookCallback);
            });
    }

    private void AuthFacebookCallback()
    {
    }

    /// <summary>
    /// Switches to the save already linked to the social account by reloading the game under it.
    /// </summary>
    private void OnConfirmLoadLinkedAccount()
    {
        Singleton<WPAnalyticsManager>.Instance.ClearDevicePropertiesForUser();

        // Analytics properties are cleared and flagged for refill before the reload so they follow
        // the loaded player.
        PlayerInfoScript.SaveAnalyticsRepopulate(true);
        PlayerInfoScript.GenerateNewPlayerName();
        Singleton<SessionManager>.Instance.theSession.ReloadGame();
    }

    /// <summary>
    /// Keeps the current save and moves the social link onto it.
    /// </summary>
    private void OnConfirmOverrideLinkedAccount()
    {
        Singleton<SessionManager>.Instance.theSession.Auth.RemapAuthFacebook(Singleton<SessionManager>.Instance.theSession, FbIdToken,
            delegate(Dictionary<string, object> dict, HttpStatusCode status)
            {
                Singleton<MainThread>.Instance.Call(RemapAuthFacebookCallback);
            });
    }

    private void RemapAuthFacebookCallback()
    {
    }

    public void Init()
    {
        Init(InitCallback);
    }

    private void InitCallback()
    {
        Singleton<MainThread>.Instance.CallCoroutine(InitCallbackImpl);
    }

    /// <summary>
    /// Runs as a coroutine so it can wait for the game session after the social SDK is ready.
    /// </summary>
    private IEnumerator InitCallbackImpl()
    {
        // Regenerate old FB player name to Whiplash format
        if (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName.StartsWith("fb_"))
            PlayerInfoScript.GenerateNewPlayerName();

        // Login to Whiplash
        Singleton<PlayerInfoScript>.Instance.DoLogin();

        if (IsLoggedIn())
        {
            // Waits one frame at a time; if the game login never completes this loop never ends.
            while(!Singleton<SessionManager>.Instance.IsLoggedIn())
                yield return null;

            // A social login that the game session did not use for its own auth is dropped so the
            // two stay in step.
            if(Singleton<SessionManager>.Instance.theSession.authMethod != "fb")
                Logout();
        }
    }

    /// <summary>
    /// Where a login was started from; passed to the social SDK login as its origin number.
    /// </summary>
    public enum LoginOrigin
    {
        None,
        FacebookController,
    }

    /// <summary>
    /// The file, in the per-device data folder, that records how this device last signed in.
    /// </summary>
    private const string ACCOUNT_TYPE_FILE = "account_type.txt";

    private const string ACCOUNT_TYPE_GUEST = "guest";

    private const string ACCOUNT_TYPE_FACEBOOK = "fb";

    /// <summary>
    /// Records on the device how it signs in: "guest" (a device account) or "fb" (a social
    /// account). The record decides, at the next start, whether the sign-in screen logs in at once.
    /// </summary>
    public void Guest_SaveToLocalFile(string accountType)
    {
        try
        {
            File.WriteAllText(GetAccountTypePath(), accountType ?? string.Empty);
        }
        catch (IOException e)
        {
            UnityEngine.Debug.LogWarning("WPFacebookManager: could not save the account type: " + e.Message);
        }
    }

    /// <summary>
    /// This device signs in with a device account.
    /// </summary>
    public bool IsGuestAccount()
    {
        return LoadAccountType() == ACCOUNT_TYPE_GUEST;
    }

    /// <summary>
    /// This device signs in with a social account (whether or not it is logged in now).
    /// </summary>
    public bool IsFacebookAccount()
    {
        return LoadAccountType() == ACCOUNT_TYPE_FACEBOOK;
    }

    /// <summary>
    /// This device signs in with a social account that has no session now (the player logged out of
    /// it), so the player must choose how to sign in.
    /// </summary>
    public bool IsFacebookAccountLoggedOut()
    {
        return IsFacebookAccount() && !IsLoggedIn();
    }

    /// <summary>
    /// Starts the social login (the SDK shows its own login popup) with the game's permissions. The
    /// callback gets 1 when the player is logged in, 0 when the login failed or was cancelled, and
    /// the error text.
    /// </summary>
    public void ShowLoginPopup(LoginOrigin origin, Action<int, string> callback, bool altLogin)
    {
        Login((int)origin, PERMISSIONS, delegate(bool success, string err)
        {
            if (callback != null)
            {
                callback(success ? 1 : 0, err);
            }
        }, altLogin);
    }

    /// <summary>
    /// The recorded account type; empty when the device has none (a first start).
    /// </summary>
    private string LoadAccountType()
    {
        string path = GetAccountTypePath();
        try
        {
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }
        catch (IOException)
        {
            return string.Empty;
        }
    }

    private static string GetAccountTypePath()
    {
        return Path.Combine(UnityEngine.Application.persistentDataPath, ACCOUNT_TYPE_FILE);
    }
}
