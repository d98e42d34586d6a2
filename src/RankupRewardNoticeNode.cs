using System;
using System.Collections.Generic;

/// <summary>
/// The notice that the player reached a new rank (level): a popup naming the level, active until
/// it is closed.
/// </summary>
public class RankupRewardNoticeNode : GameNoticeNode
{
	/// <summary>
	/// Saves a notice for reaching level.
	/// </summary>
	public static void CreateRankupRewardNotice(int level)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["level"] = level;
		GameNoticeManager.SaveNoticeNode(GameNoticeManager.CreateNoticeNode<RankupRewardNoticeNode>("RankUp_" + level, data));
	}

	public override void PopulateAndStart()
	{
		int level = 0;
		object value;
		if (mDataDict != null && mDataDict.TryGetValue("level", out value) && value != null)
		{
			level = Convert.ToInt32(value);
		}
		mIsActive = true;
		string title = LORNETIALocalization.Get("!!PLAYER_RANK_UP");
		string body = LORNETIALocalization.Get("!!PLAYER_RANK_UP_DESC").Replace("<level>", level.ToString());
		Singleton<SimplePopupController>.Instance.ShowMessage(title, body, delegate { mIsActive = false; });
	}
}
