using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>
/// The gacha event table (Blueprints/db_GachaEvent.json) and which events run now. Besides the
/// event columns, a row may give StartDate and EndDate (UTC) to run for a limited time only, and
/// Machine, the permanent event whose machine a limited-time event takes over while it runs.
/// </summary>
public class GachaEventDataManager : DataManager<GachaEventData>
{
	/// <summary>
	/// When an event runs and on which machine.
	/// </summary>
	private class Schedule
	{
		public DateTime StartDate = DateTime.MinValue;
		public DateTime EndDate = DateTime.MaxValue;
		public string MachineID = string.Empty;
	}

	private static GachaEventDataManager _instance;

	private Dictionary<string, Schedule> m_Schedules = new Dictionary<string, Schedule>();

	public GachaEventDataManager(string path)
	{
		FilePath = path;
	}

	public static GachaEventDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GachaEventDataManager(Path.Combine("Blueprints", "db_GachaEvent.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The events that run now (server time), in table order. An event with an end date is a
	/// limited-time one; one that runs on a permanent event's machine takes that event's place
	/// in the list. Every event returned can be opened.
	/// </summary>
	public List<GachaEventStatus> GetCurrentEvents()
	{
		DateTime now = TFUtils.ServerTimeUtc;
		List<GachaEventStatus> events = new List<GachaEventStatus>();
		HashSet<string> takenMachines = new HashSet<string>();

		foreach (GachaEventData data in DatabaseArray)
		{
			Schedule schedule = GetSchedule(data.ID);
			if (IsRunning(schedule, now) && schedule.MachineID.Length > 0)
			{
				takenMachines.Add(schedule.MachineID);
			}
		}

		foreach (GachaEventData data in DatabaseArray)
		{
			Schedule schedule = GetSchedule(data.ID);
			if (!IsRunning(schedule, now) || takenMachines.Contains(data.ID))
			{
				continue;
			}

			GachaEventStatus status = new GachaEventStatus();
			status.Event = data;
			status.Active = true;
			status.LimitedTimeGacha = schedule.EndDate != DateTime.MaxValue;
			if (schedule.MachineID.Length > 0)
			{
				GachaEventData machine = GetData(schedule.MachineID, true);
				if (machine != null)
				{
					status.Machine = machine;
				}
			}
			events.Add(status);
		}
		return events;
	}

	/// <summary>
	/// Seconds until the event ends (server time); 0 once it has ended or when it has no end.
	/// </summary>
	public double GetEventGachaTimeLeft(GachaEventStatus status)
	{
		if (status == null || status.Event == null)
		{
			return 0;
		}

		Schedule schedule = GetSchedule(status.Event.ID);
		if (schedule.EndDate == DateTime.MaxValue)
		{
			return 0;
		}
		return Math.Max(0, (schedule.EndDate - TFUtils.ServerTimeUtc).TotalSeconds);
	}

	public override void Unload()
	{
		base.Unload();
		m_Schedules.Clear();
	}

	/// <summary>
	/// Builds the rows, then reads each row's StartDate, EndDate and Machine.
	/// </summary>
	protected override void ParseRows(List<object> jlist)
	{
		base.ParseRows(jlist);
		m_Schedules.Clear();
		foreach (object row in jlist)
		{
			Dictionary<string, object> dict = row as Dictionary<string, object>;
			string id = dict != null ? TFUtils.LoadString(dict, "ID", string.Empty) : string.Empty;
			if (id.Length == 0 || m_Schedules.ContainsKey(id))
			{
				continue;
			}

			Schedule schedule = new Schedule();
			schedule.StartDate = ParseTime(TFUtils.LoadString(dict, "StartDate", string.Empty), DateTime.MinValue);
			schedule.EndDate = ParseTime(TFUtils.LoadString(dict, "EndDate", string.Empty), DateTime.MaxValue);
			schedule.MachineID = TFUtils.LoadString(dict, "Machine", string.Empty);
			m_Schedules.Add(id, schedule);
		}
	}

	private Schedule GetSchedule(string id)
	{
		Schedule schedule;
		if (id == null || !m_Schedules.TryGetValue(id, out schedule))
		{
			schedule = new Schedule();
		}
		return schedule;
	}

	private static bool IsRunning(Schedule schedule, DateTime now)
	{
		return now >= schedule.StartDate && now < schedule.EndDate;
	}

	private static DateTime ParseTime(string text, DateTime fallback)
	{
		DateTime value;
		if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value))
		{
			return value;
		}
		return fallback;
	}
}
