using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The details screen of a rules-based event (frontEnd_rbe_event_details). It shows the event
/// given as "event" in its screen info, or else the first event the server listed, with the
/// player's progress in it: score and rank, the points each of its point methods brought, the next
/// milestone to claim (Claim claims it at the server), and the event's leaderboard. On push it
/// fetches the events (the push waits for them), the player's progress and the leaderboard, and
/// shows them as they come.
/// </summary>
public class RBEEventDetailsController : UIScreen
{
	public Text EventNameText;

	public Image EventIcon;

	public Text ScoreText;

	public Text RankText;

	/// <summary>
	/// One line a point method: its ID and the points it brought.
	/// </summary>
	public Text PointMethodsText;

	/// <summary>
	/// The points of the next milestone to claim; empty when there is none.
	/// </summary>
	public Text NextMilestoneText;

	/// <summary>
	/// Shown while a milestone can be claimed.
	/// </summary>
	public GameObject ClaimButton;

	/// <summary>
	/// One line a player of the event's leaderboard: rank, name and score.
	/// </summary>
	public Text LeaderboardText;

	private RBEEventData mGivenEvent;
	private bool mLeaderboardAsked;

	/// <summary>
	/// The event shown; null when none was given and the server listed none.
	/// </summary>
	public RBEEventData SelectedEvent { get; private set; }

	/// <summary>
	/// The player's progress in the event shown; null until it came.
	/// </summary>
	public RBEUser SelectedUser { get; private set; }

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		mGivenEvent = info != null ? info.TryGet<RBEEventData>("event") : null;
		mLeaderboardAsked = false;
		Populate();

		Session session = Singleton<SessionManager>.Instance.theSession;
		if (session != null)
		{
			bool listed = false;
			Multiplayer.Multiplayer.GetRulesBasedEvents(session, delegate(bool success, Dictionary<string, object> dict)
			{
				listed = true;
				OnReceived(success, dict);
			}).Execute();
			TFServerOp op = Multiplayer.Multiplayer.GetRulesBasedEventsProgress(session, OnReceived);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_RULES_BASED_EVENTS_PROGRESS, null, op);
			op.Execute();
			// The title bar names the event shown once the push is done.
			while (!listed)
			{
				yield return null;
			}
		}

		yield return base.PushRoutine(info);
	}

	public void OnClickClaim()
	{
		if (SelectedUser != null && SelectedUser.GetNextClaimable() != null)
		{
			SelectedUser.OnClickClaim(OnReceived);
		}
	}

	private void OnReceived(bool success, Dictionary<string, object> dict)
	{
		if (this == null)
		{
			return;
		}
		Populate();
		if (!mLeaderboardAsked && SelectedEvent != null)
		{
			mLeaderboardAsked = true;
			Multiplayer.Multiplayer.GetRulesBasedEventLeaderboard(Singleton<SessionManager>.Instance.theSession, SelectedEvent.ID, OnLeaderboardReceived).Execute();
		}
	}

	private void OnLeaderboardReceived(bool success, Dictionary<string, object> dict)
	{
		if (this != null)
		{
			Populate();
		}
	}

	private void Populate()
	{
		List<RBEEventData> events = Singleton<RBEManager>.Instance.lastRBEEvents;
		SelectedEvent = mGivenEvent != null ? mGivenEvent : (events.Count > 0 ? events[0] : null);
		SelectedUser = SelectedEvent != null ? Singleton<RBEManager>.Instance.GetUser(SelectedEvent.ID) : null;

		if (SelectedEvent != null)
		{
			UnityUtils.SetText(EventNameText, SelectedEvent.EventName);
			if (EventIcon != null && !string.IsNullOrEmpty(SelectedEvent.EventSidebarIcon))
			{
				LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(SelectedEvent.EventSidebarIcon, EventIcon);
			}
		}

		RBEMilestoneEntry next = SelectedUser != null ? SelectedUser.GetNextClaimable() : null;
		UnityUtils.SetText(ScoreText, SelectedUser != null ? SelectedUser.Score.ToString() : string.Empty);
		UnityUtils.SetText(RankText, SelectedUser != null && SelectedUser.Rank > 0 ? SelectedUser.Rank.ToString() : string.Empty);
		UnityUtils.SetText(NextMilestoneText, next != null ? next.MilestonePoint.ToString() : string.Empty);
		UnityUtils.SetActive(ClaimButton, next != null);

		StringBuilder methods = new StringBuilder();
		if (SelectedUser != null)
		{
			foreach (RBEPointMethodEntry method in SelectedUser.GetAllMethodList())
			{
				methods.Append(method.PointMethodID).Append(": ").Append(SelectedUser.GetProgressPoint(method)).Append('\n');
			}
		}
		UnityUtils.SetText(PointMethodsText, methods.ToString().TrimEnd('\n'));

		StringBuilder board = new StringBuilder();
		RBELeaderboard leaderboard = Singleton<RBEManager>.Instance.lastRBELeaderboard;
		if (leaderboard != null && SelectedEvent != null && leaderboard.EventID == SelectedEvent.ID)
		{
			foreach (RBEEntry entry in leaderboard.LeaderboardEntries)
			{
				board.Append(entry.Rank).Append(". ").Append(entry.UserName).Append(' ').Append(entry.Score).Append('\n');
			}
		}
		UnityUtils.SetText(LeaderboardText, board.ToString().TrimEnd('\n'));
	}
}
