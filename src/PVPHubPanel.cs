using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// The PvP hub screen (frontEnd_pvp_hub): the player's PvP standing (league, rank points, rank,
/// battles and wins, win streak) and defensive lineup. On push it fetches the standing (GET_PVP)
/// and shows it when the reply comes; the lineup screens refresh it when they close. It also
/// fetches the tournament running (the push waits for it; a new one is announced,
/// PVPNewNotification) and the battle log,
/// and its buttons open the attack and defence lineups, the leaderboard and the battle log.
/// </summary>
public class PVPHubPanel : UIScreen
{
	public Text PlayerName;

	public Text LeagueName;

	public Text RankPoints;

	public Text CurrentRank;

	public Text Battles;

	public Text AttackWins;

	public Text DefenseWins;

	public Text WinStreak;

	/// <summary>
	/// The slots showing the defensive lineup, in lineup order.
	/// </summary>
	public PVEPrepScreenWrestlerSlot[] DefensiveSlots;

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		PopulateHubPanel();
		Session session = Singleton<SessionManager>.Instance.theSession;
		if (session != null)
		{
			bool known = false;
			Multiplayer.Multiplayer.GetTournaments(session, delegate(bool success, Dictionary<string, object> dict)
			{
				known = true;
				OnGetTournaments(success, dict);
			}).Execute();
			Multiplayer.Multiplayer.GetBattleLog(session).Execute();
			Multiplayer.Multiplayer.ExecuteBlockingGetPVPData(session, OnGetPVPData);
			// The title bar names the tournament's season once the push is done.
			while (!known)
			{
				yield return null;
			}
		}
		yield return base.PushRoutine(info);
	}

	public void OnClickAttack()
	{
		Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_offensive");
	}

	public void OnClickDefense()
	{
		Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_defensive");
	}

	public void OnClickLeaderboard()
	{
		Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_leaderboard");
	}

	public void OnClickBattleLog()
	{
		Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_battlelog");
	}

	/// <summary>
	/// Once the tournament is known, a new one is announced over the hub.
	/// </summary>
	private void OnGetTournaments(bool success, Dictionary<string, object> dict)
	{
		if (this != null && success)
		{
			PVPNewNotification.Show();
		}
	}

	/// <summary>
	/// Shows the standing of the last GET_PVP reply (blank when there is none) and the defensive
	/// lineup.
	/// </summary>
	public void PopulateHubPanel()
	{
		WPTournamentPlayerData data = ICMultiplayer.lastTournamentPlayerData;
		UnityUtils.SetText(PlayerName, data != null ? data.playerName : string.Empty);
		UnityUtils.SetText(LeagueName, data != null ? LORNETIALocalization.Get(data.leagueID) : string.Empty);
		UnityUtils.SetText(RankPoints, data != null ? data.rankpoint.ToString() : string.Empty);
		UnityUtils.SetText(CurrentRank, data != null ? data.currentRank.ToString() : string.Empty);
		UnityUtils.SetText(Battles, data != null ? data.battles.ToString() : string.Empty);
		UnityUtils.SetText(AttackWins, data != null ? data.attackWins.ToString() : string.Empty);
		UnityUtils.SetText(DefenseWins, data != null ? data.defenseWins.ToString() : string.Empty);
		UnityUtils.SetText(WinStreak, data != null ? data.winStreak.ToString() : string.Empty);

		if (DefensiveSlots != null)
		{
			List<WrestlerItem> defense = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS;
			for (int i = 0; i < DefensiveSlots.Length; i++)
			{
				if (DefensiveSlots[i] != null)
				{
					DefensiveSlots[i].Populate(defense != null && i < defense.Count ? defense[i] : null, false);
				}
			}
		}
	}

	private void OnGetPVPData(bool success, Dictionary<string, object> dict)
	{
		if (this != null)
		{
			PopulateHubPanel();
		}
	}
}
