using System;
using System.IO;

/// <summary>
/// The PvP season schedule (Blueprints/db_PVPSchedule.json): the seasons and when each runs.
/// </summary>
public class PVPScheduleDataManager : DataManager<PVPScheduleData>
{
	private static PVPScheduleDataManager _instance;

	public PVPScheduleDataManager(string path)
	{
		FilePath = path;
	}

	public static PVPScheduleDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PVPScheduleDataManager(Path.Combine("Blueprints", "db_PVPSchedule.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The first season in table order that runs now (server time), or null between seasons.
	/// </summary>
	public PVPScheduleData GetActiveSeasonData()
	{
		DateTime now = TFUtils.ServerTimeUtc;
		foreach (PVPScheduleData data in DatabaseArray)
		{
			if (now >= data.StartDate && now < data.EndDate)
			{
				return data;
			}
		}
		return null;
	}

	/// <summary>
	/// Whole seconds until the tournament ends; when the server gave it no end, until the end of
	/// the season running now. 0 once it has ended, or when neither end is known.
	/// </summary>
	public int SecondsUntilTournamentEnd(PVPTournamentEntry tournament)
	{
		if (tournament == null)
		{
			return 0;
		}
		if (tournament.EndDate != default(DateTime))
		{
			return tournament.GetSecondsUntilTournamentEnd();
		}

		PVPScheduleData season = GetActiveSeasonData();
		if (season == null || season.EndDate == DateTime.MaxValue)
		{
			return 0;
		}
		double seconds = (season.EndDate - TFUtils.ServerTimeUtc).TotalSeconds;
		return seconds <= 0 ? 0 : (seconds >= int.MaxValue ? int.MaxValue : (int)seconds);
	}
}
