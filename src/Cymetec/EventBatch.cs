/*
 * Holds one upload batch of analytics events with its device token, session, sequence number and
 * build type, and turns it into MessagePack bytes, a dictionary or debug text. Before upload,
 * RemoveDuplicates shrinks repeated events in place into a reference to an earlier event plus only
 * the parameters that changed. Serialize encodes a Clone of the batch, and Matches compares two
 * batches field by field and event by event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Cymetec.Platform.MessagePack;
using UnityEngine;

namespace Cymetec
{
	public class EventBatch
	{
		
		public EventBatch()
		{
			Events = new List<Event>();
		}
		
		/// <summary>
		/// The MessagePack member indices fix each property's position in the encoded form, so
		/// renumbering them changes the layout.
		/// </summary>
		[MessagePackMember(0)]
		public string DeviceToken { get; set; }
		
		[MessagePackMember(1)]
		public string Session { get; set; }
		
		[MessagePackMember(2)]
		public int Sequence { get; set; }
		
		[MessagePackMember(3)]
		public int BuildType { get; set; }
		
		[MessagePackMember(4)]
		public List<Event> Events { get; set; }

		private const string EVENT_SOURCE_NAME = "client";
		/// <summary>
		/// EventSource always reads "client"; the empty setter discards any assigned value,
		/// including the one Clone writes.
		/// </summary>
		[MessagePackMember(5)]
		public string EventSource { 
			get { return EVENT_SOURCE_NAME; }
			set {}
		}
		
		public EventBatch Clone()
		{
			EventBatch retVal = new EventBatch();
			
			retVal.DeviceToken = DeviceToken;
			retVal.Session = this.Session;
			retVal.Sequence = Sequence;
			retVal.BuildType = BuildType;
			retVal.EventSource = EventSource;
			// When Events is null, the clone keeps the empty list its constructor made.
			if (Events != null)
			{
				retVal.Events = new List<Event>(Events.Count);
				for(int i = 0; i < Events.Count; i++)
				{
					retVal.Events.Add(Events[i].Clone());
				}
			}
			
			return retVal;
		}
		
		public Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> retVal = new Dictionary<string, object>();
			
			retVal["deviceToken"] = DeviceToken;
			retVal["session"] = Session;
			retVal["sequence"] = Sequence;
			retVal["buildType"] = BuildType;
			retVal["eventSource"] = EventSource;
			
			List<Dictionary<string, object>> eventDicts = new List<Dictionary<string, object>>();
			// The "events" key is always present and holds an empty list when Events is null.
			retVal["events"] = eventDicts;
			if (Events != null)
			{
				foreach(Event curEvent in Events)
				{
					eventDicts.Add(curEvent.ToDictionary());
				}
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Done to prepare for upload, we want to remove duplicates that build up when we don't dump because of connectivity issues
		/// </summary>
		public void RemoveDuplicates()
		{
			if (Events != null)
			{
				// Each event from the last down to index 1 is compared with every earlier event.
				// Two events match when Name and EventType are equal and either both have null
				// Parameters or every parameter key of the earlier event also exists in the later
				// one. The later event's Name is set to null on its first match, and the earlier
				// events are still unchanged at that point, so DupeIndex ends up as the lowest
				// matching index.
				for(int j = Events.Count - 1; j > 0; j--) 	// don't compare Events[0] to anything
				{
					Event testEvt = Events[j];
					
					// walk the list up to our index
					// if we find a dupe, invalidate it
					for(int k = 0; k < j; k++)
					{
						Event looseEvt = Events[k];
						
						if (looseEvt.Name == testEvt.Name && looseEvt.EventType == testEvt.EventType)
						{
							// look for parameter level dupes - it's the same event, but we should remove missing paramters
							bool allParametersMatch = true;
							
							// Exactly one side having null Parameters means no match.
							if (looseEvt.Parameters == null && testEvt.Parameters != null)
							{
								allParametersMatch = false;
							}
							else if (looseEvt.Parameters != null && testEvt.Parameters == null)
							{
								allParametersMatch = false;
							}
							
							if (looseEvt.Parameters != null && testEvt.Parameters != null)
							{
								foreach(string key in looseEvt.Parameters.Keys)
								{
									if (!testEvt.Parameters.ContainsKey(key))
									{
										allParametersMatch = false;
										break;
									}
								}
							}

							if (allParametersMatch)
							{
								// testEvt is deemed a superset of looseEvt - mark testEvt as its dupe
								testEvt.DupeIndex = k;
								// For example, [A{x:1}, B, A{x:1,y:2}] makes event 2 point to
								// index 0 and drop x because its value is equal, leaving only
								// {y:2}.
								testEvt.Name = null;

								
								// remove any parameters whose values match
								if (looseEvt.Parameters != null && testEvt.Parameters != null)
								{
									foreach(KeyValuePair<string, object> kvp in looseEvt.Parameters)
									{
										object outVal;
										if (testEvt.Parameters.TryGetValue(kvp.Key, out outVal))
										{
											// The flag ends true, and the parameter is removed,
											// when both values are null or Equals reports them
											// equal. It is kept when only one value is null or the
											// values differ.
											bool outParamDifferent = true;
											
											// widen this check to verify the value and nullness of both 
											if (kvp.Value == null && outVal == null)
											{
												outParamDifferent = true;
											}
											else if (kvp.Value == null && outVal != null)
											{
												outParamDifferent = false;
											}
											else if (kvp.Value != null && outVal == null)
											{
												outParamDifferent = false;
											}
											else if (!kvp.Value.Equals(outVal))
											{
												outParamDifferent = false;
											}

											if (outParamDifferent)
											{
												testEvt.Parameters.Remove(kvp.Key); // remove it, we're sending lessons learnt
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "[EventBatch: DeviceToken={0}, Session={1}, Sequence={2}, BuildType={3}, Events.Count={4}]", 
				DeviceToken, Session, Sequence, BuildType, Events.Count);
		}
		
		public string Dump()
		{
			string retVal = ToString() + "\n";
			
			foreach(Event curEvt in Events)
			{
				retVal += "\t" + curEvt.Dump() + "\n";
			}
			
			return retVal;
		}
		
		public bool Matches(EventBatch other)
		{
			// Header fields and event counts must agree before the events are compared pairwise in
			// order; the loop stops at the first differing pair.
			bool matches = DeviceToken == other.DeviceToken &&
					Session == other.Session &&
					Sequence == other.Sequence &&
					BuildType == other.BuildType &&
					EventSource == other.EventSource && 
					Events.Count == other.Events.Count;

			if (!matches)
			{
				Debug.Log("EventBatch props don't match");
			}
			
			if (matches)
			{
				// iterate the events to make sure
				for(int i = 0; i < Events.Count; i++)
				{
					if (!Events[i].Matches(other.Events[i]))
					{
						matches = false;
						break;
					}
				}
			}
			
			return matches;
		}
		
		public byte[] Serialize()
		{
			// Encodes a deep copy made by Clone rather than this instance.
			byte[] body = MsgPackSerializer.SerializeObject(this.Clone());
			
			return body;
		}
	};
}
