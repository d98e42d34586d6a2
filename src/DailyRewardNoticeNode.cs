using System.Collections.Generic;

/// <summary>
/// The notice that today's daily login reward is waiting: shown as the daily reward screen
/// (frontEnd_daily_reward), active until that screen is closed. One is kept at a time.
/// </summary>
public class DailyRewardNoticeNode : GameNoticeNode
{
	public const string ScreenName = "frontEnd_daily_reward";

	/// <summary>
	/// Saves a notice for the daily reward logged at logTime (the server's seconds since 1970),
	/// unless one is already waiting.
	/// </summary>
	public static void CreateDailyRewardNotice(int logTime)
	{
		List<GameNoticeNode> notices = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices;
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
	/// leaves the saved list.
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
		return false;
	}
}
