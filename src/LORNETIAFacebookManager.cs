/*
 * Wraps the Facebook Unity SDK for setup, login with read permissions, fetching the signed-in
 * user's profile into static fields, loading that user's picture, and logout. Init calls FB.Init,
 * or goes straight to InitCallback, and when a session already exists it fetches the profile
 * before reporting that it is ready. Login runs a coroutine that waits out any setup in progress
 * and then starts the SDK login. On success GetMyInfo fills the profile fields and sets
 * isLoggedIn, and the caller hears back through facebookinfoonmecallback. Work that must run from
 * the frame loop, the avatar load and logout from another thread, is flagged here and done later
 * in Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Facebook.Unity;
using Cymetec;
using UnityEngine;

public class LORNETIAFacebookManager : LORNETIASingleton<LORNETIAFacebookManager>
{
    /// <summary>
    /// Pairs a user ID with its loaded texture; GetMyPortrait scans a list of these.
    /// </summary>
    public class PortraitCacheItem
    {
        public string facebookUserID;

        public Texture portrait;
    }

    public class AppRequestInfo
    {
        public string requestID;

        public string appName;

        public string appNamespace;

        public string appID;

        public string toID;

        public string toName;

        public string fromID;

        public string fromName;

        public string message;

        public string createdTime;

        public AppRequestActionType actionType;
    }

    public enum AppRequestActionType
    {
        none,
        send,
        askfor,
        turn
    }

    public delegate void LoginCallback(bool success, string err);

    public delegate void LoadPictureCallback(Texture texture);

    /// <summary>
    /// error is null on success; obj is the raw result dictionary whenever the Graph call returned
    /// one, even with an error.
    /// </summary>
    public delegate void FacebookCallback(string error, object obj);

    public delegate void GetAppRequestsCallback(List<AppRequestInfo> appRequests, object param);

    public string app_id;

    public string app_secret;

    protected string userID;

    protected string email;

    protected LoginCallback loginCallback;

    /// <summary>
    /// Only ProfilePictureCallback adds to this list, and it appends a new entry on each successful
    /// load.
    /// </summary>
    private List<PortraitCacheItem> portraitCache = new List<PortraitCacheItem>();

    /// <summary>
    /// Set true only when GetMyInfoCallback finishes without an error; IsLoggedIn also requires the
    /// SDK's own login state.
    /// </summary>
    protected bool isLoggedIn;

    /// <summary>
    /// Raised by Logout when it is called off the main thread; Update clears it and performs the
    /// logout.
    /// </summary>
    protected bool logout;

    /// <summary>
    /// Recorded in Awake, which Unity runs on the main thread, so Logout can tell whether it may
    /// log out directly.
    /// </summary>
    protected static int mainThreadId;

    protected static string myFacebookUserID;

    protected static string myFacebookEmail;

    protected static string myFacebookName;

    protected static string myFacebookLastName;

    protected static string myFacebookFirstName;

    protected static string myFacebookBirthday;

    protected static string myFacebookGender;

    /// <summary>
    /// Static single slot: a second GetMyInfo before the first response arrives replaces it, and
    /// both responses then go to the newer callback.
    /// </summary>
    protected static FacebookCallback facebookcallback;

    protected float lastAppRequestUpdateTime;

    /// <summary>
    /// With initialized, this tracks setup: both false means not started, initializing means
    /// waiting on FB.Init or the profile fetch, and initialized means done.
    /// </summary>
    protected bool initializing;

    protected bool initialized;

    protected Action initializedCallback;

    protected int loginOrigin;

    protected string appRequestActionType;

    protected Action<string, object> getFriendsCallback;

    /// <summary>
    /// Raised by GetMyInfoCallback whenever a result dictionary arrives; Update consumes it to
    /// start the picture load.
    /// </summary>
    private bool LoadProfileAvatar;

    /// <summary>
    /// Builds an ID string from the current token's user, so user 123 gives "fb_123". Returns null
    /// when there is no access token.
    /// </summary>
    public static string FbIdToken
    {
        get
        {
            if (AccessToken.CurrentAccessToken == null)
            {
                return null;
            }
            return "fb_" + AccessToken.CurrentAccessToken.UserId;
        }
    }

    public void SetLoginOrigin(int l)
    {
        loginOrigin = l;
    }

    public virtual void Awake()
    {
        base.Awake();
        mainThreadId = Thread.CurrentThread.ManagedThreadId;
    }

    /// <summary>
    /// When setup is already done or still running, the given callback runs at once. The callback
    /// stored by the first Init is not replaced.
    /// </summary>
    public void Init(Action initializedcallback = null)
    {
        if (!initialized && !initializing)
        {
            initializing = true;
            initializedCallback = initializedcallback;
            if (!FB.IsInitialized)
            {
                FB.Init(InitCallback);
            }
            else
            {
                InitCallback();
            }
        }
        else if (initializedcallback != null)
        {
            initializedcallback();
        }
    }

    /// <summary>
    /// When a session already exists, the state flips back to initializing so that LoginCoroutine
    /// keeps waiting until the profile has been fetched.
    /// </summary>
    private void InitCallback()
    {
        initialized = true;
        initializing = false;
        if (FB.IsLoggedIn)
        {
            initialized = false;
            initializing = true;
            GetMyInfo(GetMyInfoAfterInitCallback);
        }
        else if (initializedCallback != null)
        {
            initializedCallback();
        }
    }

    /// <summary>
    /// Finishes setup whether or not the profile fetch succeeded; err is ignored.
    /// </summary>
    public void GetMyInfoAfterInitCallback(string err, object obj)
    {
        initialized = true;
        initializing = false;
        if (initializedCallback != null)
        {
            initializedCallback();
        }
    }

    public virtual string GetURLSchemeSuffix()
    {
        return null;
    }

    public void Login(int loginorigin, string[] permissions, LoginCallback callback, bool altLogin = false)
    {
        StartCoroutine(LoginCoroutine(loginorigin, permissions, callback, altLogin));
    }

    /// <summary>
    /// Waits one frame per loop while setup runs. If setup has not completed, the coroutine ends
    /// without starting a login or calling the callback.
    /// </summary>
    private IEnumerator LoginCoroutine(int loginorigin, string[] permissions, LoginCallback callback, bool altLogin)
    {
        loginOrigin = loginorigin;
        if (!initialized && !initializing)
        {
            Init();
        }
        while (initializing)
        {
            yield return null;
        }
        if (!initialized)
        {
            yield break;
        }
        // There is one login callback slot, so a newer Login replaces the pending caller.
        loginCallback = callback;
        FB.LogInWithReadPermissions(permissions, FacebookLoginCallback);
    }

    /// <summary>
    /// Clears the slot only if it still holds this caller's delegate, so a caller cannot detach a
    /// different pending login.
    /// </summary>
    public void RemoveLoginCallback(LoginCallback callback)
    {
        if (loginCallback == callback)
        {
            loginCallback = null;
        }
    }

    /// <summary>
    /// A successful login is not reported yet: the profile is fetched first and
    /// facebookinfoonmecallback reports it. A failure reports result.Error and clears the slot.
    /// </summary>
    private void FacebookLoginCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            GetMyInfo(facebookinfoonmecallback);
            return;
        }
        isLoggedIn = false;
        if (loginCallback != null)
        {
            loginCallback(false, result.Error);
            loginCallback = null;
        }
    }

    /// <summary>
    /// Off the main thread this only sets a flag, and the next Update calls DoLogout.
    /// </summary>
    public virtual void Logout()
    {
        if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
        {
            DoLogout();
        }
        else
        {
            logout = true;
        }
    }

    protected virtual void DoLogout()
    {
        FB.LogOut();
        isLoggedIn = false;
    }

    public bool IsLoggedIn()
    {
        return FB.IsLoggedIn && isLoggedIn;
    }

    public string GetMyUserID()
    {
        return myFacebookUserID;
    }

    public string GetMyEmail()
    {
        return myFacebookEmail;
    }

    public string GetMyName()
    {
        return myFacebookName;
    }

    public string GetMyLastName()
    {
        return myFacebookLastName;
    }

    public string GetMyFirstName()
    {
        return myFacebookFirstName;
    }

    public string GetMyBirthday()
    {
        return myFacebookBirthday;
    }

    public string GetMyGender()
    {
        return myFacebookGender;
    }

    /// <summary>
    /// Linear scan that returns the first entry for the current user ID, or null before any picture
    /// has loaded.
    /// </summary>
    public Texture GetMyPortrait()
    {
        foreach (PortraitCacheItem item in portraitCache)
        {
            if (item.facebookUserID == GetMyUserID())
            {
                return item.portrait;
            }
        }
        return null;
    }

    public void GetMyInfo(FacebookCallback callback)
    {
        facebookcallback = callback;
        FB.API("me?fields=id,name,email,first_name,last_name,gender", HttpMethod.GET, GetMyInfoCallback);
    }

    /// <summary>
    /// Turns the profile response into an error string (obj) and the raw dictionary (obj2). The
    /// error comes from the SDK, from a missing dictionary, from an "error" entry, or from a
    /// missing "id", checked in that order. Once an error is set, every later field is cleared to
    /// empty. For example, {"id":"42","name":"A"} sets user ID "42" and name "A", leaves the other
    /// fields empty, and marks the user as logged in.
    /// </summary>
    private void GetMyInfoCallback(IGraphResult result)
    {
        string obj = null;
        object obj2 = null;
        if (string.IsNullOrEmpty(result.Error))
        {
            IDictionary<string, object> resultDictionary = result.ResultDictionary;
            if (resultDictionary != null)
            {
                obj2 = resultDictionary;
                if (resultDictionary.ContainsKey("error"))
                {
                    // The error entry is read only when it is a Dictionary<string, object>;
                    // anything else falls back to the localized unknown-error text.
                    Dictionary<string, object> dictionary = resultDictionary["error"] as Dictionary<string, object>;
                    if (dictionary != null && dictionary.ContainsKey("message"))
                    {
                        obj = (dictionary["message"] as string);
                    }
                    if (obj == null)
                    {
                        obj = LORNETIALocalization.Get("!!FB_UNKNOWN_ERROR");
                    }
                }
                // On an error the user ID keeps its previous value, unlike the other fields, which
                // are cleared.
                if (obj == null && resultDictionary.ContainsKey("id"))
                {
                    myFacebookUserID = resultDictionary["id"].ToString();
                }
                else if (obj == null)
                {
                    obj = "response did not contain ID";
                }
                if (obj == null && resultDictionary.ContainsKey("email"))
                {
                    myFacebookEmail = resultDictionary["email"].ToString();
                }
                else
                {
                    myFacebookEmail = string.Empty;
                }
                if (obj == null && resultDictionary.ContainsKey("name"))
                {
                    myFacebookName = resultDictionary["name"].ToString();
                }
                else
                {
                    myFacebookName = string.Empty;
                }
                if (obj == null && resultDictionary.ContainsKey("last_name"))
                {
                    myFacebookLastName = resultDictionary["last_name"].ToString();
                }
                else
                {
                    myFacebookLastName = string.Empty;
                }
                if (obj == null && resultDictionary.ContainsKey("first_name"))
                {
                    myFacebookFirstName = resultDictionary["first_name"].ToString();
                }
                else
                {
                    myFacebookFirstName = string.Empty;
                }
                if (obj == null && resultDictionary.ContainsKey("birthday"))
                {
                    myFacebookBirthday = resultDictionary["birthday"].ToString();
                }
                else
                {
                    myFacebookBirthday = string.Empty;
                }
                if (obj == null && resultDictionary.ContainsKey("gender"))
                {
                    myFacebookGender = resultDictionary["gender"].ToString();
                }
                else
                {
                    myFacebookGender = string.Empty;
                }
                // Raised whenever a dictionary came back, even with an error; the later picture
                // load checks FB.IsLoggedIn itself.
                LoadProfileAvatar = true;
            }
            else
            {
                obj = LORNETIALocalization.Get("!!FB_GET_INVALID_RESPONSE");
            }
        }
        else
        {
            obj = result.Error;
        }
        // isLoggedIn is only ever raised here; an error leaves its previous value.
        if (obj == null)
        {
            isLoggedIn = true;
        }
        if (facebookcallback != null)
        {
            facebookcallback(obj, obj2);
        }
    }

    /// <summary>
    /// Reports success as err == null to the pending login caller, once, and then empties the slot.
    /// </summary>
    public void facebookinfoonmecallback(string err, object obj)
    {
        if (loginCallback != null)
        {
            loginCallback(err == null, err);
            loginCallback = null;
        }
    }

    private void FB_LoadProfileAvatar()
    {
        if (FB.IsLoggedIn)
        {
            string pictureURL = FBUtil.GetPictureURL("me", 128, 128);
            LoadPicture(pictureURL, ProfilePictureCallback);
        }
    }

    /// <summary>
    /// A null texture sends the same 128x128 request again, and this repeats for as long as the
    /// loads return null.
    /// </summary>
    private void ProfilePictureCallback(Texture texture)
    {
        if (texture == null)
        {
            string pictureURL = FBUtil.GetPictureURL("me", 128, 128);
            LoadPicture(pictureURL, ProfilePictureCallback);
        }
        else
        {
            PortraitCacheItem portraitCacheItem = new PortraitCacheItem();
            portraitCacheItem.facebookUserID = GetMyUserID();
            portraitCacheItem.portrait = texture;
            // A repeat load for the same user appends another entry, and GetMyPortrait keeps
            // returning the earliest one.
            portraitCache.Add(portraitCacheItem);
        }
    }

    /// <summary>
    /// Waits on KFFWWWManager's download coroutine and passes a null texture when no WWW object
    /// came back.
    /// </summary>
    private IEnumerator LoadPictureEnumerator(string url, LoadPictureCallback callback)
    {
        KFFWWWManager.WWWInfo info = LORNETIASingleton<KFFWWWManager>.Instance.newWWW(url);
        yield return LORNETIASingleton<KFFWWWManager>.Instance.StartCoroutine(LORNETIASingleton<KFFWWWManager>.Instance.WaitForWWWCoroutine(info));
        callback(info.www?.texture);
    }

    /// <summary>
    /// Two steps: the Graph call returns data describing the picture, FBUtil extracts the image URL
    /// from it, and that URL is then downloaded. On a Graph error the error is logged and the
    /// callback is not called.
    /// </summary>
    public void LoadPicture(string url, LoadPictureCallback callback)
    {
        FB.API(url, HttpMethod.GET, delegate(IGraphResult result)
        {
            if (result.Error != null)
            {
                FBUtil.LogError(result.Error);
            }
            else
            {
                string url2 = FBUtil.DeserializePictureURLObject(result.ResultDictionary);
                StartCoroutine(LoadPictureEnumerator(url2, callback));
            }
        });
    }

    /// <summary>
    /// Gender is compared without regard to case; null or any other value maps to Other. The birth
    /// day, month and year are always passed as 0.
    /// </summary>
    public void TrackFacebookConnect(string firstname, string lastname, string genderStr, string id, string email)
    {
        int bDay = 0;
        int bMonth = 0;
        int bYear = 0;
        Gender gender;
        if (genderStr != null && genderStr.ToLower() == "male")
        {
            gender = Gender.Male;
        }
        else if (genderStr != null && genderStr.ToLower() == "female")
        {
            gender = Gender.Female;
        }
        else
        {
            gender = Gender.Other;
        }
        AnalyticsService.Instance.TrackConnect("Facebook", firstname, lastname, gender, bDay, bMonth, bYear, id, email);
    }

    public string GetAccessToken()
    {
        return AccessToken.CurrentAccessToken.TokenString;
    }

    public void Reset()
    {
        Logout();
    }

    /// <summary>
    /// The avatar flag is cleared after starting the request, while the logout flag is cleared
    /// before DoLogout runs.
    /// </summary>
    public void Update()
    {
        if (LoadProfileAvatar)
        {
            FB_LoadProfileAvatar();
            LoadProfileAvatar = false;
        }
        if (logout)
        {
            logout = false;
            DoLogout();
        }
    }

    public virtual void ShowAppRequestsDialog(string title, string message, string action_type = null, string object_id = null, string to_id = null, string suggestions = null)
    {
    }

    public void GetAppRequests(GetAppRequestsCallback cb, object param = null)
    {
        if (cb != null)
        {
            cb(null, param);
        }
    }

    /// <summary>
    /// Returns null both for a missing key and for a key stored with a null value.
    /// </summary>
    private object GetValueFromDict(Dictionary<string, object> dict, string key)
    {
        if (dict.ContainsKey(key))
        {
            return dict[key];
        }
        return null;
    }

    public void DeleteAppRequest(string requestID, Action<bool> cb = null)
    {
    }

    /// <summary>
    /// Treats the whole string as a query string and splits it on '&amp;' and then '='. Pieces
    /// without '=' are skipped, text after a second '=' is dropped, and a later duplicate key
    /// overwrites an earlier one. For example "a=1&amp;b=x%20y&amp;c" gives {a:"1", b:"x y"}. A
    /// null or empty url returns null.
    /// </summary>
    public static Dictionary<string, string> ParseFacebookDialogURL(string url)
    {
        Dictionary<string, string> dictionary = null;
        if (!string.IsNullOrEmpty(url))
        {
            // The first slot is empty and the url sits at index 1, so the length check below
            // always passes.
            string[] array = new string[2]
            {
                string.Empty,
                url
            };
            dictionary = new Dictionary<string, string>();
            if (array != null && array.Length >= 2)
            {
                array = array[1].Split('&');
                string[] array2 = array;
                foreach (string text2 in array2)
                {
                    string[] array3 = text2.Split('=');
                    if (array3.Length >= 2)
                    {
                        string key = WWW.UnEscapeURL(array3[0]);
                        string value = WWW.UnEscapeURL(array3[1]);
                        dictionary[key] = value;
                    }
                }
            }
            return dictionary;
        }
        return dictionary;
    }
}
