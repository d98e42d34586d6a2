using UnityEngine;

/// <summary>
/// The global chat: one of several rooms ("GlobalChat_" and the room's number) that every player
/// can join. The room picked last is kept in the player's preferences and joined again at start.
/// Messages from others raise the global chat counter while they are newer than the last one seen.
/// </summary>
public class GlobalChatChannel : ChatChannel
{
	public const string CHANNEL_PREFIX = "GlobalChat_";

	private const string ROOM_PREF_KEY = "GlobalChatRoom";

	public GlobalChatChannel()
	{
	}

	public override int initialMessageCount
	{
		get
		{
			return MiscParams.PubnubGlobalChannelInitialPull;
		}
	}

	public override int loadMoreMessageCount
	{
		get
		{
			return MiscParams.PubnubGlobalChannelSubsequentPull;
		}
	}

	/// <summary>
	/// The channel name of a global room. A room number of 0 or more picks that room and keeps it
	/// for the next start; -1 takes the room kept (the first room when none is).
	/// </summary>
	public static string PickChannelName(int channelIndex)
	{
		if (channelIndex < 0)
		{
			channelIndex = Mathf.Max(0, PlayerPrefs.GetInt(ROOM_PREF_KEY, 0));
		}
		else
		{
			PlayerPrefs.SetInt(ROOM_PREF_KEY, channelIndex);
			PlayerPrefs.Save();
		}
		return CHANNEL_PREFIX + channelIndex;
	}

	protected override void UpdateStackCount(uint _time, bool isUser, ChatEntryInfo.EType etype, bool isBlocked)
	{
		WPPlayerData playerData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
		if (playerData.ChatLastReceivedAt < (long)_time)
		{
			if (!isUser && !isBlocked && etype == ChatEntryInfo.EType.Chat)
			{
				Singleton<StackCountManager>.Instance.Increment(StackCountType.stack_GlobalChat, 1);
			}
			playerData.ChatLastReceivedAt = _time;
		}
	}
}
