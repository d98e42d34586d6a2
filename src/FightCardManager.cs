using System.Collections.Generic;

/// <summary>
/// Keeps the fight cards the player can see, one per league, and records on them what the
/// card's matches leave behind: the opponents' remaining health and the quests won.
/// </summary>
public class FightCardManager : Singleton<FightCardManager>
{
	private readonly List<FightCard> mFightCards = new List<FightCard>();

	/// <summary>
	/// The cards, in the order they were received. Nothing in the game adds cards yet (no route
	/// lists them), so the list stays empty until one does.
	/// </summary>
	public List<FightCard> FightCards
	{
		get { return mFightCards; }
	}

	/// <summary>
	/// The card over the league's quests, or null when the league has none.
	/// </summary>
	public FightCard GetFightCardOfLeagueID(string leagueID)
	{
		if (string.IsNullOrEmpty(leagueID))
		{
			return null;
		}
		foreach (FightCard card in mFightCards)
		{
			LeagueData league = card.League;
			if (league != null && league.ID == leagueID)
			{
				return card;
			}
		}
		return null;
	}

	/// <summary>
	/// Points every card's team at the player's wrestler items again, after the roster was
	/// reloaded.
	/// </summary>
	public void RefreshWrestlerListInFightCards()
	{
		foreach (FightCard card in mFightCards)
		{
			card.RefreshWrestlers();
		}
	}

	/// <summary>
	/// Records the health (0 to 1, one per opponent) the quest's opponents were left on after a
	/// card match.
	/// </summary>
	public void UpdateOpponentHealth(float[] healthLeftInRatio, string leagueID, string questID)
	{
		FightCard card = GetFightCardOfLeagueID(leagueID);
		if (card != null)
		{
			card.SetOpponentHealth(questID, healthLeftInRatio);
		}
	}

	/// <summary>
	/// Records the player's wrestlers who won the card's quest.
	/// </summary>
	public void RecordPlayerVictory(string leagueID, string questID, List<WrestlerItem> winners)
	{
		FightCard card = GetFightCardOfLeagueID(leagueID);
		if (card != null)
		{
			card.SetVictory(questID, winners);
		}
	}

	/// <summary>
	/// Opens the card's reward list (frontEnd_fight_card_rewards) with its tier, colours and
	/// quests, the won quests shown as collected. Does nothing without a card.
	/// </summary>
	public void DisplayRewardsScreen(FightCard card)
	{
		if (card == null)
		{
			return;
		}

		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("rewards", card.Rewards);
		info.Add("rewardUnlocked", card.GetNextUnlockedQuestIndex());
		info.Add("tier", card.GetCurrentTier());
		info.Add("accColor1", card.Data.SecondaryColor_1);
		info.Add("accColor2", card.Data.SecondaryColor_2);
		info.Add("bgColor1", card.Data.PrimaryColor_1);
		info.Add("bgColor2", card.Data.PrimaryColor_2);
		info.Add("quests", card.League != null ? card.League.Quests : new List<QuestData>());
		info.Add("currentFightCard", card);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_fight_card_rewards", info);
	}
}
