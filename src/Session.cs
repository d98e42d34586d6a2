/*
 * Runs the client side of a server session: the constructor builds the server, web-file server and
 * auth objects, then starts login through the nested Authorizing class. Network callbacks store
 * their results in lock-guarded dictionaries keyed by request name. OnUpdate, called once per
 * frame, polls the login result and then drains queued file responses through
 * ProcessAsyncResponse, which branches on the key. A successful game load starts a chain of server
 * operations in which each callback starts the next. The chain ends by setting IsGetResourceDone.
 * Feature-gate changes are posted one at a time, and later changes are folded into a single
 * pending value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System;
using MiniJSON;
using Multiplayer;

public class Session
{
  /// <summary>
  /// Averages the frame rate over windows of `frequency` seconds. Update must be called once per
  /// frame, and Framerate reports the average of the last completed window.
  /// </summary>
  public class FramerateWatcher
  {
    public FramerateWatcher ()
    {
    }
    
    public void Update() {
      // Each frame adds its instantaneous rate, scaled by timeScale. For example, a 0.02 s frame
      // at timeScale 1 adds 50, while a paused frame (timeScale 0) adds 0 but still counts toward
      // `frames`.
      accum += Time.timeScale / Time.deltaTime;
      frames++;
      
      waitTime += Time.deltaTime;
      // A window closes once the accumulated time exceeds `frequency`. At a steady 0.02 s per
      // frame with frequency 0.5, this happens on the 26th frame, giving 26*50/26 = 50. Resetting
      // waitTime to 0 discards the overshoot past 0.5.
      if ( waitTime > frequency ) {
        waitTime = 0f;
        prevWindowsFPS = accum / (float) frames;
        
        accum = 0f;
        frames = 0;
      }
    }
    
    /// <summary>
    /// Returns 0 until the first window has completed.
    /// </summary>
    public float Framerate {
      get {
        return prevWindowsFPS;
      }
    }
    
    public float frequency = 0.5f;
    
    private float accum = 0;
    private int frames = 0;
    private float waitTime = 0;
    private float prevWindowsFPS = 0;
  }

  // Network keys
  private const string LOAD_GAME = "loadGame";
  /// <summary>
  /// These keys name the request sent through `game` and also key the stored responses that
  /// ProcessAsyncResponse compares against.
  /// </summary>
  private const string DELETE_GAME = "deleteGame";
  private const string GET_USERINFO = "getUserInfo";
  private const string GET_SERVERVERSION = "getServerVersion";
  private const string GET_MESSAGES_LIST = "getMessagesList";
  private const string GET_MESSAGE = "getMessage";

  /// <summary>
  /// Sends the same server-version request as GET_SERVERVERSION under a different key, and
  /// ProcessAsyncResponse handles both keys in the same branch.
  /// </summary>
  private const string TEST_CONNECTIVITY = "testConnectivity";

  // events
  public static event Action<Dictionary<string, object>> OnServerSettingsLoaded;
  /// <summary>
  /// isPostingFeatureGate is true while a post awaits its reply; featureGateStrPending holds the
  /// latest string that arrived in the meantime.
  /// </summary>
  private bool isPostingFeatureGate;
  private string featureGateStrPending;

  /// <summary>
  /// Subscribed to LeanplumVars in the constructor, and ignores updates until a player exists. If a
  /// post is already in flight, only the newest string is kept. For example, updates A, B and C
  /// arriving while A is posting result in A being sent and then C.
  /// </summary>
  private void OnFeatureGatesUpdated(string featureGateStr, IEnumerable<string> unused)
  {
    if(!PlayerIsLoggedIn())
      return;

    if( isPostingFeatureGate )
    {
      featureGateStrPending = featureGateStr;
      return;
    }
    isPostingFeatureGate = true;

    // These will get serialized into the player save file when gateStr = "server"
    Server.PostFeatureGateUpdate(featureGateStr, (dict, status) => {
      // The flag is cleared whatever the reply status, then any pending string is sent by
      // re-entering this method, which starts the next post.
      isPostingFeatureGate = false;
      if (featureGateStrPending != null)
      {
        string str = featureGateStrPending;
        featureGateStrPending = null;

        OnFeatureGatesUpdated(str, null);
      }
    });
  }
  
  //handles async networking responses
  public void ProcessAsyncResponse(string key) {
    // Takes and removes the stored file response for this key. Null means nothing is stored, so
    // the call does nothing, not even resetting AccessDone.
    TFWebFileResponse response = CheckAsyncFileRequest(key);
    if (response != null) {
      // Every status, good or bad, is reported to the health monitor.
      LORNETIAHttpHealthMonitor.UpdateStatus(response.StatusCode);
      if (key == LOAD_GAME) {
        if ((int)response.StatusCode == 200) {
          string data = response.Data;
          TFUtils.DebugLog("Server returned success (gamedata). Loading from network response");
          Dictionary<string,object> dict = response.GetAsJSONDict();
          // The payload must parse as a dictionary containing "version". Otherwise it is only
          // logged, and loginCompletedWithoutError is not set here.
          if(dict != null && dict.ContainsKey("version"))
          {
            Dictionary<string, object> clientData;
            string saveState = PlayerInfoScript.GetClientDataFromDict(dict, out clientData);

            if(saveState != null)
            {
              // Server defaults to returning the default/new save file if
              // the user does not have one already. So if saveState is
              // "new", then save the new save file to the dictionary, so
              // the save below will record the proper information.
              if(saveState.StartsWith("new"))
              {
                // A fresh save named after the player id is written into clientData, and `dict` is
                // re-serialized into `data`, which replaces the raw response text saved locally
                // below.
                PlayerSaveData newSaveFile = new PlayerSaveData();
                newSaveFile.PlayerData.PlayerName = ThePlayer.playerId;
                Singleton<PlayerInfoScript>.Instance.InitNewSaveFile(newSaveFile);

                string newSaveFileStr = Singleton<PlayerInfoScript>.Instance.Serialize(newSaveFile);
                clientData["client_data"] = newSaveFileStr;
                string newData = Json.Serialize(dict);
                data = newData;
              }

              // The flag chooses between one merged user-data request and the step-by-step chain
              // that starts with a currency refresh.
              if (GameConstants.ENABLE_GEARINC_MERGE_LOAD_DATA_REQUEST)
              {
                RequestGetAllUserData();
              }
              else
              {
                Singleton<CurrencyManager>.Instance.RefreshCurrency(RequestGetXP);
              }
            }
            else
            {
              TFUtils.DebugLog("Server returned save game with no client_data: " + response.Data);
            }

            // save the multiplayer and game data locally
            // The data saved is not quite identical to the data loaded below. Shhh.
            game.SaveLocally(data);

            // The same flag decides whether player data waits for blueprint initialization in
            // SessionManager or is loaded immediately.
            if (GameConstants.ENABLE_GEARINC_MERGE_LOAD_DATA_REQUEST)
            {
              // Init after get blueprint callback
              InitPlayerDataWaitForBlueprint(dict);
            }
            else
            {
              // initialize player data
              PlayerInfoScript.Load(dict);
            }

            SessionManager.loginCompletedWithoutError = true;
          }
          else
          {
            TFUtils.DebugLog("Server returned invalid gamedata: " + response.Data);        
          }
        } else {
          TFUtils.DebugLog("Server returned status " + response.StatusCode + ". Loading from local data");     
          // Only 404 and 304 count as a login completed without error. Any other status shows a
          // popup whose Retry button calls SessionManager.LoadFromServer.
          SessionManager.loginCompletedWithoutError = ((int)response.StatusCode == 404 ||(int)response.StatusCode == 304 );
          if((int)response.StatusCode == 404)
          {
            TFUtils.DebugLog("Initializing new game");
            // A 404 is treated as "no saved game", and the stored ETag file is deleted.
            WebFileServer.DeleteETagFile();
          }
          else
          if((int)response.StatusCode == 304)
          {
            TFUtils.DebugLog("What is going on? This is not an expected outcome: response status "+response.StatusCode+" Network down: "+response.NetworkDown);
            WebFileServer.DeleteETagFile();
          }
          else
          {
            TFUtils.DebugLog("What is going on? This is not an expected outcome: response status "+response.StatusCode+" Network down: "+response.NetworkDown);

            // request a retry.
            LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShowMessage(
              "Connection Error",
            "Unable to connect to server. Please check your Internet connection and try again",
              new SimplePopupController.PopupButtonCallback(Singleton<SessionManager>.Instance.LoadFromServer),
              "Retry"
            );
          }
        }
      }
      else if(key == DELETE_GAME)
      {
        // The delete result is only logged; no state changes either way.
        if ((int)response.StatusCode == 200)
        {
          TFUtils.DebugLog("Server returned success (delete game).");
        }
        else
        {
          TFUtils.DebugLog("Server returned status " + response.StatusCode + ". Nothing we can do....");
        }
      }
      else if (key == GET_SERVERVERSION || key == TEST_CONNECTIVITY)
      {
        // A failed version request sets the version to 0.0, while a successful one parses it with
        // ProcessVersionData.
        if ((int)response.StatusCode == 200)
        {
          if(game != null)
            game.MyServerVersion = ProcessVersionData(response.Data);
        } else {
          game.MyServerVersion = new Version(0, 0);
        }
      }
      else if (key == GET_USERINFO || key == GET_MESSAGE)
      {
        // User info is stored as the raw response text. A message is appended after
        // ProcessMessageData, which also requests the next message. On failure, MyUserInfo gets an
        // error JSON for both keys.
        if ((int)response.StatusCode == 200)
        {
          TFUtils.DebugLog("Server returned success (" + key + "). Loading from network response");
          if ( game != null )
          {
            TFUtils.DebugLog("Return = "+response.Data);
            switch (key)
            {
              case GET_USERINFO:
                game.MyUserInfo = response.Data;
                break;
              case GET_MESSAGE:
                game.MyMessages.Add(ProcessMessageData(response.Data));
                break;
            }
          }
        }
        else
        {
          TFUtils.DebugLog("Server returned status " + response.StatusCode + ". Nothing we can do....");
          game.MyUserInfo = "{\"error\":\"no data\"}";
        }
      }
      
      // Marks the game's access finished for every handled key; AddAsyncFileResponse sets it back
      // to false when a response is queued.
      game.AccessDone = true;
    }
  }

  private void InitPlayerDataWaitForBlueprint(Dictionary<string, object> dict)
  {
    Singleton<SessionManager>.Instance.InitPlayerDataAfterBlueprintInit(dict);
  }

  /// <summary>
  /// Merged path: a single request fetches all user data, then its callback fetches the player
  /// profile. BlockTillMessage receives the operation before Execute, so the wait is registered
  /// before the request starts.
  /// </summary>
  private void RequestGetAllUserData()
  {
    TFServerOp op = Multiplayer.Multiplayer.GetAllUserData(Singleton<SessionManager>.Instance.theSession, GetAllUserDataCallback);
    Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_USER_DATA, null, op);
    op.Execute();
  }

  /// <summary>
  /// The success flag and dictionary are ignored; the profile fetch runs regardless.
  /// </summary>
  private void GetAllUserDataCallback(bool success, Dictionary<string, object> dict)
  {
    GetPlayerProfileSGS(true, null);
  }

  //Once I can get the XP, then get the rest.
  private void RequestGetXP(bool success, Dictionary<string, object> dict)
  {
    // Chain order: RefreshCurrency, then rank XP, posters, tokens, PVE progress, wrestlers, color
    // TP, the alliance upgrade (DevFactionV2 only), offers, the player profile (DevFactionV2
    // only), and finally SetGetResourceDone. Each step starts the next whatever its success flag.
    CurrencyManager.Instance.GetPlayerRankXP(RequestGetPosters);
  }

  private void RequestGetPosters(bool success, Dictionary<string, object> dict)//Once I can get all posters', then get the rest.
  {
    CurrencyManager.Instance.GetAllPosters(RequestGetTokens);
  }

  private void RequestGetTokens(bool success, Dictionary<string, object> dict)//Once I can get all tokens', then get the rest.
  {
    CurrencyManager.Instance.GetAllTokens(RequestPVEProgress);
  }

  private void RequestPVEProgress(bool success, Dictionary<string, object> dict)
  {
    Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.RefreshPVEProgress(RequestGetWrestlers);
  }

  private void RequestGetWrestlers(bool success, Dictionary<string, object> dict)//Once I can get all wrestlers, then get the rest.
  {
    // Each server step follows the same pattern: build the operation with the next step as its
    // callback, register the blocking wait for its message type, then execute it.
    TFServerOp op = Multiplayer.Multiplayer.GetWrestlers(Singleton<SessionManager>.Instance.theSession, RequestGetColorTP);
    Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, op);
    op.Execute();
  }

  private void RequestGetColorTP(bool success, Dictionary<string, object> dict)
  {
    TFServerOp op = null;
    // With DevFactionV2 active, the alliance upgrade runs between color TP and offers.
    if(UIManager.Instance.DevFactionV2_Active == true)
    {
      op = Multiplayer.Multiplayer.GetAllColorTP(Singleton<SessionManager>.Instance.theSession, RequestMigrateSyndicates);
    }
    else
    {
      op = Multiplayer.Multiplayer.GetAllColorTP(Singleton<SessionManager>.Instance.theSession, GetUserOffers);
    }
    Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_COLOR_TP, null, op);
    op.Execute();
  }

  private void RequestMigrateSyndicates(bool success, Dictionary<string, object> dict)
  {
    TFServerOp op = Multiplayer.Multiplayer.UpgradeAllianceToR12(Singleton<SessionManager>.Instance.theSession, GetUserOffers);
    Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.UPDATE_ALLIANCE_DATA, null, op);
    op.Execute();
  }

  private void GetUserOffers(bool success, Dictionary<string, object> dict)
  {
    MessageCallback cb = null;

    // The same flag decides whether a player profile fetch runs before the chain is marked done.
    if(UIManager.Instance.DevFactionV2_Active == true)
    {
      cb = GetPlayerProfile;
    }
    else
    {
      cb = SetGetResourceDone;
    }

    TFServerOp op = Multiplayer.Multiplayer.GetOffers(Singleton<SessionManager>.Instance.theSession, cb);
    Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_OFFERS, null, op);
    op.Execute();
  }


  private void GetPlayerProfile(bool success, Dictionary<string, object> dict)
  {
    TFServerOp op = Multiplayer.Multiplayer.GetPlayerProfile(Singleton<SessionManager>.Instance.theSession, SetGetResourceDone);
    Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_PLAYER_PROFILE, null, op);
    op.Execute();
  }

  private void GetPlayerProfileSGS(bool success, Dictionary<string, object> dict)
  {
    // With no session, no request is sent, and IsGetResourceDone stays as it was.
    if(Singleton<SessionManager>.Instance.theSession != null)
    {
      TFServerOp op = Multiplayer.Multiplayer.GetPlayerProfile(Singleton<SessionManager>.Instance.theSession, SetGetResourceDoneSGS);
      Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_PLAYER_PROFILE, null, op);
      op.Execute();
    }
  }


  private void SetGetResourceDone(bool success, Dictionary<string, object> dict)
  {
    // Set even when the last step reports failure.
    IsGetResourceDone = true;
  }

  public void SetGetResourceDoneSGS(bool success, Dictionary<string, object> dict)
  {
    IsGetResourceDone = true;
  }


  public delegate void GameloopAction();
  public delegate void AsyncAction();

  public static event Action OnSessionUserLoginFail;

  /// <summary>
  /// Set to true at the end of either load path; nothing in this class resets it.
  /// </summary>
  public bool IsGetResourceDone;

  public LeanplumVars LeanplumVariables;

  /// <summary>
  /// TFUtils and SQSettings are initialized before the servers are built. The server and web-file
  /// server are handed the same CookieContainer. The feature-gate handler is subscribed before
  /// authorizing.OnEnter starts login. `game` is not set here, so TheGame must be assigned before
  /// responses arrive, since several handlers use it without a null check.
  /// </summary>
  public Session(int currentVersion, string deviceId, string aliasId)
  {
    TFUtils.DebugLog(string.Format("Session IDs are device: {0}, alias: {1}", deviceId, aliasId));

    //initializing singletons with default monobehaviors from TFUtils
    TFUtils.Init();
    // Load local settings
    SQSettings.Init();

    TFUtils.DebugLog("Trying to create the session...");

    authorizing = new Authorizing();

    CookieContainer cookies = new CookieContainer();
    server = new SQServer(cookies);
    webFileServer = new SQWebFileServer(cookies);
    auth = new SQAuth(Application.platform);

    this.currentVersion = currentVersion;

    LeanplumVariables = new LeanplumVars();
    LeanplumVariables.FeatureGatesUpdated += OnFeatureGatesUpdated;

    authorizing.OnEnter(this, deviceId, aliasId);
  }

  /// <summary>
  /// Caches the Android activity. The first call attaches the current thread to JNI and reads
  /// UnityPlayer.currentActivity; later calls return the cached object.
  /// </summary>
  public AndroidJavaObject getAndroidActivity()
  {
    if (androidActivity == null)
    {
      int result = AndroidJNI.AttachCurrentThread();
      TFUtils.DebugLog("attach result: " + result);
      var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
      androidActivity = player.GetStatic<AndroidJavaObject>("currentActivity");
    }

    return androidActivity;
  }


  /// <summary>
  /// Login polling runs before queued responses are drained, so a login result and a file response
  /// arriving in the same frame are handled in that order.
  /// </summary>
  public void OnUpdate() {
    authorizing.OnUpdate(this);
    ProcessAsyncResponses();
  }
  
  public void ReloadGame() {
    // Clears needsReload before loading "AppReloadScene".
    needsReload = false;
    // We need to load the old
    // Game instance. This is the way to do it
    LORNETIASingleton<LORNETIASceneManager>.Instance.LoadLevel("AppReloadScene");
  }
  
  public void LoadGameFromNetwork() {
    // The key passed to `game` is the one later compared in ProcessAsyncResponse.
    game.LoadFromNetwork(LOAD_GAME, this);
  }

  public void DeleteGameFromNetwork() {
    game.DeleteFromNetwork(DELETE_GAME, this);
  }

  public void GetMessagesList() {
    game.GetMessagesList(GET_MESSAGES_LIST, this);
  }
  
  public void GetMessage(string id) {
    game.GetMessage(GET_MESSAGE, id, this);
  }
  
  public void GetUserInfo() {
    game.GetUserInfo(GET_USERINFO, this);
  }
  public void GetServerVersion() {
    game.GetServerVersion(GET_SERVERVERSION, this);
  }

  public void TestConnectivity()
  {
    // Uses the server-version request with TEST_CONNECTIVITY as its key.
    game.GetServerVersion(TEST_CONNECTIVITY, this);
  }

  public void GetServerTime()
  {
    // On OK, the time is read from data["data"]["server_time"] with DateTime.Parse and passed to
    // TFUtils.UpdateServerTime; other statuses are only reported to the health monitor.
    TFServer.JsonResponseHandler responseHandler = delegate(Dictionary<string, object> data, HttpStatusCode status) {
      LORNETIAHttpHealthMonitor.UpdateStatus(status);
      if(status == HttpStatusCode.OK)
      {
        Dictionary<string, object> dict = (Dictionary<string, object>)data["data"];
        DateTime time = DateTime.Parse(dict["server_time"].ToString());
        TFUtils.UpdateServerTime(time);
      }
    };
    Server.GetTime(responseHandler);
  }

  public void GetServerSettingsAsync() {
    // On OK, the settings are stored and the event is raised before serverSettingsLoaded is set.
    // Subscribers therefore see IsServerSettingsLoaded return false while the event runs, but can
    // use the dictionary they are given.
    TFServer.JsonResponseHandler responseHandler = delegate(Dictionary<string,object> data, HttpStatusCode status){
      LORNETIAHttpHealthMonitor.UpdateStatus(status);
      if(status == HttpStatusCode.OK) {
        Dictionary<string, object> settings = (Dictionary<string, object>)data["data"];
        serverSettings = settings;

        if (OnServerSettingsLoaded != null)
          OnServerSettingsLoaded(serverSettings);

        serverSettingsLoaded = true;
      }
    };
    Server.GetSettings( responseHandler);
  }

  public bool IsLoggedIn() {
    return authorizing.IsLoggedIn();
  }

  public bool IsReady()
  {
    // Readiness also requires the Leanplum variables to be ready, not just a finished login.
    return IsLoggedIn() && LeanplumVariables.IsReady;
  }

  public bool IsMessagelistLoaded() {
    return messageListLoaded;
  }
  
  public bool IsServerSettingsLoaded() {
    return serverSettingsLoaded;
  }
  
  public int GetLocalVersion() {
    return currentVersion;
  }

  public Dictionary<string, object> GetServerSettings() {
    return serverSettings;
  }


  public SQServer Server { get { return server; } }
  public SQWebFileServer WebFileServer { get { return webFileServer; } }

  /// <summary>
  /// Write-only: the value is forwarded to the web-file server.
  /// </summary>
  public string Username { set { webFileServer.Username = value; } }

  public SQAuth Auth { get { return auth; } }
  public Game TheGame { get { return game; } set { game = value; } }
  public Player ThePlayer { get { return player; } set { player = value; } }
  public String UpdateUrl { get; private set; }
  public String authMethod;


  /// <summary>
  /// True as soon as a player is assigned. IsLoggedIn becomes true only when Authorizing notices
  /// this on its next update.
  /// </summary>
  public bool PlayerIsLoggedIn() { return (null != player); }

  public bool NeedsReload { get { return needsReload; } }
  
  /// <summary>
  /// Expects JSON with "requestId" and "data". The handler is removed before it is called, so each
  /// registered callback runs at most once. If "data" is not a dictionary, the error is logged and
  /// the handler is still dropped.
  /// </summary>
  public void onExternalMessage(String msg) {
    TFUtils.DebugLog("decoding message: " + msg);
    Dictionary<string,object> dict = (Dictionary<string, object>)Json.Deserialize(msg);
    string requestId = dict["requestId"] as String;

    if(externalRequests.ContainsKey(requestId)) {
      TFServer.JsonResponseHandler handler = externalRequests[requestId];
      externalRequests.Remove(requestId);

      if(dict["data"] is Dictionary<string, object>)
        handler(dict["data"] as Dictionary<string, object>, HttpStatusCode.OK);
      else
        TFUtils.ErrorLog("Callback result is not a Dictionary<string, object>");
    }
    else
      TFUtils.DebugLog("No handler found for id: " + requestId);
  }
  
  public void registerExternalCallback(string requestId, TFServer.JsonResponseHandler callback) {
    // Registering an id that already exists replaces the earlier callback.
    externalRequests[requestId] = callback;
  }

  /// <summary>
  /// Keys of file responses awaiting processing, added by QueueResponse.
  /// </summary>
  private List<string> queuedResponses = new List<string>();
  private Dictionary<string, TFServer.JsonResponseHandler> externalRequests = new Dictionary<string, TFServer.JsonResponseHandler>();

  /// <summary>
  /// asyncRequests holds JSON responses from AsyncResponder (login uses these); asyncFileRequests
  /// holds file responses from AsyncFileResponder. Both are take-once stores.
  /// </summary>
  private Dictionary<string, object> asyncRequests = new Dictionary<string, object>();
  private Dictionary<string, TFWebFileResponse> asyncFileRequests = new Dictionary<string, TFWebFileResponse>();
  
  /// <summary>
  /// Assumes the fetched message is the first entry of MyMessagesList. It removes that entry,
  /// requests the next one, and returns the data unchanged, so messages are fetched one at a time
  /// in list order.
  /// </summary>
  private string ProcessMessageData(string data) {
    // remove this from the list
    game.MyMessagesList.RemoveAt(0);
    
    // get the next message
    GetNextMessage(game.MyMessagesList);
    
    return data;
  }

  /// <summary>
  /// With list [a, b], GetMessage(a) runs first; its response removes a and requests b, and b's
  /// response leaves the list empty, which sets messageListLoaded.
  /// </summary>
  private void GetNextMessage(List<string> list) {
    if(list == null || list.Count == 0) {
      messageListLoaded = true;
      return;
    }
    
    // recall this function, consuming the top request every time... sorta janky
    GetMessage(list[0]);
  }
  
  /// <summary>
  /// Amazon devices read amazon_version and amazon_url, others read android_version and
  /// android_url, and "version" is the fallback. UpdateUrl is overwritten even when the key is
  /// missing. Unparsable JSON or no version gives 1.0, and a malformed version string makes the
  /// Version constructor throw.
  /// </summary>
  private Version ProcessVersionData(string response) {
    object json = Json.Deserialize(response);
    if(json != null) {
      var dict = (Dictionary<string,object>) json;

      string version = null;
      if (TFUtils.AmazonDevice)
      {
        version = TFUtils.TryLoadString(dict, "amazon_version");
        UpdateUrl = TFUtils.TryLoadString(dict, "amazon_url");
      } else
      {
        version = TFUtils.TryLoadString(dict, "android_version");
        UpdateUrl = TFUtils.TryLoadString(dict, "android_url");
      }
      if (version == null)
        version = TFUtils.TryLoadString((Dictionary<string, object>)json, "version"); //default if we don't find specific platform

      if(version != null)
        return new Version(version);
    }

    return new Version("1.0");
  }

  protected void ProcessAsyncResponses() {
    if(queuedResponses.Count > 0) {
      // Iterates a copy, so handlers that add keys during the pass don't change the list being
      // enumerated.
      var list = new List<string>(queuedResponses);
      foreach(var key in list) {
        ProcessAsyncResponse( key );
      }
    }
  }

  protected void QueueResponse(string key) {
    queuedResponses.Add(key);
  }

  /// <summary>
  /// A second response for the same key overwrites the first, after logging a warning with the old
  /// value.
  /// </summary>
  public void AddAsyncResponse(string key, object val) {
    lock(asyncRequests) {
      if(asyncRequests.ContainsKey(key))
      {
        TFUtils.DebugLog("Warning: got second async response for "+key+"; Existing value was: "+asyncRequests[key]);
      }
      asyncRequests[key] = val;
    }
  }

  /// <summary>
  /// Take-and-remove under the lock: returns the stored value once, then null until a new response
  /// arrives.
  /// </summary>
  public object CheckAsyncRequest(string key) {
    object val = null;
    
    lock(asyncRequests) {
      if(asyncRequests.ContainsKey(key)) {
        val = asyncRequests[key];
        asyncRequests.Remove(key);
      }
    }
    
    return val;
  }

  /// <summary>
  /// The returned handler discards the HTTP status and stores only the response dictionary under
  /// the key.
  /// </summary>
  public TFServer.JsonResponseHandler AsyncResponder(string key) {
    return delegate(Dictionary<string, object> response, HttpStatusCode status) {
      AddAsyncResponse(key, response);
    };
  }

  /// <summary>
  /// Stores the response, marks the game's access unfinished, and queues the key for the next
  /// OnUpdate; `game` must already be set.
  /// </summary>
  public void AddAsyncFileResponse(string key, TFWebFileResponse val) {
    lock(asyncFileRequests) {
      asyncFileRequests[key] = val;
      game.AccessDone = false;
      QueueResponse(key);
    }
  }

  public TFWebFileResponse CheckAsyncFileRequest(string key) {
    TFWebFileResponse val = null;
    
    lock(asyncFileRequests) {
      if(asyncFileRequests.ContainsKey(key)) {
        val = asyncFileRequests[key];
        asyncFileRequests.Remove(key);
      }
    }
    
    return val;
  }

  public TFWebFileServer.FileCallbackHandler AsyncFileResponder(string key) {
    return delegate(TFWebFileResponse response) {
      AddAsyncFileResponse(key, response);
    };
  }
  
  /// <summary>
  /// Tracks login. OnEnter starts the request, and OnUpdate, called each frame, reads the result
  /// and sets up the player.
  /// </summary>
  public class Authorizing {
    const string USER_LOGIN = "userLogin";

    public void OnEnter( Session session, string deviceId, string aliasId)
    {
      TFUtils.DebugLog("Starting to User login");
      _finishedLogin = false;
      // The login result is expected back as an async response under USER_LOGIN.
      Player.LoadFromNetwork(USER_LOGIN, session, deviceId, aliasId);
    }

    public void OnLeave ( Session session)
    {
    }

    public void OnUpdate ( Session session)
    {
      // Login is marked finished only on an update where a player is already assigned, so after a
      // successful response IsLoggedIn turns true one update later.
      if (!_finishedLogin) {
        if (session.PlayerIsLoggedIn ()) {
          TFUtils.DebugLog ("User logged In");
          _finishedLogin = true;
        } else {
          var dict = (Dictionary<string, object>)session.CheckAsyncRequest(USER_LOGIN);
          if (null != dict) {

            // A missing "error" key gives "Unknown", and a missing "success" key counts as
            // success; a network error alone is enough to fail.
            var errorMsg = "Unknown";
            if (dict.ContainsKey("error"))
              errorMsg = dict["error"].ToString();

            var isNetworkError = session.Server.IsNetworkError(dict);

            var successResult = true;
            if (dict.ContainsKey("success"))
              successResult = (bool)dict ["success"];

            if (isNetworkError || !successResult) {
              TFUtils.ErrorLog("gcAuth call returned successfully, but success was FALSE.  Error: '" + errorMsg + "'.  Is it a Network Error? " + isNetworkError);
              // On failure, the player stays null and the failure event is raised if anyone
              // subscribed.
              if (null != OnSessionUserLoginFail) {
                TFUtils.ErrorLog("OnSessionUserLoginFail event subscribed to, calling event.");
                OnSessionUserLoginFail();
              }
              else
                TFUtils.ErrorLog ("User Login failed due network error");
            } else {
              // auth_method is taken from the nested "data" dictionary only when it is a string.
              session.ThePlayer = Player.LoadFromDataDict (dict);
              if (dict.ContainsKey("data")) {
                Dictionary<string, object> data = (Dictionary<string, object>)dict ["data"];
                object obj;
                if (data.TryGetValue("auth_method", out obj) && obj is String) {
                  session.authMethod = (String)obj;
                }
              }
            }
            // Only with a player: new players have analytics device properties cleared, the
            // session token is stored, the game gets the player, and the player is saved locally
            // before the web-file server receives its info.
            if (null != session.ThePlayer) {
              if(session.ThePlayer.isNew)
              {
                Singleton<WPAnalyticsManager>.Instance.ClearDevicePropertiesForUser();
              }
              LoadSessionTokenFromDataDict(dict);
              session.TheGame.SetPlayer(session.ThePlayer);
              session.ThePlayer.SaveLocally();
            }

            if (null != session.ThePlayer) {
              session.WebFileServer.SetPlayerInfo (session.ThePlayer);
            }
          }
        }
      }
    }

    public bool IsLoggedIn() { return _finishedLogin; }

    /// <summary>
    /// The token may sit at the top level or under "data". Only a string token and a long time are
    /// accepted, and anything else leaves the previous values in place.
    /// </summary>
    private static void LoadSessionTokenFromDataDict(Dictionary<string, object> data)
    {
      if(data.ContainsKey("data"))
        data = (Dictionary<string, object>)data["data"];

      object obj;
      if(data.TryGetValue("session_token", out obj) && obj is String) {
        ICMultiplayer.sessionToken = (string) obj;
      }

      if(data.TryGetValue("session_token_time", out obj) && obj is long) {
        ICMultiplayer.sessionTokenTime = (long) obj;
      }
    }

    private bool _finishedLogin = false;
  }
  
  private Authorizing authorizing;
  private SQServer server = null;
  private SQWebFileServer webFileServer = null;
  private SQAuth auth = null;
  /// <summary>
  /// Not assigned in the constructor; set through TheGame.
  /// </summary>
  private Game game = null;
  
  private AndroidJavaObject androidActivity;
  
  private Player player = null;
  
  // Local data
  private int currentVersion;
  
  private bool messageListLoaded = false;
  private bool serverSettingsLoaded = false;
  
  // Server data
  private Dictionary<string, object> serverSettings = null;
  
  /// <summary>
  /// Only ReloadGame writes this in this class, setting it to false.
  /// </summary>
  private bool needsReload;
}
