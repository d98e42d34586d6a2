/*
 * Drives the alliance bar at the top of the alliance menus. It shows either the player's own
 * alliance (name, logo, rank, XP bar, member count, quit button) or the no-alliance header, and it
 * can also preview another alliance the player may join. Join, leave, leadership-transfer and logo
 * requests go to the server through Multiplayer ops. Each op is guarded by an ICMultiplayer block
 * until its reply message arrives. Results come back through the ICMultiplayer events subscribed
 * in Start, which redraw the bar and save player data. A leader with other members must hand over
 * leadership before leaving, so quitting takes two steps, tracked by private flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

using Multiplayer;

public class AllianceTopMenuController : MonoBehaviour
{
	// top menu object lists
	public GameObject noAllianceToggle;
	public GameObject inAllianceToggle;


	// top menu bar text filters
	public LORNETIAText allianceNameText;
	public Image allianceImage;
	public GameObject allianceLevelRoot;
	public LORNETIAText allianceLevelText;
	public Image allianceXPBarFill;

	public LORNETIAText noAllianceHeaderText;

	public Button quitAllianceButton;

	public GameObject joinObject;
	public LORNETIAText allianceSizeText;
	public LORNETIAText allianceVisibility;

	public Button goPrivateButton;
	public Button goPublicButton;

	public UITweenController chooseLogoShowController;
	public UITweenController TopMenuShowController;
	public UITweenController TopMenuHideController;

	/// <summary>
	/// True while a join request is waiting for its callback; it makes further join presses do
	/// nothing until onJoinAllianceButtonPressedCallBack clears it.
	/// </summary>
	public bool InAction = false;
	/// <summary>
	/// Set when the owner starts quitting by transferring leadership; OnLeaderResigned reads it to
	/// send the leave request that finishes the quit.
	/// </summary>
	bool leaderQuittingAlliance = false;
	/// <summary>
	/// Set by QuitAlliance so that a removal message that arrives as a kick during our own leave is
	/// swallowed once by OnKickedFromAllianceComplete.
	/// </summary>
	bool leavingAlliance = false;

	/// <summary>
	/// Asks Update to close the alliance main screen as soon as the input lock is released, since
	/// it can't be closed while a blocking server op holds the lock.
	/// </summary>
	bool forceBackButton = false;

	/// <summary>
	/// The alliance previewed by EnableJoinSettings; a non-null value is what lets the join button
	/// send a request, and ApplyPlayerAlliance clears it.
	/// </summary>
	AllianceData mJoinAlliance = null;

	/// <summary>
	/// Tracks which top menu tween is running so repeated show or hide calls don't restart the same
	/// animation.
	/// </summary>
	enum State
	{
		None = 0,
		Showing = 1,
		Hiding = 2,
	}
	State mState = State.None;

	void Awake()
	{
		if(allianceLevelRoot)
		{
			allianceLevelRoot.SetActive(false);
		}
	}
	void OnDestroy()
	{
		if (Singleton<ICMultiplayer>.HasInstance)
		{
            Singleton<ICMultiplayer>.Instance.onProcessTransferOwnership -= OnProcessTransferOwnership;
			Singleton<ICMultiplayer>.Instance.onProcessRemoveAllianceMember -= OnProcessRemoveAllianceMember;
			Singleton<ICMultiplayer>.Instance.onProcessUpdateAllianceData -= OnUpdateAllianceData;
		}
	}

	/// <summary>
	/// Runs as a coroutine. It subscribes to the server events that OnDestroy later unsubscribes
	/// (the ones OnDestroy removes only when ICMultiplayer still exists), then points the canvas at
	/// the front-end UI camera.
	/// </summary>
	IEnumerator Start ()
	{
		Singleton<ICMultiplayer>.Instance.onProcessTransferOwnership += OnProcessTransferOwnership;
		Singleton<ICMultiplayer>.Instance.onProcessRemoveAllianceMember += OnProcessRemoveAllianceMember;
		Singleton<ICMultiplayer>.Instance.onProcessUpdateAllianceData += OnUpdateAllianceData;

        Canvas sceenCanvas = GetComponent<Canvas>();
		if (sceenCanvas != null)
		{
			sceenCanvas.worldCamera = Singleton<FrontEndCameraController>.Instance.FrontEndUICam;
		}

		yield return null;
	}

	/// <summary>
	/// Redraws the bar from AllianceManager's PlayerAlliance. Clearing mJoinAlliance first turns
	/// off any join preview, so a later join press returns at once.
	/// </summary>
	public void ApplyPlayerAlliance()
	{
        mJoinAlliance = null;

        if (Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
		{
			allianceNameText.text = Singleton<AllianceManager>.Instance.PlayerAlliance.Name;
			Sprite sprite = AllianceLogoDataManager.Instance.GetSelfSprite();
			if (sprite)
			{
				allianceImage.overrideSprite = sprite;
			}
			
			// The XP fill's x scale is set straight from Power, so a Power of 0.5 draws the fill
			// at half width; the size text reads like "12/30" for MemberCount 12 and
			// MaxMemberCount 30.
			allianceLevelText.text = Singleton<AllianceManager>.Instance.PlayerRank.ToString();
			Vector3 newScale = allianceXPBarFill.transform.localScale;
			newScale.x = Singleton<AllianceManager>.Instance.PlayerAlliance.Power;
			allianceXPBarFill.transform.localScale = newScale;

			noAllianceToggle.SetActive(false);
			inAllianceToggle.SetActive(true);
			
			quitAllianceButton.gameObject.SetActive(true);

			joinObject.SetActive(false);
			
			allianceSizeText.text = Singleton<AllianceManager>.Instance.PlayerAlliance.MemberCount + "/" + Singleton<AllianceManager>.Instance.PlayerAlliance.MaxMemberCount;

			ActivateRaycaster(true);
		}
		else
		{
			noAllianceToggle.SetActive(true);
			inAllianceToggle.SetActive(false);
			// With no real alliance name, the header depends on which screen is open: the creation
			// title when AllianceCreateController is on screen, else the generic alliances title.
			AllianceCreateController screen = Singleton<UIManager>.Instance.TryGetScreen<AllianceCreateController>();
			if(screen)
			{
				UpdateCreateAllianceHeader();
			}
			else
			{
				noAllianceHeaderText.text = LORNETIALocalization.Get( "!!ALLIANCES" );
			}
		}

	}

	/// <summary>
	/// Polls forceBackButton each frame and closes the main alliance screen on the first frame
	/// InputLock is free, then clears the flag so it closes only once.
	/// </summary>
	void Update()
	{
		if(forceBackButton)
		{
			if(!InputLock.IsLocked( false ))
			{
				forceBackButton = false;

				AllianceMainController screen = Singleton<UIManager>.Instance.TryGetScreen<AllianceMainController>();
				if(screen)
				{
					screen.CloseScreen();
				}
			}
		}
	}

	/// <summary>
	/// Sends a join request for the previewed alliance. It ignores the press when nothing is
	/// previewed, a join is already pending, or the main screen is mid-transition.
	/// </summary>
	public void onJoinAllianceButtonPressed()
	{
		if(mJoinAlliance == null)
		{
			return;
		}

		if(InAction)
		{
			return;
		}

		AllianceMainController screen = Singleton<UIManager>.Instance.TryGetScreen<AllianceMainController>();
		if(screen != null && screen.InTransition)
		{
			return;
		}

		InAction = true;

		TFServerOp joinOp = Multiplayer.Multiplayer.JoinAlliance(Singleton<SessionManager>.Instance.theSession, mJoinAlliance.ID, onJoinAllianceButtonPressedCallBack);
		// The block is registered before Execute so the wait is in place when the request goes
		// out.
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.JOIN_ALLIANCE, null, joinOp);
		joinOp.Execute();
	}

	/// <summary>
	/// The join is tracked for analytics and InAction is cleared whatever the success flag says;
	/// the bar itself is redrawn later by the server events, not here.
	/// </summary>
	void onJoinAllianceButtonPressedCallBack(bool success, Dictionary<string, object> dict)
	{
		Singleton<WPAnalyticsManager>.Instance.TrackAllianceData( "Join", 1, null);

		InAction = false;
	}

	/// <summary>
	/// Leaves the choose-logo menu first so the player ends up back on the base menu. With no
	/// network it shows only a connection error; otherwise it asks for confirmation, and
	/// QuitAlliance runs on confirm.
	/// </summary>
	public void OnQuitAlliance()
	{
		if( Singleton<BottomMenuController>.Instance.GetCurrentMenu() == MenuType.Alliance_ChooseLogo)
		{
			//if the player starts at the choose logo screen or if they get there through the button, need to make sure they go back to basemenu
			Singleton<BottomMenuController>.Instance.BackToAboveLayerMenu();
		}

		string title = string.Empty;
		string desc = string.Empty;

		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			title = LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR");
			desc = LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR_DESC");
			Singleton<SimplePopupController>.Instance.ShowMessage(title, desc, null);
		}
		else
		{
			title = LORNETIALocalization.Get("!!ALLIANCE_CONFIRM_LEAVE_TITLE");
			desc = LORNETIALocalization.Get("!!ALLIANCE_CONFIRM_LEAVE");

			Singleton<SimplePopupController>.Instance.ShowPrompt(title, desc, QuitAlliance, CancelQuitAlliance, LORNETIALocalization.Get("!!ALLIANCE_LEAVE"), LORNETIALocalization.Get("!!ALLIANCE_STAY"));
		}
	}

	public void CancelQuitAlliance()
	{
	}

	/// <summary>
	/// An owner with at least one other member first transfers leadership; the leave request is
	/// then sent from OnLeaderResigned when the transfer is reported. Anyone else, or an owner
	/// alone, leaves directly. Both paths set leavingAlliance.
	/// </summary>
	public void QuitAlliance()
	{
        List<string> users = Singleton<AllianceManager>.Instance.PlayerAlliance.MemberIds;
		if (users.Count > 1 && Singleton<AllianceManager>.Instance.PlayerAlliance.Owner == Singleton<SessionManager>.Instance.PlayerID)
		{
			int rank = 0;
			string newOwnerUserId = string.Empty;
            // Picks the non-owner member with the highest Rank. The comparison is strict, so ties
            // keep the first one found: ranks 3, 5, 5 choose the first 5. A member with no user
            // data is skipped.
            foreach (string id in users)
			{
                if (id == Singleton<AllianceManager>.Instance.PlayerAlliance.Owner)
					continue;

                AllianceUserData data = Singleton<AllianceManager>.Instance.GetAllianceUserData(id);
				if (data != null && data.Rank > rank)
				{
					rank = data.Rank;
					newOwnerUserId = data.Id;
				}
			}

			leaderQuittingAlliance = true;
			TFServerOp transferLeadership = Multiplayer.Multiplayer.TransferLeadership(Singleton<SessionManager>.Instance.theSession, Singleton<AllianceManager>.Instance.PlayerAlliance.ID, newOwnerUserId, null);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.TRANSFER_LEADERSHIP, null, transferLeadership);
			transferLeadership.Execute();
		}
		else
		{
            TFServerOp leave_alliance = Multiplayer.Multiplayer.LeaveAlliance(Singleton<SessionManager>.Instance.theSession, Singleton<AllianceManager>.Instance.PlayerAlliance.ID, null);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.LEAVE_ALLIANCE, null, leave_alliance);
			leave_alliance.Execute();

			Singleton<WPAnalyticsManager>.Instance.TrackAllianceData( "Leave", -1, null);
		}

		leavingAlliance = true;
	}

	/// <summary>
	/// Reached through OnProcessTransferOwnership. It only acts when this client started the
	/// transfer as part of quitting, and then sends the leave request without a block.
	/// </summary>
	public void OnLeaderResigned(string old_user)
	{
		if (leaderQuittingAlliance)
		{
            TFServerOp leave_alliance = Multiplayer.Multiplayer.LeaveAlliance(Singleton<SessionManager>.Instance.theSession, Singleton<AllianceManager>.Instance.PlayerAlliance.ID, null);
			leave_alliance.Execute();

			Singleton<WPAnalyticsManager>.Instance.TrackAllianceData( "Leave", -1, null);

			leaderQuittingAlliance = false;
		}
	}

	public void OnNewLeaderElected(string new_user)
	{
	}

	/// <summary>
	/// Runs when the server reports that the local player left. It redraws the bar in its
	/// no-alliance form, queues the main screen to close and saves player data.
	/// </summary>
	public void OnLeaveAllianceComplete()
	{
		ApplyPlayerAlliance();
		forceBackButton = true;
		Singleton<PlayerInfoScript>.Instance.SaveWP(null);
	}

	/// <summary>
	/// Runs when the server reports that the local player was removed as a kick. Unless our own
	/// leave is in progress, it redraws the bar, goes to the alliance main menu, saves, shows the
	/// kick popup and clears ShowKickPopup.
	/// </summary>
	public void OnKickedFromAllianceComplete()
	{
		//Dont update saveData if currently leaving alliance, yet still recieves kick message from server
		if (leavingAlliance)
		{
			leavingAlliance = false;
			return;
		}

		ApplyPlayerAlliance();
		AllianceMainController.AllianceMainMenu();

		Singleton<PlayerInfoScript>.Instance.SaveWP(null);

		string popupTitle = LORNETIALocalization.Get("!!ALLIANCE_KICK_TITLE");
		string popupDescription = LORNETIALocalization.Get("!!ALLIANCE_KICK_MESSAGE");
		Singleton<SimplePopupController>.Instance.ShowMessage(popupTitle, popupDescription);

		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ShowKickPopup = false;
		forceBackButton = true;
	}

	public void UpdateJoinAllianceHeader()
	{
		noAllianceHeaderText.text = LORNETIALocalization.Get( "!!ALLIANCE_JOIN_PROMPT_TITLE" );
	}
	public void UpdateCreateAllianceHeader()
	{
		noAllianceHeaderText.text = LORNETIALocalization.Get( "!!ALLIANCE_ALLIANCE_CREATION" );
	}

	void ActivateRaycaster(bool _tf)
	{
		//child panels may hide and show while we're at a alliance menu, need to make sure our turning on the upper layers raycaster so buttons
		//still work. Will be turned off when when hiding the screen
		GraphicRaycaster ray = gameObject.GetComponent<GraphicRaycaster>();
		if(ray != null)
		{
			ray.enabled = _tf;
		}
	}

	/// <summary>
	/// Shows another alliance as a join preview: the quit button is hidden and the join object
	/// shown. mJoinAlliance is stored before the name check, so even an unnamed alliance arms the
	/// join button while the bar stays unchanged.
	/// </summary>
	public void EnableJoinSettings( AllianceData allianceData)
	{
		mJoinAlliance = allianceData;

		if (allianceData.hasRealAllianceName())
		{
			//set which alliance
			allianceNameText.text = allianceData.Name;
			Sprite sprite = AllianceLogoDataManager.Instance.GetSprite( allianceData.Symbol );
			if (!sprite)
			{
				sprite = AllianceLogoDataManager.Instance.GetDefaultSprite();
			}
			allianceImage.overrideSprite = sprite;
			
			// The level text uses the local player's PlayerRank, the same value
			// ApplyPlayerAlliance shows, while the XP fill uses the previewed alliance's Power.
			allianceLevelText.text = Singleton<AllianceManager>.Instance.PlayerRank.ToString();
			Vector3 newScale = allianceXPBarFill.transform.localScale;
			newScale.x = allianceData.Power;
			allianceXPBarFill.transform.localScale = newScale;
			
			noAllianceToggle.SetActive(false);
			inAllianceToggle.SetActive(true);
			
			quitAllianceButton.gameObject.SetActive(false);
			
			joinObject.SetActive(true);
			
			allianceSizeText.text = allianceData.MemberCount + "/" + allianceData.MaxMemberCount;
			
			ActivateRaycaster(true);
		}
		else
		{
			//this player is seeing a Alliance that doesn't have a real name yet, don't show anything
			return;
		}
	}

	/// <summary>
	/// Logo editing is only offered from the player's own alliance view, which is detected by the
	/// quit button being active. Only users whose Rank is 4 or 5 get the choose-logo screen; anyone
	/// else gets a denial popup and an error sound.
	/// </summary>
	public void OnAllianceLogoClicked()
	{
		if(!quitAllianceButton.gameObject.activeInHierarchy)
		{
			return;
		}

		AllianceUserData data = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<SessionManager>.Instance.PlayerID);
		if(data == null)
		{
			return;
		}
		if(data.Rank == 4 || data.Rank == 5)
		{
			Singleton<UIManager>.Instance.QueuePush( UIPrefabs.GetPrefab<UIScreen>("frontEnd_allianceChooseLogo") );
		}
		else
		{
			string title = LORNETIALocalization.Get("!!ALLIANCE_LOGO_PERMISSION_DENIED_TITLE");
			string desc = LORNETIALocalization.Get("!!ALLIANCE_LOGO_PERMISSION_DENIED_MESSAGE");
			Singleton<SimplePopupController>.Instance.ShowMessage(title, desc);
			Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
		}
	}

	/// <summary>
	/// Sends the Name of the logo at the given index and blocks until an UPDATE_ALLIANCE_DATA
	/// message arrives; OnUpdateAllianceData then redraws the bar.
	/// </summary>
	public void OnNewLogoChosen(int index)
	{
        TFServerOp op = Multiplayer.Multiplayer.SetAllianceSymbol(Singleton<SessionManager>.Instance.theSession, Singleton<AllianceManager>.Instance.PlayerAlliance.ID, AllianceLogoDataManager.Instance.GetData(index).Name);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.UPDATE_ALLIANCE_DATA, null, op);
		op.Execute();
	}

	public void OnUpdateAllianceData()
	{
		ApplyPlayerAlliance();
		ActivateRaycaster(true);
	}

	public void OnVisibilityChange()
	{

	}

	/// <summary>
	/// Does nothing while a show tween is already running. It stops any hide tween so the two don't
	/// fight, and puts mState back to None when the show finishes.
	/// </summary>
	public void ShowMenu()
	{
		if(mState != State.Showing)
		{
			if(TopMenuShowController != null)
			{
				TopMenuHideController.StopAndReset();
				mState = State.Showing;

				TopMenuShowController.PlayWithCallback(delegate {
					mState = State.None;
				});
			}
		}
	}

	/// <summary>
	/// Starts the hide tween unless one is already running. If a hide was already started and
	/// destroyOnFinish is set, the object is destroyed straight away only when no tween is still
	/// playing; otherwise the running hide's own callback decides.
	/// </summary>
	public void HideMenu(bool destroyOnFinish = false)
	{
		if(TopMenuHideController != null)
		{
			if(mState != State.Hiding)
			{
				mState = State.Hiding;
				TopMenuHideController.PlayWithCallback(delegate {
					mState = State.None;

					if(destroyOnFinish)
					{
						Destroy(gameObject);
					}
				});
			}
			else
			{
				if(destroyOnFinish && TopMenuHideController.AnyTweenPlaying() == false)
				{
					Destroy(gameObject);
				}
			}
		}
	}

    void OnProcessTransferOwnership(string oldUserId, string newUserId)
    {
        OnLeaderResigned(oldUserId);
        OnNewLeaderElected(newUserId);
    }

	/// <summary>
	/// Removal events for other users are ignored. For the local player, isKicked picks between the
	/// kick handling and the normal leave handling.
	/// </summary>
	void OnProcessRemoveAllianceMember(string factionId, string userId, bool isKicked)
	{
		if (Singleton<SessionManager>.Instance.PlayerID != userId)
			return;

		if (isKicked)
			OnKickedFromAllianceComplete();
		else
			OnLeaveAllianceComplete();
	}
}
