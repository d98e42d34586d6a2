/*
 * Builds the alliance member roster and keeps it current. refreshRosterList reads the player's
 * alliance, sorts members into rank groups and emits a heading followed by member rows for each
 * group. With use_recycle set, these become cells in mRosterList that are handed to MScrollers,
 * whose per-cell callbacks route back into the Populate methods here. Otherwise prefabs are placed
 * directly under memberListRootObject. Every multiplayer event subscribed in Start ends in a full
 * rebuild from AllianceManager.PlayerAlliance, and each rank, kick or transfer action sends a
 * server op and blocks on its reply type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

public class AllianceRosterController : MonoBehaviour 
{
	public GameObject memberPrefab;
	public GameObject memberHeaderPrefab;
	public GameObject adminPromoteDemotePrefab;
	public RectTransform memberListRootObject;
	
	public Button allianceHomeButton;

	/// <summary>
	/// Set only at runtime, not by Unity serialization; when true, PopulateAllianceMemberTile hides
	/// each member tile's admin button.
	/// </summary>
	[System.NonSerialized]
	public bool joinMode = false; // indicates alliance roster view is in "Join an alliance" mode

	/// <summary>
	/// Filled by refreshRosterList in AllianceManager debug mode, with one entry per non-owner
	/// member on each refresh, and searched by Name in GetDebugUserData.
	/// </summary>
	public List<AllianceUserData> debug_user_data_list = new List<AllianceUserData>();

	/// <summary>
	/// Member id stored by PromoteUser when the transfer prompt opens; TransferLeadership reads it
	/// only after the player confirms.
	/// </summary>
	string transferNewOwner;

	public MultiViewScrollerController MScrollers;
	/// <summary>
	/// Created lazily and cleared at the start of each refresh, so PrepareMemberCell and the header
	/// helper depend on a refresh being in progress.
	/// </summary>
	private List<MultiViewScrollerData> mRosterList;
	/// <summary>
	/// Nothing in this class changes it, so the scroller path is the one taken; the prefab-placing
	/// branches run only when it is false.
	/// </summary>
	private bool use_recycle = true;

	/// <summary>
	/// Subscribes seven handlers; OnDestroy removes the same seven, so the two lists must stay in
	/// step.
	/// </summary>
	void Start()
	{
		Singleton<ICMultiplayer>.Instance.onProcessAllianceApplicationReceived += OnProcessAllianceApplicationReceived;
		Singleton<ICMultiplayer>.Instance.onProcessApproveAllianceInviteSent += OnProcessApproveAllianceInviteSent;
		Singleton<ICMultiplayer>.Instance.onProcessRejectAllianceInviteSent += OnProcessRejectAllianceInviteSent;
		Singleton<ICMultiplayer>.Instance.onProcessAddAllianceMember += OnProcessAddAllianceMember;
		Singleton<ICMultiplayer>.Instance.onProcessSetMemberRank += OnSetMemberRank;
		Singleton<ICMultiplayer>.Instance.onProcessTransferOwnership += OnProcessTransferOwnership;
		Singleton<ICMultiplayer>.Instance.onProcessPlayerAlliance += OnProcessPlayerAlliance;
	}

	void OnDestroy()
	{
		if (Singleton<ICMultiplayer>.HasInstance) {
			Singleton<ICMultiplayer>.Instance.onProcessAllianceApplicationReceived -= OnProcessAllianceApplicationReceived;
			Singleton<ICMultiplayer>.Instance.onProcessApproveAllianceInviteSent -= OnProcessApproveAllianceInviteSent;
			Singleton<ICMultiplayer>.Instance.onProcessRejectAllianceInviteSent -= OnProcessRejectAllianceInviteSent;
			Singleton<ICMultiplayer>.Instance.onProcessAddAllianceMember -= OnProcessAddAllianceMember;
			Singleton<ICMultiplayer>.Instance.onProcessSetMemberRank -= OnSetMemberRank;
			Singleton<ICMultiplayer>.Instance.onProcessTransferOwnership -= OnProcessTransferOwnership;
			Singleton<ICMultiplayer>.Instance.onProcessPlayerAlliance -= OnProcessPlayerAlliance;
		}
	}

	/// <summary>
	/// Linear search that returns the first debug entry whose Name equals member, or null when none
	/// matches.
	/// </summary>
	private AllianceUserData GetDebugUserData(string member)
	{
		for (int i = 0; i < debug_user_data_list.Count; i++)
		{
			if (member == debug_user_data_list [i].Name)
			{
				return debug_user_data_list [i];
			}
		}
		return null;
	}

	/// <summary>
	/// The cast gives null when the data is not a member cell. The admin button is hidden after
	/// Populate runs, and only in joinMode.
	/// </summary>
	public void PopulateAllianceMemberTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		AllianceMemberTileCell _mcell = _data as AllianceMemberTileCell;
		AllianceMemberTileController mController = _go.GetComponent<AllianceMemberTileController>();
		if (mController != null)
		{
			mController.Populate(_mcell);
			if(joinMode && mController.adminButton)
			{
				mController.adminButton.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Callback that PrepareMemberCell assigns to applicant rows; it fills the tile through
	/// PopulateInvite instead of Populate.
	/// </summary>
	public void PopulateInviteMemberTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		AllianceMemberTileCell _mcell = _data as AllianceMemberTileCell;
		AllianceMemberTileController mController = _go.GetComponent<AllianceMemberTileController>();
		if (mController != null)
		{
			mController.PopulateInvite(_mcell);
		}
	}

	public void PopulateAllianceHeaderTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		AllianceHeaderTileCell _mcell = _data as AllianceHeaderTileCell;
		AllianceMemberHeaderTileController hController = _go.GetComponent<AllianceMemberHeaderTileController>();
		if (hController != null)
		{
			hController.Populate(_mcell);
		}
	}

	/// <summary>
	/// Appends one member cell to mRosterList. The display name and last-online text come from the
	/// caller, while the id and rank come from userData. invited chooses the populate callback the
	/// scroller will run for this cell.
	/// </summary>
	private void PrepareMemberCell(string name, string lasOnline, AllianceUserData userData, bool invited = false)
	{
		AllianceMemberTileCell cell = new AllianceMemberTileCell();
		cell.name = name;
		cell.id = userData.Id;
		cell.rank = userData.Rank;
		cell.lastOnline = lasOnline;
		cell.rosterController = this;
		// Marks the viewer's own row by comparing the cell id with the saved player ID.
		cell.myEntry = (cell.id == Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
		if (invited) {
			cell.DataPopulateCallback = PopulateInviteMemberTile;
		} else {
			cell.DataPopulateCallback = PopulateAllianceMemberTile;
		}
		mRosterList.Add(cell);
	}

	/// <summary>
	/// Rebuilds the roster in display order: applicants (for rank 4 or 5 viewers only), the leader
	/// heading and owner, then rank 4, rank 3 and all other ranks. A group with no members gets no
	/// heading. The leader heading is always added, but the owner row appears only if the owner's
	/// user data is found.
	/// </summary>
	public void refreshRosterList(AllianceData allianceData)
	{
		if (use_recycle) {
			if (mRosterList == null) {
				mRosterList = new List<MultiViewScrollerData>();
			}
			mRosterList.Clear();
		}
		List<string> pendingApplicants = allianceData.PendingJoinUserIds;
		List<string> members = allianceData.MemberIds;

		List<string> AdminMemberList = new List<string>();
		List<string> EnforcerMemberList = new List<string>();
		List<string> MemberList = new List<string>();

		for (int i = 0; i < members.Count; i++)
		{
			// The owner is skipped here because it is listed separately under the leader heading.
			if (allianceData.Owner == members [i])
				continue;

			AllianceUserData data = null;
			// In debug mode each member gets a new AllianceUserData record, which is also appended
			// to debug_user_data_list for the later lookup by Name.
			if (Singleton<AllianceManager>.Instance.debug_mode) {
				data = new AllianceUserData (members [i], string.Empty, 1, 0, 0, 0, 0);
				debug_user_data_list.Add (data);
			} else {
				data = Singleton<AllianceManager>.Instance.GetAllianceUserData(members [i]);
			}
			// Members without user data are left out of every group. Rank 4 goes to officers, 3 to
			// enforcers, and any other rank to recruits.
			if (data != null)
			{
				if (data.Rank == 4)
				{
					AdminMemberList.Add(members [i]);
				}
				else if (data.Rank == 3)
				{
					EnforcerMemberList.Add(members [i]);
				}
				else
				{
					MemberList.Add(members [i]);
				}
			}
		}

		// Offsets matter only in the prefab path. Each heading moves the cursor down 90 and each
		// row down 100. Example: with one applicant, the requests heading sits at 0, the applicant
		// at -90, the leader heading at -190 and the owner at -280.
		float headerOffset = 0f;
		float headerOffsetSize = 90f;
		float playerOffsetSize = 100f;

		// Applicants are listed only outside debug mode, and only when the viewer's own record has
		// rank 4 or 5.
		if (!Singleton<AllianceManager>.Instance.debug_mode)
		{
			AllianceUserData currentUser = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<SessionManager>.Instance.PlayerID);
			if (currentUser != null)
			{
				if ((currentUser.Rank == 4) || (currentUser.Rank == 5))
				{
					if (pendingApplicants.Count > 0) 
					{
						AddMemberHeadingListing(LORNETIALocalization.Get("!!ALLIANCE_REQUESTS"), headerOffset);
						headerOffset -= headerOffsetSize;
					}
					foreach (string str in pendingApplicants)
					{
						AddMemberListing(str, headerOffset, true);
						headerOffset -= playerOffsetSize;
					}
				}
			}
		}

		AddMemberHeadingListing(LORNETIALocalization.Get("!!ALLIANCE_RANK_LEADER"), headerOffset);
		headerOffset -= headerOffsetSize;

		string owner = allianceData.Owner;
		// ignore_debug makes the owner lookup go through AllianceManager even in debug mode,
		// because the owner was never added to debug_user_data_list.
		AddMemberListing(owner, headerOffset, false, true);
		headerOffset -= playerOffsetSize;

		if (AdminMemberList.Count > 0) 
		{
			AddMemberHeadingListing(LORNETIALocalization.Get("!!ALLIANCE_RANK_OFFICERS"), headerOffset);
			headerOffset -= headerOffsetSize;
		}
		foreach (string str in AdminMemberList)
		{
			AddMemberListing(str, headerOffset, false);
			headerOffset -= playerOffsetSize;
		}

		if (EnforcerMemberList.Count > 0) 
		{
			AddMemberHeadingListing(LORNETIALocalization.Get("!!ALLIANCE_RANK_ENFORCERS"), headerOffset);
			headerOffset -= headerOffsetSize;
		}
		foreach (string str in EnforcerMemberList)
		{
			AddMemberListing(str, headerOffset, false);
			headerOffset -= playerOffsetSize;
		}

		if (MemberList.Count > 0) 
		{
			AddMemberHeadingListing(LORNETIALocalization.Get("!!ALLIANCE_RANK_RECRUITS"), headerOffset);
			headerOffset -= headerOffsetSize;
		}
		foreach (string str in MemberList)
		{
			AddMemberListing(str, headerOffset, false);
			headerOffset -= playerOffsetSize;
		}

		// ToArray passes a snapshot of the cells, so later changes to mRosterList only show after
		// another refresh.
		if (use_recycle) {
			//set data
			MScrollers.SetData (mRosterList.ToArray ());
			//update
			MScrollers.Reset ();
		}
	}

	/// <summary>
	/// offset is unused on this path; the heading is only appended as a cell.
	/// </summary>
	private void AddMemberHeadingListingRecycle(string title, float offset)
	{
		AllianceHeaderTileCell cell = new AllianceHeaderTileCell();
		cell.name = title;
		cell.DataPopulateCallback = PopulateAllianceHeaderTile;
		mRosterList.Add(cell);
	}

	/// <summary>
	/// Prefab path: parents the heading under the list root, resets its scale to one after
	/// parenting, and places it at x -100 and the given y.
	/// </summary>
	private void AddMemberHeadingListing(string title, float offset)
	{
		if (use_recycle) {
			AddMemberHeadingListingRecycle (title, offset);
			return;
		}
		float xOffset = -100f;
		float yOffset = offset;
		Vector3 headerInitPos = new Vector3(xOffset, yOffset, memberHeaderPrefab.transform.position.z);

		GameObject newListingHeading = Instantiate(memberHeaderPrefab, memberHeaderPrefab.transform.position, memberHeaderPrefab.transform.rotation) as GameObject;
		newListingHeading.transform.SetParent(memberListRootObject.gameObject.transform);
		newListingHeading.transform.localScale = Vector3.one;
		newListingHeading.transform.localPosition = headerInitPos;

		AllianceMemberHeaderTileController headerTileController = newListingHeading.GetComponent<AllianceMemberHeaderTileController>();

		headerTileController.SetTitle(title);
	}

	/// <summary>
	/// Looks up member in the debug list, or in AllianceManager when ignore_debug is set or debug
	/// mode is off; an unknown member adds nothing. The viewer's own row is always labelled online,
	/// other members get a last-online label, and invited rows get empty text.
	/// </summary>
	private void AddMemberListingRecycle (string member, float offset, bool invited, bool ignore_debug = false)
	{
		AllianceUserData data = null;
		if (Singleton<AllianceManager>.Instance.debug_mode && !ignore_debug) {
			data = GetDebugUserData (member);
		} else {
			data = Singleton<AllianceManager>.Instance.GetAllianceUserData (member);
		}
		if (data != null) {
			string playerName = data.Name;
			// Without a name, the first six characters of the id are shown instead.
			if (string.IsNullOrEmpty (playerName)) {
				playerName = data.Id.Substring (0, 6);
			}

			if (data.Id == Singleton<SessionManager>.Instance.PlayerID) {
				PrepareMemberCell (playerName, LORNETIALocalization.Get ("!!ONLINE"), data);
			} else if (!invited) { // player is a member

				string lastSeen = LORNETIALocalization.Get ("!!OFFLINE");

				// LastOnline 0 means online now. A positive value is read as milliseconds since
				// the Unix epoch in UTC, and a negative value keeps the offline label. Example:
				// 3600000 is one hour after the epoch, and GetTimeAgo then formats the gap from
				// server time.
				if (data.LastOnline == 0) {
					lastSeen = LORNETIALocalization.Get ("!!ONLINE");
				} else if (data.LastOnline > -1) {
					System.DateTime _center = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
					System.DateTime actualDate = _center.AddMilliseconds(data.LastOnline);        


					lastSeen = LORNETIALocalization.Get ("!!LAST_ONLINE") + ": " + GetTimeAgo (actualDate);
				}
				PrepareMemberCell (playerName, lastSeen, data);
			} else { // player is invited
				PrepareMemberCell (playerName, string.Empty, data, true);
			}
		}
	}

	/// <summary>
	/// Takes the recycle path when use_recycle is set. Otherwise it places a member prefab at x 0
	/// and the given y and fills its tile controller directly, using the same online, last-online
	/// and invited rules.
	/// </summary>
	private void AddMemberListing (string member, float offset, bool invited, bool ignore_debug = false)
	{
		if (use_recycle) {
			AddMemberListingRecycle (member, offset, invited, ignore_debug);
			return;
		}

		AllianceUserData data = null;
		if (Singleton<AllianceManager>.Instance.debug_mode && !ignore_debug) {
			data = GetDebugUserData (member);
		} else {
			data = Singleton<AllianceManager>.Instance.GetAllianceUserData (member);
		}
		if (data != null)
		{
			float xOffset = 0f;
			float yOffset = offset;
			Vector3 playerInitPos = new Vector3(xOffset, yOffset, memberPrefab.transform.position.z);

			GameObject newListing = Instantiate(memberPrefab, memberPrefab.transform.position, memberPrefab.transform.rotation) as GameObject;
			newListing.transform.SetParent(memberListRootObject.gameObject.transform);
			newListing.transform.localScale = Vector3.one;
			newListing.transform.localPosition = playerInitPos;

			string playerName = data.Name;
			if (string.IsNullOrEmpty (playerName)) {
				playerName = data.Id.Substring (0, 6);
			}

			if (data.Id == Singleton<SessionManager>.Instance.PlayerID)
			{
				AllianceMemberTileController playerTileController = newListing.GetComponent<AllianceMemberTileController>();
                playerTileController.UpdateMemberInfo(playerName, data.Id, data.Rank, LORNETIALocalization.Get("!!ONLINE"), this, true);
			}
			else
			{
				if (invited) // don't switch pending members to online once they've been admitted; only happens when admin gets this notification first
				{ 
					// player is invited
					AllianceMemberTileController playerTileController = newListing.GetComponent<AllianceMemberTileController>();
                    if (playerTileController != null)
                    {
                        playerTileController.UpdateInvitedInfo(playerName, data.Id, this);
                    }
				}
				else // player is a member
				{
                    AllianceMemberTileController playerTileController = newListing.GetComponent<AllianceMemberTileController>();
					if (playerTileController != null)
					{
						string lastSeen = LORNETIALocalization.Get("!!OFFLINE");

						if (data.LastOnline == 0)
						{
							lastSeen = LORNETIALocalization.Get("!!ONLINE");
						}
						else if (data.LastOnline > -1)
						{
                            System.DateTime _center = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                            System.DateTime actualDate = _center.AddMilliseconds(data.LastOnline);        


							lastSeen = LORNETIALocalization.Get("!!LAST_ONLINE") + ": " + GetTimeAgo(actualDate);
						}

                        playerTileController.UpdateMemberInfo(playerName, data.Id, data.Rank, lastSeen, this);
					}
				}
			}
		}
	}

    /// <summary>
    /// Uses only the largest nonzero component of the span, not totals: 1 day 23 hours gives 1 with
    /// the singular day text, and 3 hours 20 minutes gives 3 with the plural hours text. A zero
    /// span gives 0 with the seconds text. MinValue, or a future dateTime whose seconds component
    /// is negative, reaches the fixed English string.
    /// </summary>
    public static string GetTimeAgo(System.DateTime dateTime)
    {
		System.DateTime currentDate = TFUtils.ServerTimeUtc;
		if (dateTime != System.DateTime.MinValue)
		{
			System.TimeSpan span = currentDate - dateTime;
			int diffDays = span.Days;
			int diffHours = span.Hours;
			int diffMinutes = span.Minutes;
            int diffSeconds = span.Seconds;

            if (diffDays >= 1)
			{
				return diffDays > 1 ? (diffDays + " " + LORNETIALocalization.Get("!!DAYS_AGO")) : (diffDays + " " + LORNETIALocalization.Get("!!DAY_AGO"));
			}

			if (diffHours >= 1)
			{
				return diffHours > 1 ? (diffHours + " " + LORNETIALocalization.Get("!!HRS_AGO")) : (diffHours + " " + LORNETIALocalization.Get("!!HR_AGO"));
			}

			if (diffMinutes >= 1)
			{
				return diffHours != 1 ? (diffMinutes + " " + LORNETIALocalization.Get("!!MIN_AGO")) : (diffMinutes + " " + LORNETIALocalization.Get("!!MIN_AGO"));
			}

            if (diffSeconds >= 0)
			{
                return diffSeconds != 1 ? (diffSeconds + " " + LORNETIALocalization.Get("!!SEC_AGO")) : (diffSeconds + " " + LORNETIALocalization.Get("!!SEC_AGO"));
			}
		}
		return "X Seconds Ago";
    }
    
	/// <summary>
	/// A rank-4 member is promoted by handing over leadership: the id is stored and a prompt calls
	/// TransferLeadership or CancelTransfer. That branch does not compare against the viewer's
	/// rank. A lower member rises one step only while still below the viewer; for example, a rank-3
	/// viewer can lift 1 to 2 and 2 to 3, but not 3.
	/// </summary>
	public void PromoteUser(string memberId, string memberName)
	{
		AllianceUserData memberData = Singleton<AllianceManager>.Instance.GetAllianceUserData(memberId);
		AllianceUserData currentUser = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<SessionManager>.Instance.PlayerID);
		if (memberData != null && currentUser != null) {
			// transfer ownership
			if (memberData.Rank == 4) {
				string title = LORNETIALocalization.Get ("!!ALLIANCE_CONFIRM_LEAD_TRANSFER");
				string body = LORNETIALocalization.Get ("!!ALLIANCE_CONFIRM_LEAD_TRANSFER_DESC");
				body = string.Format (body, memberName);

				transferNewOwner = memberId;
				Singleton<SimplePopupController>.Instance.ShowPrompt(title, body, TransferLeadership, CancelTransfer, LORNETIALocalization.Get("!!ALLIANCE_TRANSFER"), LORNETIALocalization.Get("!!BUTTON_CANCEL"));
			// assign rank
			} else if (memberData.Rank < currentUser.Rank) {
				int newRank = memberData.Rank + 1;
				// The wait for SET_MEMBER_RANK is registered before Execute. The roster is rebuilt
				// when onProcessSetMemberRank fires.
				TFServerOp op = Multiplayer.Multiplayer.PromoteAllianceMember(Singleton<SessionManager>.Instance.theSession, Singleton<AllianceManager>.Instance.PlayerAlliance.ID, memberId, newRank);
				Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.SET_MEMBER_RANK, null, op);
				op.Execute();
				Singleton<WPAnalyticsManager>.Instance.TrackAllianceData("Assign Rank", newRank);
			}
		}
	}

	/// <summary>
	/// Runs when the prompt is confirmed. It re-checks that transferNewOwner is still a member,
	/// since membership can change while the prompt is open.
	/// </summary>
	public void TransferLeadership()
	{
		bool memberInAlliance = false;
		List<string> members = Singleton<AllianceManager>.Instance.PlayerAlliance.MemberIds;
		foreach (string member in members)
		{
			if (member == transferNewOwner)
			{
				memberInAlliance = true;
				break;
			}
		}

		if (memberInAlliance)
		{
			TFServerOp op = Multiplayer.Multiplayer.TransferLeadership (Singleton<SessionManager>.Instance.theSession, Singleton<AllianceManager>.Instance.PlayerAlliance.ID, transferNewOwner);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage (ICMPMessageType.TRANSFER_LEADERSHIP, null, op);
			op.Execute ();
			Singleton<WPAnalyticsManager>.Instance.TrackAllianceData("Assign Rank", 4);
		}
		else
		{
			StartCoroutine(ShowTransferErrorAfterDelay());
		}
	}

	/// <summary>
	/// Waits frame by frame until the popup's hide tween stops, so the error does not open while
	/// the confirm prompt is still closing. Then it plays the error sound, shows the message and
	/// logs.
	/// </summary>
	private IEnumerator ShowTransferErrorAfterDelay()
	{
		while (Singleton<SimplePopupController>.Instance.HideTween.AnyTweenPlaying())
		{
			yield return null;	
		}

		Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
		Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!ERROR_TRANSFER_TITLE"), LORNETIALocalization.Get("!!ERROR_TRANSFER_NOT_IN_ALLIANCE"));

		LORNETIADebug.LogCriticalError("Transfer Error - Member is no longer a part of the alliance.  Transfer Failed.");
	}

	public void CancelTransfer()
	{
		// do nothing
	}

	public void OnTransferLeadershipComplete()
	{
		refreshRosterList(Singleton<AllianceManager>.Instance.PlayerAlliance);
	}

	/// <summary>
	/// memberName is used as the user id for both the lookup and the server op. The member must be
	/// above rank 1 and below the viewer; for example, a rank-3 member under a rank-4 viewer drops
	/// to 2.
	/// </summary>
	public void DemoteUser(string memberName)
	{
		AllianceUserData memberData = Singleton<AllianceManager>.Instance.GetAllianceUserData(memberName);
		AllianceUserData currentUser = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<SessionManager>.Instance.PlayerID);
		if (memberData != null && currentUser != null && memberData.Rank > 1 && memberData.Rank < currentUser.Rank)
		{
			int newRank = memberData.Rank - 1;
			TFServerOp op = Multiplayer.Multiplayer.DemoteAllianceMember(Singleton<SessionManager>.Instance.theSession, Singleton<AllianceManager>.Instance.PlayerAlliance.ID, memberName, newRank);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.SET_MEMBER_RANK, null, op);
			op.Execute(); 
			Singleton<WPAnalyticsManager>.Instance.TrackAllianceData("Assign Rank", newRank); 
		}
	}

	/// <summary>
	/// The rank is read before the kick is sent, so analytics records the rank held at removal; no
	/// rank check is made here.
	/// </summary>
	public void KickUser(string memberName)
	{
		int prevRank = Singleton<WPAnalyticsManager>.Instance.GetRankInAlliance(memberName);
		TFServerOp op = Multiplayer.Multiplayer.KickAllianceMember(Singleton<SessionManager>.Instance.theSession, Singleton<AllianceManager>.Instance.PlayerAlliance.ID, memberName);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.KICK_ALLIANCE_MEMBER, null, op);
		op.Execute();
		Singleton<WPAnalyticsManager>.Instance.TrackAllianceData("Kick Out", prevRank);
	}

	private void OnSetMemberRank(AllianceUserData userDat, int prevRank)
	{
		refreshRosterList(Singleton<AllianceManager>.Instance.PlayerAlliance);
	}

	public void MenuShowFunc()
	{
		// do nothing
	}

	#region communications

	private void OnProcessAllianceApplicationReceived( string userId )
	{
		refreshRosterList(Singleton<AllianceManager>.Instance.PlayerAlliance);
	}

	private void OnProcessApproveAllianceInviteSent( string synId, string aName )
	{
		refreshRosterList(Singleton<AllianceManager>.Instance.PlayerAlliance);
	}

	private void OnProcessRejectAllianceInviteSent( string userId )
	{
		refreshRosterList(Singleton<AllianceManager>.Instance.PlayerAlliance);
	}

	private void OnProcessAddAllianceMember(AllianceUserData userDat)
	{
		refreshRosterList(Singleton<AllianceManager>.Instance.PlayerAlliance);
	}

	/// <summary>
	/// The three error results leave the roster unchanged. Otherwise it refreshes only when
	/// PlayerAlliance has a real alliance name.
	/// </summary>
	private void OnProcessPlayerAlliance(ICMultiplayer.AllianceProcessResult result)
	{
		if (result == ICMultiplayer.AllianceProcessResult.Error 
			|| result == ICMultiplayer.AllianceProcessResult.ErrorCreateAlreadyExists 
			|| result == ICMultiplayer.AllianceProcessResult.ErrorRequestJoin)
		{
			return;
		}

		if (Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
		{
			refreshRosterList(Singleton<AllianceManager>.Instance.PlayerAlliance);
		}
	}

	private void OnProcessTransferOwnership(string oldUserId, string newUserId)
	{
		OnTransferLeadershipComplete();
	}

	#endregion
}
