using System;
using System.Collections.Generic;
using Multiplayer;

/// <summary>
/// The player's missions: the requests to fetch, dump (trash), rush and claim them and to claim
/// the completion grab bag, and the missions as the server last reported them
/// (currentMissionInfo). Each report raises OnRewardUpdate.
/// </summary>
/// <remarks>
/// The mission routes post {"mission_id"} (none for get_missions and claim_grab_bag). A reply of
/// GET_MISSIONS, DUMP_MISSION, RUSH_MISSION, CLAIM_MISSION or a pushed MISSION_PROGRESS may carry
/// the missions: {"reward_id", "progress", "missions": [{"id", "title", "description", "type",
/// "progress", "target", "reward" ("item" or "item:amount"), "time_limit", "dump_timer",
/// "speedup_cost"}]}. What the completion grab bag gave arrives with the CLAIM_MISSION_GRAB_BAG
/// reply (ICMultiplayer.onProcessMissionRewardGrabBagOpen).
/// </remarks>
public class MissionManager : Singleton<MissionManager>
{
	/// <summary>
	/// Raised each time the missions are reported.
	/// </summary>
	public event Action<MissionRewardInfo> OnRewardUpdate;

	/// <summary>
	/// The missions as last reported; empty until the first report.
	/// </summary>
	public MissionRewardInfo currentMissionInfo = new MissionRewardInfo();

	private static readonly ICMPMessageType[] MissionReplies = new ICMPMessageType[]
	{
		ICMPMessageType.GET_MISSIONS,
		ICMPMessageType.DUMP_MISSION,
		ICMPMessageType.RUSH_MISSION,
		ICMPMessageType.CLAIM_MISSION,
		ICMPMessageType.MISSION_PROGRESS,
	};

	/// <summary>
	/// Builds (does not send) the fetch of the missions.
	/// </summary>
	public TFServerOp GetMissions(MessageCallback callback)
	{
		return MakeOp(ICUrls.GET_MISSIONS, null, callback);
	}

	/// <summary>
	/// Fetches the missions now, holding the screen until they come.
	/// </summary>
	public void GetMissionsNow(MessageCallback callback = null)
	{
		Send(ICUrls.GET_MISSIONS, ICMPMessageType.GET_MISSIONS, null, callback);
	}

	/// <summary>
	/// Trashes a mission; its slot gets a new one after a wait (or a rush).
	/// </summary>
	public void DumpMission(string missionID, MessageCallback callback)
	{
		Send(ICUrls.DUMP_MISSION, ICMPMessageType.DUMP_MISSION, missionID, callback);
	}

	/// <summary>
	/// Ends a dumped mission's wait at once, for its speed-up cost in hard currency.
	/// </summary>
	public void RushMission(string missionID, MessageCallback callback)
	{
		Send(ICUrls.RUSH_MISSION, ICMPMessageType.RUSH_MISSION, missionID, callback);
	}

	/// <summary>
	/// Claims a completed mission's reward.
	/// </summary>
	public void ClaimMission(string missionID, MessageCallback callback)
	{
		Send(ICUrls.CLAIM_MISSION, ICMPMessageType.CLAIM_MISSION, missionID, callback);
	}

	/// <summary>
	/// Claims the grab bag for completing the missions; the missions are fetched again after.
	/// </summary>
	public void ClaimMissionGrabBag(MessageCallback callback)
	{
		Send(ICUrls.CLAIM_MISSION_GRAB_BAG, ICMPMessageType.CLAIM_MISSION_GRAB_BAG, null, delegate(bool success, Dictionary<string, object> dict)
		{
			if (success)
			{
				GetMissionsNow();
			}
			if (callback != null)
			{
				callback(success, dict);
			}
		});
	}

	private void Send(string route, ICMPMessageType reply, string missionID, MessageCallback callback)
	{
		TFServerOp op = MakeOp(route, missionID, callback);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(reply, null, op);
		op.Execute();
	}

	private TFServerOp MakeOp(string route, string missionID, MessageCallback callback)
	{
		SetHandlers();
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		if (missionID != null)
		{
			parameters["mission_id"] = missionID;
		}
		return new TFServerOp(Singleton<SessionManager>.Instance.theSession, route, parameters, callback);
	}

	private void SetHandlers()
	{
		foreach (ICMPMessageType type in MissionReplies)
		{
			Singleton<ICMultiplayer>.Instance.SetMessageHandler(type, OnMissionsReceived);
		}
	}

	private bool OnMissionsReceived(ICMPMessageType messageType, List<object>.Enumerator dataEnumerator)
	{
		if (Singleton<ICMultiplayer>.Instance.GetMessageResponse(messageType).errorCode < 0)
		{
			return true;
		}
		Dictionary<string, object> reply = dataEnumerator.Current as Dictionary<string, object>;
		if (reply == null || !reply.ContainsKey("missions"))
		{
			return true;
		}

		MissionRewardInfo info = new MissionRewardInfo();
		info.RewardID = TFUtils.LoadString(reply, "reward_id", string.Empty);
		info.Progress = TFUtils.LoadInt(reply, "progress", 0);
		List<object> missions = TFUtils.LoadList<object>(reply, "missions");
		if (missions != null)
		{
			foreach (object item in missions)
			{
				Dictionary<string, object> dict = item as Dictionary<string, object>;
				if (dict != null)
				{
					info.Missions.Add(ReadMission(dict));
				}
			}
		}
		currentMissionInfo = info;
		if (OnRewardUpdate != null)
		{
			OnRewardUpdate(info);
		}
		return true;
	}

	private static MissionInfo ReadMission(Dictionary<string, object> dict)
	{
		MissionInfo mission = new MissionInfo();
		mission.ID = TFUtils.LoadString(dict, "id", string.Empty);
		mission.Title = TFUtils.LoadString(dict, "title", string.Empty);
		mission.Description = TFUtils.LoadString(dict, "description", string.Empty);
		MissionType type;
		mission.Type = Enum.TryParse(TFUtils.LoadString(dict, "type", string.Empty), true, out type) ? type : MissionType.Victory;
		mission.Progress = TFUtils.LoadInt(dict, "progress", 0);
		mission.Target = TFUtils.LoadInt(dict, "target", 0);
		string reward = TFUtils.LoadString(dict, "reward", string.Empty);
		mission.rewardEntry = string.IsNullOrEmpty(reward) ? null : new RewardEntry(reward, null, null, -1, true);
		mission.TimeLimit = TFUtils.LoadLong(dict, "time_limit", 0);
		mission.DumpTimer = TFUtils.LoadLong(dict, "dump_timer", 0);
		mission.SpeedupCost = TFUtils.LoadInt(dict, "speedup_cost", 0);
		return mission;
	}
}
