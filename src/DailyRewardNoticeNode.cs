using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The notice that today's daily login reward is waiting: shown as the daily reward screen
/// (frontEnd_daily_reward), active until that screen is closed. One is kept at a time.
/// </summary>
public class DailyRewardNoticeNode : GameNoticeNode
{
	public const string ScreenName = "frontEnd_daily_reward";

	/// <summary>
	/// A new day's reward was given: the player reaches the next day of the daily reward table
	/// (after its last, the first again, as the server counts), and a notice for the reward logged at
	/// logTime (the server's seconds since 1970) is saved, unless one is already waiting.
	/// </summary>
	public static void CreateDailyRewardNotice(int logTime)
	{
		WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
		player.DailyRewardNotificationProgress = Mathf.Max(player.DailyRewardNotificationProgress, 0) % DailyRewardDataManager.Instance.GetDataCount() + 1;
		List<GameNoticeNode> notices = player.Notices;
		if (notices.Exists(n => n != null && n.MyType == typeof(DailyRewardNoticeNode)))
		{
			return;
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["log_time"] = logTime;
		GameNoticeManager.SaveNoticeNode(GameNoticeManager.CreateNoticeNode<DailyRewardNoticeNode>("DailyReward_" + logTime, data));
	}

	public override void PopulateAndStart()
	{
		mIsActive = true;
		Singleton<UIManager>.Instance.QueuePush(ScreenName);
	}

	/// <summary>
	/// True while the daily reward screen is on its way or on top; once it is gone the notice
	/// leaves the saved list, and the save is sent.
	/// </summary>
	public override bool IsActive()
	{
		if (!mIsActive)
		{
			return false;
		}
		UIManager ui = Singleton<UIManager>.Instance;
		if (ui.isScreenBusy || ui.QueueCount > 0)
		{
			return true;
		}
		UIScreen top = ui.TopScreen();
		if (top != null && top.m_PrefabShortName == ScreenName)
		{
			return true;
		}
		mIsActive = false;
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RemoveNotice(this);
		Singleton<PlayerInfoScript>.Instance.SaveWP(null);
		return false;
	}
}
