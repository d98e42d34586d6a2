using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the game's one Session for the whole run: creates it with the device id when it starts,
/// drives it every frame, and walks the start through its States as the connect screen polls them:
/// the login, then the data tables (LoadingManager), then the player's save and data from the
/// server, then ready. A refused login raises OnUserLoginFail; the connect screen's retry reloads
/// the game (Session.ReloadGame), whose reload scene calls Destroy, so the next connect scene logs
/// in again with a new session.
/// </summary>
public class SessionManager : Singleton<SessionManager>
{
	/// <summary>
	/// Where the start is. The connect screen shows the data table being loaded in LOAD_DATA and no
	/// text in WAITING_FOR_USERID.
	/// </summary>
	public enum States
	{
		/// <summary>The session is logging in; the player's id is not known yet.</summary>
		WAITING_FOR_USERID,
		/// <summary>Logged in; the data tables are loading.</summary>
		LOAD_DATA,
		/// <summary>The player's save and data are being fetched from the server.</summary>
		LOAD_PLAYER_DATA,
		/// <summary>Logged in, tables loaded, the save and the player's data in.</summary>
		READY
	}

	/// <summary>
	/// Set by the session when the reply to the save request counted as a completed login (a save,
	/// or none on the server); false after any other reply.
	/// </summary>
	public static bool loginCompletedWithoutError;

	/// <summary>
	/// Cleared while an advert is up, so the return to the game from it is not taken as the player
	/// resuming the game.
	/// </summary>
	public static bool useResumeAnalytics = true;

	/// <summary>
	/// Raised when the server refuses the login or cannot be reached.
	/// </summary>
	public event Action OnUserLoginFail;

	public static SessionManager INSTANCE
	{
		get { return Instance; }
	}

	/// <summary>
	/// The session; null before Start and after Destroy.
	/// </summary>
	public Session theSession { get; private set; }

	public States State { get; private set; }

	/// <summary>
	/// True once a login of this session has failed (the connect screen checks it when it starts,
	/// for a failure that came before it).
	/// </summary>
	public bool UserLoginFailed { get; private set; }

	/// <summary>
	/// True once the player's save is loaded after the data tables (the merged user data request's
	/// path, InitPlayerDataAfterBlueprintInit), or by the session's own load.
	/// </summary>
	public bool isPlayerDataInitDone { get; private set; }

	/// <summary>
	/// True once the player's id is known, the id the analytics and advert services report under.
	/// </summary>
	public bool initializedCymetecUserId { get; private set; }

	/// <summary>
	/// The logged-in player's id; empty before the login.
	/// </summary>
	public string PlayerID
	{
		get
		{
			if (theSession != null && theSession.ThePlayer != null && theSession.ThePlayer.playerId != null)
			{
				return theSession.ThePlayer.playerId;
			}
			return string.Empty;
		}
	}

	private bool m_SaveRequested;

	protected override void Awake()
	{
		base.Awake();
		KeepOnlyFirst();
	}

	private void Start()
	{
		if (Instance != this)
		{
			return;
		}
		CreateSession();
	}

	private void Update()
	{
		if (theSession == null)
		{
			return;
		}
		theSession.OnUpdate();
		UpdateState();
	}

	protected override void OnDestroy()
	{
		Session.OnSessionUserLoginFail -= HandleUserLoginFail;
		base.OnDestroy();
	}

	/// <summary>
	/// Logged in: the server has taken the device's login and the player is known.
	/// </summary>
	public bool IsLoggedIn()
	{
		return theSession != null && theSession.IsLoggedIn();
	}

	/// <summary>
	/// The start is through: logged in, the data tables loaded, and the player's save and data in.
	/// </summary>
	public bool IsReady()
	{
		return State == States.READY;
	}

	/// <summary>
	/// Every data table has been loaded by LoadingManager.
	/// </summary>
	public bool IsLoadDataDone()
	{
		if (!LoadingManager.HasInstance)
		{
			return false;
		}
		LoadingManager loading = LoadingManager.Instance;
		return !loading.isBusy && loading.totalLoadProgress > 0 && loading.currentLoadProgress >= loading.totalLoadProgress;
	}

	/// <summary>
	/// Asks the server for the player's save (again, as the retry of a failed request). The
	/// session handles the reply.
	/// </summary>
	public void LoadFromServer()
	{
		if (theSession == null)
		{
			return;
		}
		m_SaveRequested = true;
		loginCompletedWithoutError = false;
		theSession.LoadGameFromNetwork();
	}

	/// <summary>
	/// Loads the player's save from the server's game reply once the data tables are in, as the
	/// merged user data request's path needs (the reply can come before them).
	/// </summary>
	public void InitPlayerDataAfterBlueprintInit(Dictionary<string, object> dict)
	{
		StartCoroutine(InitPlayerDataRoutine(dict));
	}

	/// <summary>
	/// Fetches the player's currencies from the server again.
	/// </summary>
	public void RequestCurrencyUpdate()
	{
		Singleton<CurrencyManager>.Instance.RefreshCurrency();
	}

	/// <summary>
	/// Drops the session before the game reloads, and this object with it, so the next start makes
	/// a new session and logs in again.
	/// </summary>
	public void Destroy()
	{
		Session.OnSessionUserLoginFail -= HandleUserLoginFail;
		StopAllCoroutines();
		theSession = null;
		State = States.WAITING_FOR_USERID;
		UserLoginFailed = false;
		isPlayerDataInitDone = false;
		initializedCymetecUserId = false;
		m_SaveRequested = false;
		loginCompletedWithoutError = false;
		Destroy(gameObject);
	}

	private void CreateSession()
	{
		State = States.WAITING_FOR_USERID;
		Session.OnSessionUserLoginFail -= HandleUserLoginFail;
		Session.OnSessionUserLoginFail += HandleUserLoginFail;

		// The login request goes out from the session's constructor; its reply is read in OnUpdate,
		// by when the Game that keeps the player is set.
		theSession = new Session(LORNETIAAndroidPlugin.GetManifestVersionCode(), SystemInfo.deviceUniqueIdentifier, string.Empty);
		theSession.TheGame = new Game();
	}

	/// <summary>
	/// Moves on through the states; each step starts what the next one waits for.
	/// </summary>
	private void UpdateState()
	{
		switch (State)
		{
			case States.WAITING_FOR_USERID:
				if (theSession.IsReady())
				{
					initializedCymetecUserId = true;
					theSession.GetServerTime();
					State = States.LOAD_DATA;
					// The loader loads the tables when it starts; one is made if the scene has none.
					LoadingManager.GetInstance();
				}
				break;

			case States.LOAD_DATA:
				if (IsLoadDataDone())
				{
					State = States.LOAD_PLAYER_DATA;
					if (!m_SaveRequested)
					{
						LoadFromServer();
					}
				}
				break;

			case States.LOAD_PLAYER_DATA:
				if (Singleton<PlayerInfoScript>.Instance.IsInitialized)
				{
					isPlayerDataInitDone = true;
				}
				if (isPlayerDataInitDone && theSession.IsGetResourceDone)
				{
					State = States.READY;
				}
				break;
		}
	}

	private IEnumerator InitPlayerDataRoutine(Dictionary<string, object> dict)
	{
		while (!IsLoadDataDone())
		{
			yield return null;
		}
		PlayerInfoScript.Load(dict);
		isPlayerDataInitDone = true;
	}

	private void HandleUserLoginFail()
	{
		UserLoginFailed = true;
		if (OnUserLoginFail != null)
		{
			OnUserLoginFail();
		}
	}
}
