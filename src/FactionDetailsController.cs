/*
 * Shows one faction's details screen: its tile, level and XP bar, recruitment status, feud trophy
 * art and boost text, member roster, and a button set that depends on whether the viewer belongs
 * to that faction and what role they hold. Setup subscribes to ICMultiplayer events and OnDestroy
 * removes them; PushRoutine takes the AllianceData from the screen info and hands it to Populate,
 * which fills every widget. For the player's own faction, Populate also starts a coroutine that
 * keeps requesting the player's alliance from the server, and OnProcessUpdateAllianceData
 * repopulates when fresh data arrives. Join, request, edit, mass-message and quit actions build a
 * TFServerOp, register it with BlockTillMessage, then Execute it; join outcomes return through
 * OnProcessPlayerAlliance as popups. bMenuActive keeps the edit and quit flows from being opened
 * twice.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public class FactionDetailsController : UIScreen 
{
	//------------------------------------------------------------------------------------------------------------
	// PROPERTIES
	public AllianceData Alliance { get; private set; }

	//------------------------------------------------------------------------------------------------------------
	// INSPECTOR PROPERTIES
	[Header("Faction Details")]
	[SerializeField] protected GameObject factionTile_Prefab = null;
	/// <summary>
	/// Populate destroys every child here and instantiates one fresh tile, so exactly one tile
	/// exists after each call.
	/// </summary>
	[SerializeField] private Transform factionTile_Root = null;
	/// <summary>
	/// Populate writes the faction level number into this field, not an XP amount.
	/// </summary>
	[SerializeField] private LORNETIAText xpToNextLevel = null;
	/// <summary>
	/// Receives localized text for the three known recruitment statuses; any other status leaves
	/// its previous text in place.
	/// </summary>
	[SerializeField] private LORNETIAText factionType = null;
	[SerializeField] private LORNETIAText xpProgress = null;
	[SerializeField] private Image xpProgressImage = null;
	[SerializeField] private LORNETIAText statInfluence = null;
	[SerializeField] private LORNETIAText statTeamwork = null;
	[SerializeField] protected GameObject buttonParent = null;
	[SerializeField] protected GameObject goEditButton = null;
	[SerializeField] protected GameObject goMassMessageButton = null;
	[SerializeField] protected GameObject goFeudButton = null;
	[SerializeField] private LORNETIAText recruitingMessage = null;
	[SerializeField] protected Button recruitingMessageButton = null;
	[SerializeField] protected GameObject joinParent = null;
	[SerializeField] protected GameObject requestParent = null;
	[SerializeField] protected GameObject closedParent = null;
	[SerializeField] protected GameObject searchParent = null;
	[SerializeField] private Button requestButton = null;
	/// <summary>
	/// Both spacers are hidden at the start of each Populate and shown again only when trophy art
	/// is actually loaded.
	/// </summary>
	[SerializeField] private GameObject TrophySpacerClosed = null;
	[SerializeField] private GameObject TrophySpacerSearch = null;
	/// <summary>
	/// Turned on by Populate when trophy art is found and loaded.
	/// </summary>
	[SerializeField] private GameObject FreudTrophyObject = null;
	[SerializeField] private Image FreudTrophyImage = null;
	[SerializeField] private Text TrophyHelpText = null;
	
	[Header("Faction Members")]
	[SerializeField] private FactionRosterController rosterController = null;

	//------------------------------------------------------------------------------------------------------------
	// VARIABLES
	public const string prefabName = "frontEnd_allianceDetail";
	public const string infoKey_Faction = "faction";

	/// <summary>
	/// Copied from Alliance.ID in Populate; used by the join and request ops and to match incoming
	/// update events against this screen.
	/// </summary>
	private string allianceID;
	private FactionTileController factionTile = null;
	private FactionTileData factionTileData = null;
	/// <summary>
	/// OnLeaderResigned sends a plain leave only while this is true, then clears it.
	/// </summary>
	private bool leaderQuittingAlliance = false;
	private List<FactionMemberTileData> members = new List<FactionMemberTileData>();
	/// <summary>
	/// Set false while the edit or quit flow is open; restored by OnFocus, CancelQuitAlliance or
	/// LeaveAllianceCallback. OnClickMassMessage reads it but never clears it.
	/// </summary>
	private bool bMenuActive = true;
	/// <summary>
	/// Kept so a later Populate can stop the running refresh loop before starting another.
	/// </summary>
	private Coroutine playerFactionRefreshRoutine = null;

	//------------------------------------------------------------------------------------------------------------
	// IMPLEMENTATION
	public override void Setup()
	{
		// Every subscription added here is removed in OnDestroy; the two lists must stay matched
		// or destroyed screens keep receiving events.
		ICMultiplayer.INST.onProcessPlayerAlliance += this.OnProcessPlayerAlliance;
		ICMultiplayer.INST.onProcessUpdateAllianceData += this.OnProcessUpdateAllianceData;
		ICMultiplayer.INST.onProcessTransferOwnership += this.OnProcessTransferOwnership;
		ICMultiplayer.INST.onProcessSetMemberRankV2 += this.onProcessSetMemberRankV2;
		ICMultiplayer.INST.onProcessRemoveAllianceMember += this.OnFactionMemberRemove;
		ICMultiplayer.INST.onProcessAddAllianceMember += this.OnFactionMemberAdd;
		ICMultiplayer.INST.onProcessAllianceJoinRequestAccepted += this.onProcessAllianceJoinRequestAccepted;

		// Hidden when the faction wars flag is off, but Populate can turn the button back on from
		// the home screen's feud tray state.
		if(goFeudButton != null && !UIManager.INST.FactionWars_r14_Active)
		{
			goFeudButton.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		// Skips unsubscribing when no ICMultiplayer instance exists.
		if (Singleton<ICMultiplayer>.HasInstance)
		{
			ICMultiplayer.INST.onProcessPlayerAlliance -= this.OnProcessPlayerAlliance;
			ICMultiplayer.INST.onProcessUpdateAllianceData -= this.OnProcessUpdateAllianceData;
			ICMultiplayer.INST.onProcessTransferOwnership -= this.OnProcessTransferOwnership;
			ICMultiplayer.INST.onProcessSetMemberRankV2 -= this.onProcessSetMemberRankV2;
			ICMultiplayer.INST.onProcessRemoveAllianceMember -= this.OnFactionMemberRemove;
			ICMultiplayer.INST.onProcessAddAllianceMember -= this.OnFactionMemberAdd;
			ICMultiplayer.INST.onProcessAllianceJoinRequestAccepted -= this.onProcessAllianceJoinRequestAccepted;
		}
	}

	/// <summary>
	/// Runs on every push and again on each update of the player's own faction, so each step must
	/// tolerate being repeated on already-filled widgets.
	/// </summary>
	protected virtual void Populate(AllianceData _data)
	{
		this.Alliance = _data;
		this.allianceID = this.Alliance.ID;

		factionTile_Root.DestroyAllChildren();
		GameObject go = factionTile_Root.InstantiateAsChild(factionTile_Prefab);
		this.factionTile = go.GetComponent<FactionTileController>();
		this.factionTileData = new FactionTileData(_data);
		if (this.factionTile != null)
			this.factionTile.Populate(factionTileData, false);

		this.recruitingMessage.text = this.Alliance.Description;
		this.xpToNextLevel.text = _data.Level.ToString();
		this.xpProgress.text = FactionPerksDataManager.Instance.GetFactionExpStrings(_data.XP, _data.XPtoNext);
		this.xpProgressImage.fillAmount = FactionPerksDataManager.Instance.GetFactionExpPercent(_data.XP, _data.XPtoNext);

		TrophySpacerClosed.SetActive(false);
		TrophySpacerSearch.SetActive(false);
		
		//set trophy art if the faction used one in last feud
		string factionTrophyID = Alliance.FactionFeudTrophy;
		// With no trophy ID the whole block is skipped and TrophyHelpText keeps whatever text it
		// had before.
		if (!string.IsNullOrEmpty(factionTrophyID))
		{
			string factionTrophyArtFile = string.Empty;
			List<FactionFeudTrophyData> factionTrophies = FactionFeudTrophyDataManager.Instance.GetDatabase();
			// Linear scan with no break, so if several entries share the ID the last one's art is
			// used.
			foreach (FactionFeudTrophyData trophy in factionTrophies)
			{
				if (trophy.ID == factionTrophyID)
				{
					factionTrophyArtFile = trophy.trophyArt;
				}
			}

			// Show the trophy art.
			if (this.FreudTrophyImage != null
				&& !string.IsNullOrEmpty(factionTrophyArtFile))
			{
				LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(
					factionTrophyArtFile, this.FreudTrophyImage);
				FreudTrophyObject.SetActive(true);
				TrophySpacerClosed.SetActive(true);
				TrophySpacerSearch.SetActive(true);
				// Adds bottom space to the member list so the trophy does not cover the last rows.
				SetMemberListBottomPadding(50);
			}
			if (TrophyHelpText != null)
			{
				// The boost text is built whenever a trophy ID exists, even if no art was found
				// above.
				string boostIDs = FactionFeudTrophyDataManager.Instance.GetData(factionTrophyID, true).trophyBoost.ToString();
				string boostText = LORNETIALocalization.Get("!!FF_TROPHY_GIVES_BOOST");
				if (!string.IsNullOrEmpty(boostIDs))
				{
					// The separator logic reads like a sentence: "a,b,c" gives "\nA, B & C!",
					// "a;b" gives "\nA & B!", and a single "a" gives "\nA!" because index 0 takes
					// the newline branch only. StringSplitOptions.None keeps empty pieces, so
					// "a,,b" produces three names, the middle one looked up from an empty ID.
					string[] boostIDPieces = boostIDs.Split(new string[] { ",", ";" }, System.StringSplitOptions.None);
					for (int i = 0; i < boostIDPieces.Length; i++)
					{
						if (i == 0)
						{
							boostText += "\n";
						}
						else if (i == boostIDPieces.Length - 1)
						{
							boostText += " & ";
						}
						else
						{
							boostText += ", ";
						}

						boostText += LORNETIALocalization.Get(BoostController.INST.GetBoostNameByID(boostIDPieces[i]));
						if (i == boostIDPieces.Length-1)
						{
							boostText += "!";
						}
					}
				}
				TrophyHelpText.text = boostText;
			}
		}

		// Statuses other than these three fall through with no text change.
		switch (_data.RecruitmentStatus)
		{
			case "open":
				this.factionType.text = LORNETIALocalization.Get("!!FACTION_RECRUITMENT_OPEN");
				break;
			case "closed":
				this.factionType.text = LORNETIALocalization.Get("!!FACTION_RECRUITMENT_CLOSED");
				break;
			case "request_only":
				this.factionType.text = LORNETIALocalization.Get("!!FACTION_RECRUITMENT_REQUEST_ONLY");
				break;
		}

		// Own faction is matched by Name here. Members get the action buttons and search; others
		// see exactly one of join, request or closed for the three known statuses, and none for
		// any other status.
		if (AllianceManager.INSTANCE.PlayerAlliance.hasRealAllianceName() &&
			AllianceManager.INSTANCE.PlayerAlliance.Name == this.Alliance.Name)
		{
			this.buttonParent.SetActive(true);
			this.joinParent.SetActive(false);
			this.requestParent.SetActive(false);
			this.closedParent.SetActive(false);
			this.searchParent.SetActive(true);
		}
		else
		{
			this.buttonParent.SetActive(false);
			this.joinParent.SetActive(this.Alliance.RecruitmentStatus == "open");
			this.requestParent.SetActive(this.Alliance.RecruitmentStatus == "request_only");
			this.closedParent.SetActive(this.Alliance.RecruitmentStatus == "closed");
			this.searchParent.SetActive(false);
			this.UpdateJoinRequestButton();
		}

		// Own faction is matched by ID here, unlike the Name check above.
		if (AllianceManager.INSTANCE.PlayerAlliance.hasRealAllianceName() && Alliance.ID == AllianceManager.INSTANCE.PlayerAlliance.ID) {
			float wait = 0;
			// If the cached data is still fresh, the first server request is delayed until
			// DurationAsOnline minutes have passed since the last update. With DurationAsOnline =
			// 5 and 120 s elapsed, wait = 300 − 120 = 180 s. If an update is required, wait stays
			// 0 and the loop requests at once, with only the buttons updated for now.
			if (!AllianceManager.INSTANCE.IsPlayerFactionDataUpdateRequired()) {
				TimeSpan span = AllianceManager.INSTANCE.GetPlayerFactionDataUpdateDelta();
				wait = (float)(MiscParams.DurationAsOnline * 60 - span.TotalSeconds);
				RefreshMemberList ();
			} else {
				UpdateButtonsByPlayerPermission ();
			}
	
			// This is only started for the player's own faction. Each Populate call for that
			// faction (including the one from OnProcessUpdateAllianceData) stops the previous loop
			// before starting a new one.
			if (playerFactionRefreshRoutine != null)
				StopCoroutine (playerFactionRefreshRoutine);
			// Unity also stops this loop when the object is destroyed or deactivated.
			playerFactionRefreshRoutine = StartCoroutine (PlayerFactionDataRefreshCoRoutine (wait));
			
		} else {
			// Other factions' rosters are shown straight from the pushed data, with no periodic
			// refresh.
			RefreshMemberList ();
		}

		// The feud button follows the home screen's feud tray: hidden only when the tray exists
		// but is inactive, shown when the tray is null or active, and unchanged when no home
		// screen is found.
		FactionHomeController fhc = UIManager.INST.TryGetScreen<FactionHomeController>();
		if (fhc != null && goFeudButton != null)
		{
			if (fhc.FactionFeudTray != null &&
				!fhc.FactionFeudTray.gameObject.activeInHierarchy)
			{
				goFeudButton.SetActive(false);
			}
			else
			{
				goFeudButton.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Waits the initial delay, then requests the player's alliance over and over, one
	/// PlayerFactionUpdateCycle apart, until Populate stops it or Unity stops coroutines on this
	/// object.
	/// </summary>
	private IEnumerator PlayerFactionDataRefreshCoRoutine(float _init_wait) {
		if (_init_wait > 0)
			yield return new WaitForSeconds (_init_wait);
		while (true) {
			// Waits until no other blocking op is pending, so this request does not overlap one
			// started by a button.
			while (ICMultiplayer.INST.IsBlocked())
				yield return null;

			// A null callback is passed; results reach this screen through the ICMultiplayer
			// events subscribed in Setup.
			TFServerOp op = Multiplayer.Multiplayer.GetPlayerAlliance(SessionManager.INSTANCE.theSession, null);
			ICMultiplayer.INST.BlockTillMessage(ICMPMessageType.GET_PLAYER_ALLIANCE, null, op);
			op.Execute();
			yield return new WaitForSeconds (AllianceManager.INSTANCE.PlayerFactionUpdateCycle());
		}
	}

	/// <summary>
	/// The roster refresh is skipped when no roster controller is assigned, but button permissions
	/// are always re-evaluated.
	/// </summary>
	public void RefreshMemberList()
	{
		if (this.rosterController != null) {
			this.rosterController.refreshRosterList (this.Alliance);
		}

		UpdateButtonsByPlayerPermission();
	}

	//------------------------------------------------------------------------------------------------------------
	// CLICKS
	public void OnClickPerks()
	{
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		// The perks screen gets the same AllianceData under the same key this screen reads in
		// PushRoutine.
		info.Add(FactionDetailsController.infoKey_Faction, this.Alliance);
		UIManager.INST.QueuePush("frontEnd_faction_perks", info);
	}

	public void OnClickJoin()
	{
		// The callback only records analytics, whether or not the join succeeds; the outcome is
		// shown through OnProcessPlayerAlliance.
		TFServerOp op = Multiplayer.Multiplayer.JoinAlliance(SessionManager.INSTANCE.theSession, this.allianceID, this.OnJoinAllianceCallBack);
		ICMultiplayer.INST.BlockTillMessage(ICMPMessageType.JOIN_ALLIANCE, null, op);
		op.Execute();
	}
	
	private void OnJoinAllianceCallBack(bool success, Dictionary<string,object> dict)
	{
		WPAnalyticsManager.Instance.TrackAllianceDataV2("Join");
	}

	public void OnClickRequest()
	{
		Singleton<SimplePopupController>.Instance.InputField.text = string.Empty; // clear previous text

		Singleton<SimplePopupController>.Instance.ShowInput(
			LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_TITLE"),
			this.RequestEntryDoneCallback,
			null,
			SimplePopupController.PopupPriority.Normal,
			LORNETIALocalization.Get("!!CHAT_SEND"),
			null,
			new SimplePopupController.InputFieldConfig(140, LORNETIALocalization.Get("!!FACTION_REQUEST_DEFAULT_TEXT")));
	}

	private void RequestEntryDoneCallback()
	{
		string input = Singleton<SimplePopupController>.Instance.GetInputValue();
		// Blank or whitespace-only text reopens the prompt once the popup has finished hiding,
		// rather than sending.
		if (string.IsNullOrEmpty(input.Trim()))
		{
			StartCoroutine(this.ShowRequestAfterDelay());
		}
		else if (ProfanityFilterDataManager.Instance != null &&
			ProfanityFilterDataManager.Instance.ContainsProfanity(input))
		{
			// Profane text is rejected with a warning, after which the prompt reopens; nothing is
			// sent.
			StartCoroutine(this.ShowProfanityWarningAfterDelay());
		}
		else
		{
			TFServerOp op = Multiplayer.Multiplayer.ApplyToAlliance(
				SessionManager.INSTANCE.theSession, this.allianceID, input,
				(success, dict) =>
				{
					// On failure the callback does nothing and the screen stays open.
					if (success)
					{
						WPAnalyticsManager.Instance.TrackAllianceDataV2("Invite Sent");

						ToastController.ShowSimpleText("!!FACTION_JOIN_REQUEST_SENT");
						// Recording the request lets CanMakeNewRequest in UpdateJoinRequestButton
						// take this application into account.
						PlayerInfoScript.GetInstance().SaveData.PlayerData.SaveJoinRequest(this.allianceID);
						this.CloseScreen();
					}
				});
			ICMultiplayer.INST.BlockTillMessage(ICMPMessageType.APPLY_TO_ALLIANCE_SENT, null, op);
			op.Execute();
		}
	}


	public void OnClickSearch()
	{
		UIManager.INST.QueuePush ("frontEnd_allianceSearch");
	}

	public void onClickGoToFeud()
	{
		FactionFeudManager.INST.UnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.Routing_FeudHub);
	}

	#region Warnings
	/// <summary>
	/// The popup is a shared singleton, so a new one is shown only after the previous hide tween
	/// ends, or the two would clash.
	/// </summary>
	private IEnumerator ShowProfanityWarningAfterDelay()
	{
		while(Singleton<SimplePopupController>.Instance.HideTween.AnyTweenPlaying())
		{
			yield return null;
		}

		string title = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_INVALID_TITLE");
		string body = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_INVALID_BODY");
		LORNETIASoundPlayer.Instance.PlayErrorSound();
		Singleton<SimplePopupController>.Instance.ShowMessage(
			title, body, () => StartCoroutine(this.ShowRequestAfterDelay()));
	}
	#endregion Warnings

	#region Warnings
	/// <summary>
	/// Used after a blank entry or after the profanity warning closes to reopen the join request
	/// prompt.
	/// </summary>
	private IEnumerator ShowRequestAfterDelay()
	{
		while(Singleton<SimplePopupController>.Instance.HideTween.AnyTweenPlaying())
		{
			yield return null;
		}

		this.OnClickRequest();
	}
	#endregion Warnings

	public void OnClickEditRecruitingMessage()
	{
		// Prefilled with the current description, so confirming unchanged text resends the same
		// description.
		Singleton<SimplePopupController>.Instance.ShowInput(
			LORNETIALocalization.Get("!!FACTION_RECRUITING_MESSAGE"),
			this.EditRecruitingMessageDoneCallback,
			null,
			SimplePopupController.PopupPriority.Normal,
			LORNETIALocalization.Get("!!BUTTON_CONFIRM"),
			null,
			new SimplePopupController.InputFieldConfig(140, this.Alliance.Description));
	}

	private void EditRecruitingMessageDoneCallback()
	{
		// Profanity is replaced rather than rejected here, unlike in the join request flow.
		string description = Singleton<SimplePopupController>.Instance.GetInputValue();
		if (ProfanityFilterDataManager.Instance != null)
		{
			description = ProfanityFilterDataManager.Instance.ReplaceProfanity(description);
		}

		// Sent for PlayerAlliance.ID, not the viewed allianceID; the screen redraws when
		// OnProcessUpdateAllianceData fires for that faction.
		TFServerOp op = Multiplayer.Multiplayer.SetAllianceDescription(SessionManager.INSTANCE.theSession, AllianceManager.INSTANCE.PlayerAlliance.ID, description, null);
		ICMultiplayer.INST.BlockTillMessage(ICMPMessageType.UPDATE_ALLIANCE_DATA, null, op);
		op.Execute();

		WPAnalyticsManager.Instance.TrackAllianceAttributeDataV2("edit_recruiting _message");
	}

	public void OnClickEdit()
	{
		if (!this.bMenuActive) return;
		// Cleared here and restored by OnFocus when this screen regains focus after the create
		// screen closes.
		this.bMenuActive = false;

		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		UIManager.INST.QueuePush("frontEnd_allianceCreate", info);
	}

	public void OnClickMassMessage()
	{
		if (!bMenuActive)
			return;

		// Both fields of the shared popup are cleared so text from an earlier message does not
		// reappear.
		Singleton<SimplePopupController>.Instance.InputField.text = string.Empty; // clear previous text
		Singleton<SimplePopupController>.Instance.SecondaryInputField.text = string.Empty; // clear previous text
		Singleton<SimplePopupController>.Instance.ShowInput(
			LORNETIALocalization.Get("!!FACTION_MASS_MESSAGING_TITLE"),
			this.EditMassMessageDoneCallback,
			null,
			SimplePopupController.PopupPriority.Normal,
			LORNETIALocalization.Get("!!CHAT_SEND"),
			null,
			new SimplePopupController.InputFieldConfig(420, string.Empty),
			new SimplePopupController.InputFieldConfig(20, string.Empty),
			LORNETIALocalization.Get("!!FACTION_MASS_MESSAGE_ENTER_BODY"),
			LORNETIALocalization.Get("!!FACTION_MASS_MESSAGE_ENTER_TITLE"));
	}

	private void EditMassMessageDoneCallback()
	{
		// The secondary field holds the subject and the primary field the body.
		string subject = Singleton<SimplePopupController>.Instance.GetSecondaryInputValue();
		string message = Singleton<SimplePopupController>.Instance.GetInputValue();
		if (ProfanityFilterDataManager.Instance != null)
		{
			subject = ProfanityFilterDataManager.Instance.ReplaceProfanity(subject);
			message = ProfanityFilterDataManager.Instance.ReplaceProfanity(message);
		}

		// Checked after profanity replacement; an empty body reopens the prompt, while an empty
		// subject is allowed.
		if (String.IsNullOrEmpty(message))
		{
			StartCoroutine(this.ShowMassMessageAfterDelay());
		}
		else
		{
			TFServerOp op = Multiplayer.Multiplayer.SyndicateSendMessage(SessionManager.INSTANCE.theSession, subject, message, FactionMessageSentCallback);
			ICMultiplayer.INST.BlockTillMessage(ICMPMessageType.SYNDICATE_SEND_MESSAGE, null, op);
			op.Execute();
		}
	}
	private void FactionMessageSentCallback(bool success, Dictionary<string,object> dict)
	{
	}

	private IEnumerator ShowMassMessageAfterDelay()
	{
		while (Singleton<SimplePopupController>.Instance.HideTween.AnyTweenPlaying())
		{
			yield return null;
		}

		this.OnClickMassMessage();
	}

	public void OnClickQuit()
	{
		if(!bMenuActive) return;
		// Restored by CancelQuitAlliance if the player stays, or by LeaveAllianceCallback once the
		// server answers.
		bMenuActive = false;

		string title = LORNETIALocalization.Get("!!ALLIANCE_CONFIRM_LEAVE_TITLE");
		string body = LORNETIALocalization.Get("!!ALLIANCE_CONFIRM_LEAVE");
		Singleton<SimplePopupController>.Instance.ShowPrompt(title,
			body,
			this.QuitAlliance,
			this.CancelQuitAlliance,
			LORNETIALocalization.Get("!!ALLIANCE_LEAVE"),
			LORNETIALocalization.Get("!!ALLIANCE_STAY"));
	}

	public void CancelQuitAlliance()
	{
		bMenuActive = true;
	}

	public void QuitAlliance()
	{
		AllianceManager am = AllianceManager.INSTANCE;
		List<string> members = am.PlayerAlliance.MemberIds;

		WPAnalyticsManager.Instance.TrackAllianceDataV2("Leave");

		// An owner leaving with other members present must name a successor; a sole member or
		// non-owner takes the plain leave path.
		if (members.Count > 1 && am.PlayerAlliance.Owner == SessionManager.INSTANCE.PlayerID) {
			// Successor choice: lowest Rank value wins, and on equal rank the higher PlayerPower
			// wins, the earlier member kept on a full tie. For A(rank 2, power 500), B(rank 1,
			// power 100), C(rank 1, power 300), B replaces A, then C replaces B. Members without
			// user data are skipped; if none have data, next_leader stays empty and is sent as is.
			int _rank = int.MaxValue;
			int _power = 0;
			string next_leader = string.Empty;
			foreach (string uid in members) {
				if (uid == am.PlayerAlliance.Owner)
					continue;
				AllianceUserData _data = am.GetAllianceUserData (uid);
				if (_data != null) {
					bool _replace = false;
					if (_data.Rank <= _rank) {
						if (_data.Rank == _rank) {
							if (_power < _data.PlayerPower)
								_replace = true;
						} else
							_replace = true;
					}

					if (_replace) { 
						_power = _data.PlayerPower;
						_rank = _data.Rank;
						next_leader = _data.Id;
					}
				}
			}


			// Set only on the leader path; nothing in this class resets it.
			ICMultiplayer.INST.RankToastDisabled = true;

			TFServerOp op = Multiplayer.Multiplayer.LeaderLeaveAlliance (SessionManager.INSTANCE.theSession, am.PlayerAlliance.ID, next_leader, LeaveAllianceCallback);
			ICMultiplayer.INST.BlockTillMessage (ICMPMessageType.LEAVE_ALLIANCE, null, op);
			op.Execute ();


		} else {
			TFServerOp op = Multiplayer.Multiplayer.LeaveAlliance(SessionManager.INSTANCE.theSession, am.PlayerAlliance.ID, LeaveAllianceCallback);
			ICMultiplayer.INST.BlockTillMessage(ICMPMessageType.LEAVE_ALLIANCE, null, op);
			op.Execute();
		}
	}

	/// <summary>
	/// Reached from OnProcessTransferOwnership; unlike the other ops, this leave is executed
	/// without BlockTillMessage.
	/// </summary>
	public void OnLeaderResigned(string old_user)
	{
		if (this.leaderQuittingAlliance)
		{
			TFServerOp op = Multiplayer.Multiplayer.LeaveAlliance(SessionManager.INSTANCE.theSession, AllianceManager.INSTANCE.PlayerAlliance.ID, LeaveAllianceCallback);
			op.Execute();
			this.leaderQuittingAlliance = false;
		}
	}

	//------------------------------------------------------------------------------------------------------------
	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		// Subscribed on push and removed in PopRoutine so the pair stays balanced across pushes.
		AllianceManager.INSTANCE.OnPendingApplicationAllianceIdsChanged += OnPendingApplicationAllianceIdsChanged;
		this.Populate(info.Get<AllianceData>(FactionDetailsController.infoKey_Faction));
		return base.PushRoutine(info);
	}

	//------------------------------------------------------------------------------------------------------------
	public override IEnumerator PopRoutine()
	{
		AllianceManager.INSTANCE.OnPendingApplicationAllianceIdsChanged -= OnPendingApplicationAllianceIdsChanged;
		return base.PopRoutine();
	}

	public override void OnFocus()
	{
		// Re-enables the menu gate closed by OnClickEdit once another screen pops back to this
		// one.
		bMenuActive = true;
		base.OnFocus();
		this.PreventTweens = false;
	}

	public override void OnLostFocus()
	{
		base.OnLostFocus();
	}

	/// <summary>
	/// Add and remove events both ignore their arguments and run the same refresh.
	/// </summary>
	public void OnFactionMemberAdd(AllianceUserData _user)
	{
		UpdateFactioninfo();
	}

	public void OnFactionMemberRemove(string _faction_id, string _user_id, bool _kicked)
	{
		UpdateFactioninfo();
	}

	private void UpdateFactioninfo()
	{
		if (this.factionTile != null && Alliance != null)
		{
			// For the player's own faction the manager's current PlayerAlliance replaces the
			// pushed data, so power and member count are current; other factions keep the pushed
			// object.
			if (Alliance.ID == AllianceManager.INSTANCE.PlayerAlliance.ID)
				Alliance = AllianceManager.INSTANCE.PlayerAlliance;
			this.factionTile.UpdateFactionPower((int)Alliance.Power);
			this.factionTile.UpdateMemberCount();
		}
		RefreshMemberList();
	}

	private void OnProcessPlayerAlliance(ICMultiplayer.AllianceProcessResult result)
	{
		// Results not listed here are ignored by this screen.
		switch (result)
		{
			case ICMultiplayer.AllianceProcessResult.SuccessJoin:
				this.OnAllianceJoinSuccess();
				break;
			case ICMultiplayer.AllianceProcessResult.SuccessJoinAlliance:
				this.OnAllianceJoinComplete();
				break;
			case ICMultiplayer.AllianceProcessResult.SuccessRequestJoin:
				this.OnAllianceRequestToJoinComplete();
				break;
			case ICMultiplayer.AllianceProcessResult.ErrorRequestJoin:
				this.onAllianceRequestToJoinFailed();
				break;
			case ICMultiplayer.AllianceProcessResult.ErrorFactionIsRequestOnly:
				this.onAllianceJoinFailedRequestOnly();
				break;
			case ICMultiplayer.AllianceProcessResult.ErrorFactionIsFull:
				this.onAllianceJoinFailedFull();
				break;
			case ICMultiplayer.AllianceProcessResult.ErrorPermissionDenyed:
				this.OnAlliancePermissionDenyed();
				break;
			case ICMultiplayer.AllianceProcessResult.ErrorFactionRankFull:
				this.onAllianceJoinFailedRankFull();
				break;
		}
	}

	private void OnAllianceJoinSuccess()
	{
		string title = LORNETIALocalization.Get("!!ALLIANCE_JOIN_TITLE");
		// Uses the manager's PlayerAlliance name, which refers to the faction just joined.
		string body = LORNETIALocalization.Get("!!ALLIANCE_JOIN_MESSAGE") + " " + AllianceManager.INSTANCE.PlayerAlliance.Name + ".";
		Singleton<SimplePopupController>.Instance.ShowMessage(title, body, () => 
		{ 
			BottomMenuController.INST.OnClickAllianceMenu(); 
		});

		GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.Join_Alliance, 1);
	}


	private void OnAlliancePermissionDenyed()
	{
		string title = LORNETIALocalization.Get("!!ALLIANCE_MOTD_DENY_TITLE");
		Singleton<SimplePopupController>.Instance.ShowMessage(title, (string)null);
	}

	private void OnAllianceJoinComplete()
	{
		// Saves player data once the join has been fully processed.
		PlayerInfoScript.GetInstance().SaveWP(null);
	}

	private void OnAllianceRequestToJoinComplete()
	{
		string title = LORNETIALocalization.Get("!!ALLIANCE_REQUEST_TITLE");
		// The localized message is a format string that receives the viewed faction's name.
		string body = string.Format(LORNETIALocalization.Get("!!ALLIANCE_REQUEST_MESSAGE"), Alliance.Name);
		Singleton<SimplePopupController>.Instance.ShowMessage(title, body);
	}

	private void onAllianceRequestToJoinFailed()
	{
		string title = LORNETIALocalization.Get("!!ALLIANCE_REQUEST_DENIED_TITLE");
		string body = LORNETIALocalization.Get("!!ALLIANCE_REQUEST_DENIED_MESSAGE") + " " + Alliance.Name + ".";
		Singleton<SimplePopupController>.Instance.ShowMessage(title, body);
		LORNETIASoundPlayer.Instance.PlayErrorSound();
		// Also logged as a critical error, unlike the other failure popups.
		LORNETIADebug.LogCriticalError(title + " - " + body);
	}

	private void onAllianceJoinFailedRequestOnly()
	{
		string title = LORNETIALocalization.Get("!!ALLIANCE_JOIN_NOT_OPEN_TITLE");
		string body = LORNETIALocalization.Get("!!ALLIANCE_JOIN_NOT_OPEN_BODY");

		Singleton<SimplePopupController>.Instance.ShowMessage(
			title, body, this.onAllianceJoinFailedRequestOnlyCallback);
		LORNETIASoundPlayer.Instance.PlayErrorSound();
	}

	private void onAllianceJoinFailedRequestOnlyCallback()
	{
		this.CloseScreen();
	}

	private void onAllianceJoinFailedFull()
	{
		string title = LORNETIALocalization.Get("!!ALLIANCE_JOIN_FULL_TITLE");
		string body = LORNETIALocalization.Get("!!ALLIANCE_JOIN_FULL_BODY");

		Singleton<SimplePopupController>.Instance.ShowMessage(
			title, body, this.onAllianceJoinFailedFullCallback);
		LORNETIASoundPlayer.Instance.PlayErrorSound();
	}

	private void onAllianceJoinFailedRankFull()
	{
		string title = LORNETIALocalization.Get("!!ALLIANCE_RANK_FULL_TITLE");
		string body = LORNETIALocalization.Get("!!ALLIANCE_RANK_FULL_BODY");

		Singleton<SimplePopupController>.Instance.ShowMessage(title, body);
		LORNETIASoundPlayer.Instance.PlayErrorSound();
	}

	private void onAllianceJoinFailedFullCallback()
	{
		this.CloseScreen();
	}

	private void OnProcessUpdateAllianceData()
	{
		// Only updates for the faction on screen cause a repopulate, which also restarts the
		// refresh loop.
		if (AllianceManager.INSTANCE.PlayerAlliance.ID == this.allianceID)
		{
			this.Populate(AllianceManager.INSTANCE.PlayerAlliance);
		}
	}

	private void onProcessSetMemberRankV2(AllianceUserData userDat, string prevRole)
	{

	}

	private void LeaderTransferCallback(bool success, Dictionary<string, object> dict)
	{
		bMenuActive = true;
	}

	private void LeaveAllianceCallback(bool success, Dictionary<string, object> dict)
	{
		// Re-enabled whether or not the leave succeeded.
		bMenuActive = true;
		if (success)
		{
		}
	}

	private void OnProcessTransferOwnership(string oldUserId, string newUserId)
	{
		// Runs the pending plain leave if one is flagged, then redraws only the two members whose
		// roles changed and recomputes the buttons, since the viewer may be either of them.
		this.OnLeaderResigned(oldUserId);
		List<string> memberIds = new List<string>();
		memberIds.Add(oldUserId);
		memberIds.Add(newUserId);
		rosterController.UpdateMemberTileInfo(memberIds);
		UpdateButtonsByPlayerPermission();
	}

	private void OnPendingApplicationAllianceIdsChanged()
	{
	}

	private void UpdateButtonsByPlayerPermission()
	{
		//reset all buttons
		goEditButton.SetActive(false);
		goMassMessageButton.SetActive(false);
		this.recruitingMessageButton.interactable = false;

		if (AllianceManager.INSTANCE.PlayerAlliance.Name != this.Alliance.Name)
			return;

		// The viewer is looked up by the save-data player ID; with no user data or no permission
		// entry, all three controls stay off.
		AllianceUserData currentPlayer = AllianceManager.INSTANCE.GetAllianceUserData(PlayerInfoScript.INSTANCE.SaveData.PlayerData.ID);
		//updating the detail based on user role
		if (currentPlayer != null)
		{
			FactionPermissionData permission = FactionPermissionsDataManager.GetMemberPermissions(currentPlayer);
			if (permission != null)
			{
				//enable/disable the edit button if the user has
				//permission to edit the faction status or details
				bool editFactionPermission = permission.EditFactionStatus || permission.EditFactionDetails;
				goEditButton.SetActive(editFactionPermission);

				bool SendMassMessage = false;
				// Mass messaging is decided by role string, not by permission data, but is only
				// reached when permission data exists.
				if (currentPlayer.Role == "Leader" ||
					currentPlayer.Role == "CoLeader" ||
					currentPlayer.Role == "Officer")
				{
					SendMassMessage = true;
				}
				goMassMessageButton.SetActive(SendMassMessage);

				//enable/disable the edit recruitment message
				this.recruitingMessageButton.interactable = permission.EditFactionDetails;
			}
		}

	}

	void UpdateJoinRequestButton()
	{
		// The label and the interactable state are set independently: the button can read
		// "requested" and still be interactable if CanMakeNewRequest allows it.
		bool isPendingApplication = AllianceManager.INSTANCE.IsPendingApplication(this.allianceID);
		bool isAllowedJoin = PlayerInfoScript.INSTANCE.SaveData.PlayerData.CanMakeNewRequest(this.allianceID);
		if (this.requestButton != null)
		{
			this.requestButton.interactable = isAllowedJoin;

			LORNETIAText text = this.requestButton.GetComponentInChildren<LORNETIAText>();
			if (text != null)
			{
				if (isPendingApplication)
				{
					text.text = LORNETIALocalization.Get("!!ALLIANCE_REQUESTED_LABEL");
				}
				else
				{
					text.text = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST");
				}
			}
		}
	}

	private void onProcessAllianceJoinRequestAccepted(string _faction_id, string _faction_name)
	{
		// Any accepted join request opens the alliance menu, whatever faction this screen is
		// showing.
		BottomMenuController.INST.OnClickAllianceMenu();
	}

	private void SetMemberListBottomPadding(float bottomPadding)
	{
		// Uses the FactionRosterController found on this GameObject, not the serialized
		// rosterController field; the padding is rounded to whole pixels and the scroller
		// refreshed so it relays its rows.
		FactionRosterController frc = gameObject.GetComponent<FactionRosterController>();
		if (frc != null)
		{
			if (frc.memberListRootObject != null)
			{
				EnhancedScroller escroll = frc.memberListRootObject.gameObject.GetComponent<EnhancedScroller>();
				if (escroll != null)
				{
					escroll.Padding.bottom = Mathf.RoundToInt(bottomPadding);
					escroll.Refresh();
				}
			}
		}
	}
}
