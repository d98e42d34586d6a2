using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The feud hub (frontEnd_factionFeud): the feud's name, where it stands and its countdown, the
/// player's team and, while brawling, the opposing faction and its members. It redraws when the
/// feud data arrives (FactionFeudManager.DisplayFactionFeudScreen), every second for the timer,
/// and whenever the feud's state changes. It also queues the war animations the player has not
/// seen yet: "opponent found" for the current brawl and the end of the last one.
/// </summary>
public class FactionFeudController : UIScreen
{
	public const string prefabName = "frontEnd_factionFeud";
	public const string BrawlHelpPrefabName = "frontEnd_factionfeud_brawlhelp";

	[Header("Feud")]
	public Text val_FeudTitle;
	public Text val_StateInfo;
	public Text val_Timer;

	[Header("Teams")]
	public GameObject NoTeamRoot;
	public GameObject SearchingRoot;
	public GameObject OpponentRoot;
	public FactionFeudFactionTileScript OpponentFactionTile;
	public FactionFeudMemberTileScript MemberTileTemplate;
	public Transform AllyMembersRoot;
	public Transform OpponentMembersRoot;

	private FactionFeudManager.State mLastState;
	private Coroutine mTimerCoroutine;

	/// <summary>
	/// The brawl whose war animation was queued last, so it is queued once.
	/// </summary>
	private string mQueuedAnimId;

	public override void Setup()
	{
		if (MemberTileTemplate != null)
		{
			MemberTileTemplate.gameObject.SetActive(false);
		}
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		RedrawFactionFeudData();
		StartTimer();
		yield return base.PushRoutine(info);
	}

	public override IEnumerator PopRoutine()
	{
		StopTimer();
		yield return base.PopRoutine();
	}

	public override void OnFocus()
	{
		base.OnFocus();
		RedrawFactionFeudData();
		StartTimer();
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ResetFactionFeudChatStackCounter();
	}

	public override void Back()
	{
		CloseScreen();
	}

	/// <summary>
	/// The server has answered about the player's past teams (a pending team has come): redraws.
	/// </summary>
	public void FlagPreviousTeamsComplete()
	{
		RedrawFactionFeudData();
	}

	public void OnClickJoinTeam()
	{
		Singleton<FactionFeudManager>.Instance.JoinTeam();
	}

	public void OnClickLeaveTeam()
	{
		Singleton<FactionFeudManager>.Instance.LeaveTeam();
	}

	public void OnClickFindOpponent()
	{
		Singleton<FactionFeudManager>.Instance.FindOpponent();
	}

	/// <summary>
	/// The feud leaderboard, with the standings asked for anew.
	/// </summary>
	public void OnClickLeaderboard()
	{
		Singleton<UIManager>.Instance.QueuePush(FactionFeudLeaderboardController.prefabName);
		Singleton<FactionFeudManager>.Instance.GetFactionFeudLeaderboard();
	}

	/// <summary>
	/// How a brawl's fights score (FactionFeudBrawlHelpScript).
	/// </summary>
	public void OnClickBrawlHelp()
	{
		Singleton<UIManager>.Instance.QueuePush(BrawlHelpPrefabName);
	}

	/// <summary>
	/// Draws the hub from the feud manager and queues an unseen war animation.
	/// </summary>
	public void RedrawFactionFeudData()
	{
		FactionFeudManager manager = Singleton<FactionFeudManager>.Instance;
		mLastState = manager.curState;
		DrawHeader(manager);

		FactionFeudMatchup ally = manager.curAllianceMatchup;
		FactionFeudMatchup opponent = manager.curOpponentMatchup;
		bool searching = manager.curPendingMatchup != null || (ally != null && opponent == null);
		UnityUtils.SetActive(NoTeamRoot, ally == null && manager.curPendingMatchup == null && mLastState == FactionFeudManager.State.Active);
		UnityUtils.SetActive(SearchingRoot, searching);
		UnityUtils.SetActive(OpponentRoot, ally != null && opponent != null);

		if (opponent != null && OpponentFactionTile != null)
		{
			OpponentFactionTile.PopulateValues(opponent.factionName, opponent.factionLogo, opponent.factionLevel, opponent.GetMemberCount(), opponent.factionWarScore, GetFactionRank(opponent.factionName));
		}
		FillMembers(AllyMembersRoot, ally != null ? ally.members : (manager.curPendingMatchup != null ? manager.curPendingMatchup.members : null));
		FillMembers(OpponentMembersRoot, opponent != null ? opponent.members : null);

		if (ally != null && !Singleton<ChatChannelManager>.Instance.IsSubscribedToFactionFeud() &&
			Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
		{
			Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION_FEUD).Subscribe(Singleton<AllianceManager>.Instance.PlayerAlliance.ID);
		}

		QueueWarAnims(manager);
	}

	private void DrawHeader(FactionFeudManager manager)
	{
		FactionFeudData feud = manager.curFactionFeud ?? manager.prevFactionFeud;
		switch (mLastState)
		{
			case FactionFeudManager.State.Upcoming:
				UnityUtils.SetText(val_FeudTitle, LORNETIALocalization.Get(feud.Name));
				UnityUtils.SetText(val_StateInfo, LORNETIALocalization.Get("!!STARTS_IN"));
				UnityUtils.SetText(val_Timer, PlayerInfoScript.BuildSeasonDaysString((int)(feud.startTime - TFUtils.ServerTimeUtc).TotalSeconds));
				break;
			case FactionFeudManager.State.Active:
				UnityUtils.SetText(val_FeudTitle, LORNETIALocalization.Get(feud.Name));
				UnityUtils.SetText(val_StateInfo, LORNETIALocalization.Get("!!ENDS"));
				UnityUtils.SetText(val_Timer, manager.warTimeLeftInFeudInString);
				break;
			case FactionFeudManager.State.Brawling:
				UnityUtils.SetText(val_FeudTitle, LORNETIALocalization.Get("!!FF_BRAWL2"));
				UnityUtils.SetText(val_StateInfo, LORNETIALocalization.Get("!!FF_ATTACK_TIMER"));
				UnityUtils.SetText(val_Timer, manager.warTimeLeftInFeudInString);
				break;
			default:
				UnityUtils.SetText(val_FeudTitle, feud != null ? LORNETIALocalization.Get(feud.Name) : string.Empty);
				UnityUtils.SetText(val_StateInfo, string.Empty);
				UnityUtils.SetText(val_Timer, LORNETIALocalization.Get("!!ENDED"));
				break;
		}
	}

	/// <summary>
	/// Queues the war animation the player has not seen (once per brawl): "opponent found" while
	/// brawling, else the end of the last brawl. Only while the hub is the top screen.
	/// </summary>
	private void QueueWarAnims(FactionFeudManager manager)
	{
		if (Singleton<UIManager>.Instance.TopScreen() != this)
		{
			return;
		}
		FactionFeudWarAnimsScript.WarAnimModes mode;
		string brawlId;
		if (manager.curAllianceMatchup != null && manager.curOpponentMatchup != null &&
			!manager.HasSeenBrawlMatchMakeAnim(manager.curAllianceMatchup.brawlID))
		{
			mode = FactionFeudWarAnimsScript.WarAnimModes.OPPONENT_FOUND;
			brawlId = manager.curAllianceMatchup.brawlID;
		}
		else if (manager.prevAllianceMatchup != null && manager.prevOpponentMatchup != null &&
			!manager.HasSeenEndBrawlAnim(manager.prevAllianceMatchup.brawlID))
		{
			mode = FactionFeudWarAnimsScript.WarAnimModes.END_OF_BRAWL;
			brawlId = manager.prevAllianceMatchup.brawlID;
		}
		else
		{
			return;
		}
		if (string.IsNullOrEmpty(brawlId) || brawlId + mode == mQueuedAnimId)
		{
			return;
		}
		mQueuedAnimId = brawlId + mode;
		ScreenInfo info = new ScreenInfo();
		info.Add(FactionFeudWarAnimsScript.infoWarAnimMode, mode);
		info.Add(FactionFeudWarAnimsScript.infoBrawlID, brawlId);
		Singleton<UIManager>.Instance.QueuePush(FactionFeudWarAnimsScript.prefabName, info);
	}

	/// <summary>
	/// One member tile per member (empty slots too) under root, made from the hidden template.
	/// </summary>
	private void FillMembers(Transform root, FactionFeudMember[] members)
	{
		if (root == null || MemberTileTemplate == null)
		{
			return;
		}
		foreach (Transform child in root)
		{
			if (child.gameObject.activeSelf)
			{
				Destroy(child.gameObject);
			}
		}
		if (members == null)
		{
			return;
		}
		for (int i = 0; i < members.Length; i++)
		{
			if (members[i] == null)
			{
				continue;
			}
			FactionFeudMemberTileScript tile = root.InstantiateAsChild(MemberTileTemplate);
			tile.gameObject.SetActive(true);
			tile.index = i;
			tile.Populate(members[i]);
		}
	}

	/// <summary>
	/// The faction's rank on the feud leaderboard, or 0 when it is not on it.
	/// </summary>
	private static int GetFactionRank(string factionName)
	{
		List<FactionFeudLeaderboardEntryData> board = Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard;
		if (board == null)
		{
			return 0;
		}
		for (int i = 0; i < board.Count; i++)
		{
			if (board[i] != null && board[i].name == factionName)
			{
				return board[i].rank > 0 ? board[i].rank : i + 1;
			}
		}
		return 0;
	}

	private void StartTimer()
	{
		StopTimer();
		if (gameObject.activeInHierarchy)
		{
			mTimerCoroutine = StartCoroutine(TimerRoutine());
		}
	}

	private void StopTimer()
	{
		if (mTimerCoroutine != null)
		{
			StopCoroutine(mTimerCoroutine);
			mTimerCoroutine = null;
		}
	}

	/// <summary>
	/// Once a second: the countdown, or a full redraw when the feud's state has changed.
	/// </summary>
	private IEnumerator TimerRoutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f);
			FactionFeudManager manager = Singleton<FactionFeudManager>.Instance;
			if (manager.curState != mLastState)
			{
				RedrawFactionFeudData();
			}
			else
			{
				DrawHeader(manager);
			}
		}
	}
}
