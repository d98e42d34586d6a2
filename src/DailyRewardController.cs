using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The daily reward (frontEnd_daily_reward), pushed by today's reward notice (DailyRewardNoticeNode)
/// and by the settings menu's Daily Reward button: one tile a day of the daily reward table
/// (db_DailyReward), with the day's number and rewards, marked when its rows are featured, and the
/// day the player has reached (WPPlayerData.DailyRewardNotificationProgress) marked. Its Close button
/// (or back) closes it.
/// </summary>
public class DailyRewardController : UIScreen
{
	/// <summary>
	/// The hidden day tile copied for each day; its children: Day (the day's number), Rewards (where
	/// the reward tiles are made), Featured and Reached (shown on a featured day and on the day reached).
	/// </summary>
	public GameObject DayTemplate;

	/// <summary>
	/// Where the day tiles are made.
	/// </summary>
	public Transform DayList;

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		Populate();
		return base.PushRoutine(info);
	}

	private void Populate()
	{
		DailyRewardData reached = DailyRewardDataManager.Instance.GetRewardData(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DailyRewardNotificationProgress);
		foreach (DailyRewardData day in DailyRewardDataManager.Instance.GetDatabase())
		{
			GameObject tile = DayList.InstantiateAsChild(DayTemplate);
			tile.name = "Day" + day.ID;
			tile.SetActive(true);
			tile.transform.Find("Day").GetComponent<Text>().text = LORNETIALocalization.Get("!!DAILY_REWARD_DAY").Replace("<day>", day.ID);
			bool featured = false;
			foreach (DailyRewardEntry entry in day.DailyRewardEntries)
			{
				featured |= entry.Featured;
				foreach (RewardEntry reward in entry.RewardEntries)
				{
					Singleton<ItemManager>.Instance.PopulateItemPanel(tile.transform.Find("Rewards").gameObject, reward, PosterTileMode.DisplayOnly, CurrencyTileScript.TileMode.WithAmount, false, false);
				}
			}
			tile.transform.Find("Featured").gameObject.SetActive(featured);
			tile.transform.Find("Reached").gameObject.SetActive(day == reached);
		}
	}
}
