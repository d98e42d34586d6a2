using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The circuit list of a battle mode (frontEnd_circuit, given "MenuType"): the story circuits
/// (PVECircuitSelect) or the limited-time ones (PVECircuitSelect_Missions). A book makes one
/// circuit of its leagues, a league outside any book makes its own. Each circuit tile gets the
/// player's stars and unlocks per difficulty; opening one shows its tours.
/// </summary>
public class PVECircuitSelectController : StackBaseController
{
	public ScrollerController Scroller;
	public UITweenController LeagueNotActiveTween;

	private readonly List<CircuitTileCell> mCells = new List<CircuitTileCell>();

	/// <summary>
	/// The circuit opened last, or else the first unlocked one; null when the mode has none.
	/// </summary>
	public LeagueData FocusLeague { get; private set; }

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		IEnumerator baseRoutine = base.PushRoutine(info);
		Populate();
		return baseRoutine;
	}

	public override void OnFocus()
	{
		Populate();
		base.OnFocus();
	}

	/// <summary>
	/// The battle mode the list is for (the "MenuType" it was opened with).
	/// </summary>
	public MenuType GetCurrentBattleMode()
	{
		return type;
	}

	/// <summary>
	/// Tells the player that the league tapped is not open now.
	/// </summary>
	public void StartLeagueNotActiveSequence()
	{
		if (LeagueNotActiveTween != null)
		{
			LeagueNotActiveTween.Play();
		}
		Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
		Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!LEAGUE_NOT_ACTIVE_TITLE"), LORNETIALocalization.Get("!!LEAGUE_NOT_ACTIVE_BODY"));
	}

	/// <summary>
	/// Opens a circuit's tour list (called by the circuit tiles); a locked circuit does nothing.
	/// </summary>
	public void OpenCircuit(CircuitTileCell cell)
	{
		if (cell == null || cell.League == null || !cell.Unlocked)
		{
			return;
		}
		FocusLeague = cell.League;

		List<LeagueData> book = null;
		if (cell.Book)
		{
			LeagueDataManager.BookDict.TryGetValue(cell.League.BookID, out book);
		}
		ScreenInfo info = new ScreenInfo();
		info.Add("Book", book);
		info.Add("Cell", cell);
		info.Add("MenuType", MenuType.PVETourSelect);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_tour_select", info);
	}

	/// <summary>
	/// Opens the tour list of the circuit that holds the league, as its tile does; false when no
	/// open circuit of the list holds it.
	/// </summary>
	public bool OpenCircuitOf(LeagueData league)
	{
		CircuitTileCell cell = mCells.Find(c => c.Unlocked && (c.League == league || (c.Book && c.League.BookID == league.BookID)));
		OpenCircuit(cell);
		return cell != null;
	}

	/// <summary>
	/// The battle mode whose circuit list holds the league; None for a league in neither.
	/// </summary>
	public static MenuType GetMode(LeagueData league)
	{
		if (IsInMode(league, MenuType.PVECircuitSelect))
		{
			return MenuType.PVECircuitSelect;
		}
		return IsInMode(league, MenuType.PVECircuitSelect_Missions) ? MenuType.PVECircuitSelect_Missions : MenuType.None;
	}

	/// <summary>
	/// Builds the circuit tiles of the mode, in league table order.
	/// </summary>
	private void Populate()
	{
		mCells.Clear();
		HashSet<string> books = new HashSet<string>();
		foreach (LeagueData league in LeagueDataManager.Instance.GetDatabase())
		{
			if (!IsInMode(league, type))
			{
				continue;
			}
			bool isBook = !string.IsNullOrEmpty(league.BookID);
			if (isBook && !books.Add(league.BookID))
			{
				continue;
			}
			List<LeagueData> leagues = isBook ? LeagueDataManager.BookDict[league.BookID] : new List<LeagueData> { league };
			CircuitTileCell cell = BuildCell(league, isBook, leagues);
			cell.DataPopulateCallback = PopulateCircuitTile;
			mCells.Add(cell);
		}

		if (FocusLeague == null || !mCells.Exists(c => c.League == FocusLeague))
		{
			CircuitTileCell focus = mCells.Find(c => c.Unlocked);
			FocusLeague = focus != null ? focus.League : null;
		}

		if (Scroller != null)
		{
			Scroller.SetData(mCells.ToArray());
			Scroller.Reset(true);
		}
	}

	private void PopulateCircuitTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView cellView, ScrollerDataBase data, GameObject go)
	{
		CircuitTileScript tile = go != null ? go.GetComponent<CircuitTileScript>() : null;
		if (tile != null)
		{
			tile.Populate(this, data as CircuitTileCell);
		}
	}

	private static bool IsInMode(LeagueData league, MenuType type)
	{
		if (league.IsFightCard)
		{
			return false;
		}
		if (type == MenuType.PVECircuitSelect_Missions)
		{
			return league.QuestLine == QuestLineEnum.Event || league.QuestLine == QuestLineEnum.Recurrent
				|| league.QuestLine == QuestLineEnum.Special || league.QuestLine == QuestLineEnum.Daily;
		}
		return league.QuestLine == QuestLineEnum.Main;
	}

	/// <summary>
	/// One circuit: per difficulty (keyed "0", "1", ...) whether it is open and the stars of each
	/// of its leagues (three per quest).
	/// </summary>
	private static CircuitTileCell BuildCell(LeagueData league, bool isBook, List<LeagueData> leagues)
	{
		WPPVEProgressionData progress = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
		int selected = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty;

		CircuitTileCell cell = new CircuitTileCell();
		cell.League = league;
		cell.Book = isBook;
		cell.LeagueNameForUnlock = league.Name;
		cell.ProgressInfo = new Dictionary<string, CircuitProgressInfo>();

		int difficulties = Mathf.Max(1, MiscParams.DifficultyTypeCount);
		for (int difficulty = 0; difficulty < difficulties; difficulty++)
		{
			CircuitProgressInfo info = new CircuitProgressInfo();
			info.League = league;
			info.Progress = new Dictionary<string, StarProgress>();
			foreach (LeagueData circuit in leagues)
			{
				StarProgress stars = new StarProgress();
				List<QuestData> quests = difficulty < circuit.QuestsWithDifficulty.Length ? circuit.QuestsWithDifficulty[difficulty] : new List<QuestData>();
				foreach (QuestData quest in quests)
				{
					int count;
					progress.GetQuestStarCount(difficulty, quest, out count);
					stars.CurrentStars += Mathf.Max(0, count);
					stars.TotalStars += 3;
				}
				info.Progress[circuit.ID] = stars;
				info.BookCurrentStars += stars.CurrentStars;
				info.BookTotalStars += stars.TotalStars;
				info.NewQuestStackCount += progress.CountNeverPlayedQuestInLeague(difficulty, circuit);
				info.Unlocked |= progress.IsLeagueUnlocked(difficulty, circuit) && MiscParams.Instance.CanLeagueUnlock(difficulty, circuit);
			}
			cell.ProgressInfo[difficulty.ToString()] = info;
		}

		CircuitProgressInfo current;
		if (!cell.ProgressInfo.TryGetValue(selected.ToString(), out current))
		{
			current = cell.ProgressInfo["0"];
		}
		cell.Unlocked = cell.ProgressInfo["0"].Unlocked;
		cell.Progress = new StarProgress();
		cell.Progress.CurrentStars = current.BookCurrentStars;
		cell.Progress.TotalStars = current.BookTotalStars;
		cell.Complete = current.BookTotalStars > 0 && current.BookCurrentStars >= current.BookTotalStars;
		cell.TotalNewQuestStackCount = current.NewQuestStackCount;
		return cell;
	}
}
