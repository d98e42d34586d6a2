/*
 * Parses server dictionaries for rules-based events: RBEStack holds an event ID and end time for a
 * player, and RBELeaderboard turns the "lb" list into ranked entries. When the event manager's
 * debug flag is on, the leaderboard is padded to twenty rows with random names, given random
 * scores, re-sorted and re-ranked.
 */
using System.Collections.Generic;

public class RBEStack
{
	public string UserName;
	public string eventID;
	public string eventEnd;

	public RBEStack(Dictionary<string, object> dict)
	{
        this.eventID = TFUtils.LoadString(dict, "eventID", string.Empty);

        // Without a UserName key the local player's saved name is used.
        if (dict.ContainsKey("UserName"))
        {
            this.UserName = TFUtils.LoadString(dict, "UserName", string.Empty);
        }
        else
        {
            this.UserName = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName;
        }

        this.eventEnd = TFUtils.LoadString(dict, "eventEnd", string.Empty);
	}

	public RBEStack(string eventID, string eventEnd)
	{
		this.eventID = eventID;
		this.eventEnd = eventEnd;
		this.UserName = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName;
	}
}

public class RBELeaderboard
{
	public string EventID;
	public List<RBEEntry> LeaderboardEntries = new List<RBEEntry>();

	const string glyphs = "abcdefghijklmnopqrstuvwxyz0123456789";

	public RBELeaderboard(Dictionary<string, object> dict)
	{
        EventID = TFUtils.LoadString(dict, "eventID", string.Empty);

        // The "lb" key must be present, and ranks come from list order, so the server's order is
        // taken as the ranking.
        List<object> listLeaderboard = dict["lb"] as List<object>;

        for (int i = 0; i < listLeaderboard.Count; i++)
        {
            Dictionary<string, object> entry = listLeaderboard[i] as Dictionary<string, object>;
            RBEEntry lbentry = new RBEEntry();
            
            // User info
            lbentry.UserName = TFUtils.LoadString(entry, "name", string.Empty);
            lbentry.Score = TFUtils.LoadInt(entry, "score", 0);
            lbentry.Rank = i + 1;
            // Alliance Info
            lbentry.AllianceID = TFUtils.LoadString(entry, "alliance_id", string.Empty);
            lbentry.AllianceName = TFUtils.LoadString(entry, "alliance_name", string.Empty);
            lbentry.AllianceSymbol = TFUtils.TryLoadString(entry, "alliance_symbol");

            lbentry.AllianceMembers = entry.ContainsKey("members") ? TFUtils.LoadInt(entry, "members") : 0;
            // Level is read as a float and truncated toward zero, so 4.7 becomes 4; absent member,
            // level and capacity values default to 0.
            lbentry.AllianceLevel = entry.ContainsKey("level") ? (int)TFUtils.LoadFloat(entry, "level") : 0;
            lbentry.AllianceMaxCount = entry.ContainsKey("max_count") ? TFUtils.LoadInt(entry, "max_count") : 0;

            LeaderboardEntries.Add(lbentry);
        }

        // Overwrite or create dummy data
		if (Singleton<RBEManager>.Instance.UseDebugLeaderboard)
		{
			// Need at least 20 entires
            for (int i = listLeaderboard.Count; i < 20; i++)
            {
				RBEEntry lbentry = CreateDummyBoardEntry(i+1);
                LeaderboardEntries.Add(lbentry);
            }

			// Need Scores
			for (int i = 0; i < 20; i++)
			{
				RBEEntry lbentry = LeaderboardEntries[i];
				// The integer Range excludes its maximum, so scores fall between 0 and 99.
				int score = UnityEngine.Random.Range(0, 100);
				lbentry.Score = score;
			}
			// Sorts highest score first, then ranks are rewritten from the new positions; only the
			// first twenty entries were rescored, and the rest keep their server scores.
			LeaderboardEntries.Sort(delegate(RBEEntry a, RBEEntry b)
			{
				return b.Score.CompareTo(a.Score);
			});
			for (int i = 0; i < LeaderboardEntries.Count; i++)
			{
				RBEEntry lbentry = LeaderboardEntries[i];
				lbentry.Rank = i+1;
			}
		}
	}

	/// <summary>
	/// Bounds for dummy name length; with integer Range a name has three to nine characters.
	/// </summary>
	int min = 3;
	int max = 10;

	RBEEntry CreateDummyBoardEntry(int n)
	{
		RBEEntry lbentry = new RBEEntry();
		lbentry.UserName = RandomName();;
		lbentry.Rank = n;
		lbentry.Score = 1;
        return lbentry;
	}

	string RandomName()
	{
		string result = string.Empty;
		int numCount = UnityEngine.Random.Range(min, max);
		for (int i = 0; i < numCount; i++)
		{
			result += glyphs[UnityEngine.Random.Range(0, glyphs.Length)];
		}
		return result;
	}
}
