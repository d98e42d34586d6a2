using System.Collections.Generic;

/// <summary>
/// What the current session is doing, not saved: the quest about to be fought or being fought,
/// the kind of match, the line-ups on both sides and the tutorial state in progress.
/// </summary>
public class GameStateData
{
	/// <summary>
	/// Wrestlers per side; a match has at most three on each.
	/// </summary>
	public const int MAX_WRESTLERS_PER_SIDE = 3;

	/// <summary>
	/// The opponent slots of a match.
	/// </summary>
	public const int MAX_OPPONENT_WRESTLERS = 5;

	public QuestData CurrentActiveQuest { get; private set; }

	public LeagueData CurrentActiveQuestLeague { get; private set; }

	/// <summary>
	/// Quests that open once the current one is won; they get the "new" mark after the match.
	/// </summary>
	public List<QuestData> NextQuests;

	public bool IsPVP;

	public bool IsFactionFeud;

	public bool IsFightCard;

	/// <summary>
	/// The PvP opponent picked for the next match (a revenge match sets the one from the battle
	/// log).
	/// </summary>
	public WPOpponentData PVPOpponent;

	/// <summary>
	/// The battle log entry being avenged when the next PvP match is a revenge match, else null.
	/// </summary>
	public WPBattleLogEntry RevengeEntry;

	/// <summary>
	/// The player's line-up for the next match; an empty slot means the selected wrestler.
	/// </summary>
	public WrestlerItem[] PlayerWrestlers = new WrestlerItem[MAX_WRESTLERS_PER_SIDE];

	/// <summary>
	/// The opponents for the next match (up to five: a PvP line-up fills five slots, a gauntlet
	/// meets its opponents in turn); an empty first slot means the quest's own loadout.
	/// </summary>
	public WrestlerItem[] OpponentWrestlers = new WrestlerItem[MAX_OPPONENT_WRESTLERS];

	/// <summary>
	/// The main opponent, the first of OpponentWrestlers.
	/// </summary>
	public WrestlerItem OpponentWrestler
	{
		get { return OpponentWrestlers[0]; }
		set { OpponentWrestlers[0] = value; }
	}

	/// <summary>
	/// The tutorial state being played, or null when no tutorial is running.
	/// </summary>
	public TutorialState ActiveTutorialState;

	/// <summary>
	/// Losses in a row on PreviouslyFailedQuestID.
	/// </summary>
	public int FailedQuestCount;

	public string PreviouslyFailedQuestID = string.Empty;

	/// <summary>
	/// Sets the quest (and its league) the next match is fought for; the line-ups are left as
	/// they are.
	/// </summary>
	public void SetActiveQuest(QuestData quest, LeagueData league)
	{
		CurrentActiveQuest = quest;
		CurrentActiveQuestLeague = league;
	}
}
