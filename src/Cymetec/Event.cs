using System.Collections.Generic;
using System.Globalization;
using Cymetec.Platform.MessagePack;

namespace Cymetec
{
	/// <summary>
	/// One analytics event in a batch: its type (AnalyticsEventType), name, parameters, priority
	/// and time (ms since 1970 UTC). When a batch drops duplicates, a repeated event keeps only
	/// the parameters that differ and DupeIndex points at the earlier event it repeats (-1 for
	/// none). The MessagePack member indices fix the uploaded field order.
	/// </summary>
	public class Event
	{
		public Event()
		{
			DupeIndex = -1;
		}

		[MessagePackMember(0)]
		public int EventType { get; set; }

		[MessagePackMember(1)]
		public string Name { get; set; }

		[MessagePackMember(2)]
		public Dictionary<string, object> Parameters { get; set; }

		[MessagePackMember(3)]
		public int Priority { get; set; }

		[MessagePackMember(4)]
		public long Time { get; set; }

		[MessagePackMember(5)]
		public int DupeIndex { get; set; }

		/// <summary>
		/// A copy with its own parameter dictionary (the values are shared).
		/// </summary>
		public Event Clone()
		{
			Event retVal = new Event();
			retVal.EventType = EventType;
			retVal.Name = Name;
			retVal.Priority = Priority;
			retVal.Time = Time;
			retVal.DupeIndex = DupeIndex;
			if (Parameters != null)
			{
				retVal.Parameters = new Dictionary<string, object>(Parameters);
			}
			return retVal;
		}

		public Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> retVal = new Dictionary<string, object>();
			retVal["eventType"] = EventType;
			retVal["name"] = Name;
			retVal["parameters"] = Parameters;
			retVal["priority"] = Priority;
			retVal["time"] = Time;
			retVal["dupeIndex"] = DupeIndex;
			return retVal;
		}

		public string Dump()
		{
			string retVal = string.Format(CultureInfo.InvariantCulture, "[Event: EventType={0}, Name={1}, Priority={2}, Time={3}, DupeIndex={4}]",
				EventType, Name, Priority, Time, DupeIndex);
			if (Parameters != null)
			{
				foreach (KeyValuePair<string, object> kvp in Parameters)
				{
					retVal += " " + kvp.Key + "=" + kvp.Value;
				}
			}
			return retVal;
		}

		/// <summary>
		/// True when every field matches and both have the same parameter keys with equal values.
		/// </summary>
		public bool Matches(Event other)
		{
			if (other == null || EventType != other.EventType || Name != other.Name || Priority != other.Priority
				|| Time != other.Time || DupeIndex != other.DupeIndex)
			{
				return false;
			}
			if (Parameters == null || other.Parameters == null)
			{
				return Parameters == null && other.Parameters == null;
			}
			if (Parameters.Count != other.Parameters.Count)
			{
				return false;
			}
			foreach (KeyValuePair<string, object> kvp in Parameters)
			{
				object otherVal;
				if (!other.Parameters.TryGetValue(kvp.Key, out otherVal))
				{
					return false;
				}
				if (kvp.Value == null ? otherVal != null : !kvp.Value.Equals(otherVal))
				{
					return false;
				}
			}
			return true;
		}
	}
}
