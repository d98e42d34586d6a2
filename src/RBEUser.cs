/*
 * Holds one player's progress in a rules-based event, built from a server dictionary: score, rank,
 * segment, per-method progression and completion counts, and claimable milestone rewards. The
 * Event property resolves the event definition, which the point-method list, score calculation and
 * milestone lookups all depend on. Claiming sends a server request and, on success, asks the
 * server for fresh progress, handing the reply to the caller's callback.
 */
using System.Collections.Generic;
using System.Text;

public class RBEUser : RBEEntry
{
	public string EventID;
	public bool IsEventActive = false;
	// Save player's segment because its too much hassle to update it everytime in MP
	public string Segment;

	public Dictionary<string, int> CompletedBonusList = new Dictionary<string, int>(); // key:string - point method id, value:int - completed count
	public Dictionary<string, int> BonusProgression = new Dictionary<string, int>(); // key:string - point method id, value:int - progression count
	
	public Dictionary<string, int> EventProgression = new Dictionary<string, int>(); // key:string - point method id, value:int - progression count

	public List<string> ClaimableMilestonesList = new List<string>();
	public List<RBEMilestoneEntry> ClaimableMilestones = new List<RBEMilestoneEntry> ();

	/// <summary>
	/// Kept between OnClickClaim and its reply so the follow-up progress request can deliver to it.
	/// </summary>
	MessageCallback mAfterClaimCallback;
	public RBEUser(Dictionary<string, object> dict)
	{
		this.EventID = TFUtils.LoadString(dict, "eventID", string.Empty);
		this.Segment = TFUtils.LoadString(dict, "segment", string.Empty);
        this.Score = TFUtils.LoadInt(dict, "score", 0);
        this.Rank = TFUtils.LoadInt(dict, "rank", 0);

		// When the server omits the flag, activity is taken from the resolved event, which needs
		// EventID set above.
		if (dict.ContainsKey("event_active"))
		{
            this.IsEventActive = TFUtils.LoadBool(dict, "event_active", true);
		}
		else
		{
			this.IsEventActive = (this.Event != null && this.Event.IsActive);
		}

		if (dict.ContainsKey("name"))
		{
            this.UserName = TFUtils.LoadString(dict, "name", string.Empty);
		}
		else
		{
			this.UserName = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName;
		}

		// Bonus Progression: Check for bonus completion progression 
		if (dict.ContainsKey("bonus_points"))
		{
            Dictionary<string, object> temp = dict["bonus_points"] as Dictionary<string, object>;

			foreach (KeyValuePair<string, object> pair in temp)
			{
				int pointPoints = 0;
				// A value that does not parse as an integer counts as 0 rather than failing.
				int.TryParse (pair.Value.ToString (), out pointPoints);

				if (this.BonusProgression.ContainsKey(pair.Key))
				{
					this.BonusProgression[pair.Key] += pointPoints;
				}
				else
				{
					this.BonusProgression.Add(pair.Key, pointPoints);
				}
			}
		}

		// Milestone rewards
		if (dict.ContainsKey("claimable_milestones"))
		{
            // Each item is converted to an int milestone number; numbers with no matching
            // milestone are skipped.
            List<object> milestoneList = dict["claimable_milestones"] as List<object>;

            foreach (object num in milestoneList)
			{
                RBEMilestoneEntry targetMilestoneEntry = RBEMilestoneDataManager.Instance.GetMilestoneEntryOfNumberID(System.Convert.ToInt32(num));

				if (targetMilestoneEntry != null)
				{
					this.ClaimableMilestones.Add(targetMilestoneEntry);

					StringBuilder sb = new StringBuilder();
					sb.Append("SCS: Claimable Milestone Entry");
					sb.Append("\n--NumID: ").Append(targetMilestoneEntry.MilestoneNumID);
					sb.Append("\n--Index: ").Append(targetMilestoneEntry.MilestoneIndex);
					sb.Append("\n--Point: ").Append(targetMilestoneEntry.MilestonePoint);
					sb.Append("\n--Rewards: ");
					for (int i = 0; i < targetMilestoneEntry.RewardEntries.Count; i++)
					{
						sb.Append("\n----[").Append(i).Append("]: ").Append(targetMilestoneEntry.RewardEntries[i].DisplayName).Append(" :: ").Append(targetMilestoneEntry.RewardEntries[i].Amount);
					}
				}
			}
		}

		// Completed Bonus list
		if (dict.ContainsKey("bonus_completions"))
		{
            Dictionary<string, object> temp = dict["bonus_completions"] as Dictionary<string, object>;

			foreach (KeyValuePair<string, object> pair in temp)
			{
				int countBonus = 0;
				int.TryParse (pair.Value.ToString (), out countBonus);

				if (this.CompletedBonusList.ContainsKey(pair.Key))
				{
					this.CompletedBonusList[pair.Key] += countBonus;
				}
				else
				{
					this.CompletedBonusList.Add(pair.Key, countBonus);
				}
			}
		}

		// Event Points: Check for event progression 
        if (dict.ContainsKey("event_points"))
        {
            Dictionary<string, object> temp = dict["event_points"] as Dictionary<string, object>;

            foreach (KeyValuePair<string, object> pair in temp)
            {
                int countEvent = 0;
                int.TryParse(pair.Value.ToString(), out countEvent);

                if (this.EventProgression.ContainsKey(pair.Key))
                {
                    this.EventProgression[pair.Key] += countEvent;
                }
                else
                {
                    this.EventProgression.Add(pair.Key, countEvent);
                }
            }
        }
    }

    /// <summary>
    /// The manager's recently fetched events are searched first, with the event blueprint data as
    /// fallback.
    /// </summary>
    public RBEEventData Event
    {
        get
        {
			RBEEventData targetEvent = Singleton<RBEManager>.Instance.lastRBEEvents.Find(m => m.ID == EventID);
			if (targetEvent == null)
			{
				targetEvent = RBEEventDataManager.Instance.GetData(EventID, true);
			}
			return targetEvent;
        }
    }

	/// <summary>
	/// Every bonus with progression is yielded as not completed, whatever its completed count.
	/// </summary>
	public IEnumerable<RBEPointMethodEntry> GenerateCurrentBonuses()
	{
		foreach (var pair in this.BonusProgression)
		{
			RBEPointMethodEntry entry = new RBEPointMethodEntry(pair.Key, RBEPointMethodType.Bonus, false);
			yield return entry;
		}
	}

	public IEnumerable<RBEPointMethodEntry> GetNewCurrentBonuses()
	{
		foreach (var pair in this.BonusProgression)
		{
			RBEPointMethodEntry entry = new RBEPointMethodEntry(pair.Key, RBEPointMethodType.Bonus, false);
			yield return entry;
		}
	}
	
    IEnumerable<RBEPointMethodEntry> GenerateCompletedBonuses()
    {
        foreach (var pair in this.CompletedBonusList)
        {
            RBEPointMethodEntry entry = new RBEPointMethodEntry(pair.Key, RBEPointMethodType.Bonus, true);
            yield return entry;
        }
    }

	public int GetProgressPoint(RBEPointMethodEntry entry)
	{
		int point = GetProgressScore(entry);
		return point;
	}
	
	/// <summary>
	/// Primary methods score the progression count times the method's per-point score, e.g. 3
	/// actions at 10 points give 30. Bonus methods score completed count times score, but only when
	/// the entry is marked completed; otherwise, as for a null entry or any other type, the result
	/// is 0.
	/// </summary>
	public int GetProgressScore(RBEPointMethodEntry entry)
	{
		int value = 0;
		if (entry != null)
		{
			if (entry.MethodType == RBEPointMethodType.Primary)
			{
				// A missing ID leaves value at 0, so an untracked method scores 0.
				EventProgression.TryGetValue(entry.PointMethodID, out value);
				value = entry.Data.Score * value;
			}
			else if (entry.MethodType == RBEPointMethodType.Bonus)
			{
				CompletedBonusList.TryGetValue(entry.PointMethodID, out value);
				if (!entry.Completed)
				{
					value = 0;
				}
				else
				{
					value = entry.Data.Score * value;
				}
			}
		}
		return value;
	}
	
	/// <summary>
	/// Returns the completed count for a method ID, or 0 when none is recorded.
	/// </summary>
	public int GetCompletedCount(string pointMethodId)
	{
		int value = 0;
		CompletedBonusList.TryGetValue(pointMethodId, out value);
		return value;
	}

	/// <summary>
	/// Builds the list in order: bonuses in progress, then the event's primary methods, then
	/// completed bonuses not already listed by ID. A bonus present in both progression and
	/// completions therefore appears once, as not completed, and GetProgressScore returns 0 for it.
	/// </summary>
	public List<RBEPointMethodEntry> GetAllMethodList()
    {
        List<RBEPointMethodEntry> pointMethodEntryList = new List<RBEPointMethodEntry>();

        pointMethodEntryList.AddRange(GenerateCurrentBonuses());
		if (Event != null)
		{
			foreach (var v in Event.PointMethodGroup.MethodEntries)
			{
				RBEPointMethodEntry pmentry = new RBEPointMethodEntry(v.ID, RBEPointMethodType.Primary, false); 
				pointMethodEntryList.Add(pmentry);
			} 
		}

        foreach (var v in GenerateCompletedBonuses())
        {
            RBEPointMethodEntry entry = pointMethodEntryList.Find(o => o.PointMethodID == v.PointMethodID);
            if (entry == null)
            {
                pointMethodEntryList.Add(v);
            }
        }

        return pointMethodEntryList;
    }

	/// <summary>
	/// Picks the claimable milestone with the lowest point value; ties keep the earliest, an empty
	/// list gives null, and only points under one million can be chosen.
	/// </summary>
	public RBEMilestoneEntry GetNextClaimable()
	{
		RBEMilestoneEntry nextMilestone = null;
		int num = 1000000;
		foreach (RBEMilestoneEntry milestone in ClaimableMilestones)
		{
			if (milestone.MilestonePoint < num)
			{
				num = milestone.MilestonePoint;
				nextMilestone = milestone;
			}
		}
		return nextMilestone;
	}

	/// <summary>
	/// Walks the list tracking the running minimum and returns the first milestone whose point is
	/// not lower than it; e.g. points 50, 30, 80 return the 80 entry, while a strictly falling list
	/// returns null. For an ascending list this is the second-lowest.
	/// </summary>
	public RBEMilestoneEntry GetNextNextClaimable()
	{
		RBEMilestoneEntry nextMilestone = null;
		int num = 1000000;
		foreach (RBEMilestoneEntry milestone in ClaimableMilestones)
		{
			if (milestone.MilestonePoint < num)
			{
				num = milestone.MilestonePoint;
				nextMilestone = milestone;
			}
			else
			{
				// Return next next immediately upon going over the next claimable
				return milestone;
			}
		}

		return null;
	}

	/// <summary>
	/// Needs Event and a segment entry whose ID equals Segment. With a claimable milestone pending,
	/// the answer is the milestone before the lowest claimable point; with none pending, it is the
	/// milestone before the current Score.
	/// </summary>
	public RBEMilestoneEntry GetLastClaimed()
	{
		RBEMilestoneEntry lastMilestone = null;
		RBEMilestoneEntry nextMilestone = GetNextClaimable();

		RBESegmentEntry targetSegment = Event.SegmentData.SegmentEntries.Find (m => m.SegmentID == Segment);

		if (nextMilestone != null)
		{
			// If we have claimable next milestone, last claimed remains.
			return targetSegment.MilestoneReward.GetPreviousMilestoneEntry(nextMilestone.MilestonePoint);
		}
		else
		{
			// If we don't have any more claimable milestone, last claimed should be based on current score.
			lastMilestone = targetSegment.MilestoneReward.GetPreviousMilestoneEntry(Score);
		}
		return lastMilestone;
	}

	/// <summary>
	/// Counts the claimable milestones parsed at construction.
	/// </summary>
	public int GetNumUncollectedMilestones()
	{
		int count = 0;
		count = ClaimableMilestones.Count;

		return count;
	}
	
	/// <summary>
	/// A null callback keeps any callback stored by an earlier claim. The claim request is built
	/// for the current event and registered with BlockTillMessage for the claim message type before
	/// Execute is called.
	/// </summary>
	public void OnClickClaim(MessageCallback callback)
	{
		if (callback != null)
		{
			mAfterClaimCallback = callback;
		}
		TFServerOp serverOp = Multiplayer.Multiplayer.ClaimRulesBasedEventMilestoneReward(Singleton<SessionManager>.Instance.theSession, Event.ID, OnClickClaimCallback);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.CLAIM_RULES_BASED_EVENT_MILESTONE_REWARD, null, serverOp);
        serverOp.Execute();
	}
	
	/// <summary>
	/// On failure nothing further happens and the stored callback is not invoked; on success a
	/// progress request is sent with the stored callback as its handler, using the same
	/// register-then-execute order.
	/// </summary>
	private void OnClickClaimCallback(bool success, Dictionary<string, object> dict)
	{
		if (success)
		{
            TFServerOp serverOp = Multiplayer.Multiplayer.GetRulesBasedEventsProgress(Singleton<SessionManager>.Instance.theSession, mAfterClaimCallback);
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_RULES_BASED_EVENTS_PROGRESS, null, serverOp);
            serverOp.Execute();		
		}
	}
}
