/*
 * Loads leaderboard rows from a JSON blueprint file and groups them into leaderboard data objects,
 * one per run of consecutive rows sharing an ID. A lazily created singleton fixes the file path,
 * and ParseRows then appends each row to the current group.
 */
using System.Collections.Generic;
using System.IO;

public class RBELeaderboardDataManager : DataManager<RBELeaderboardData>
{
	static RBELeaderboardDataManager _instance;
	public RBELeaderboardDataManager(string path)
    {
        FilePath = path;
    }

    public static RBELeaderboardDataManager Instance
    {
        get
        {
            if (_instance == null)
            {
				string path = Path.Combine("Blueprints", "db_RBELeaderboards.json");
				_instance = new RBELeaderboardDataManager(path);
				currentId = string.Empty;
			}
			return _instance;
        }
    }

	/// <summary>
	/// Static, so the last seen ID carries over between ParseRows calls; it is reset only when the
	/// singleton is first built.
	/// </summary>
	static string currentId;

    protected override void ParseRows(List<object> jlist)
    {
		RBELeaderboardData cur = null;
		int next = 0;

		foreach (object obj in jlist)
		{
			Dictionary<string, object> rowData = (Dictionary<string, object>)obj;

			string theId = TFUtils.LoadString(rowData, "RBELeaderboardID", string.Empty);

			if (cur == null || theId != currentId)
			{
				next = 1;
				cur = new RBELeaderboardData(theId);

				if (!Database.ContainsKey(theId))
				{
					Database.Add(theId, cur);
				}
				DatabaseArray.Add(cur);
			}
			else
			{
				next++;
			}
			currentId = theId;

			RBELeaderboardEntry an = new RBELeaderboardEntry(rowData);
			cur.AddLeaderboardEntry(an);
		}
	}
}
