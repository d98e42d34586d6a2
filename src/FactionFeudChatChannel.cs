/// <summary>
/// The feud chat: the faction's feud channel ("FeudChat" and the faction's ID), where a message
/// naming a team (its TeamID) is kept only while that is the player's current team. Messages
/// from others raise the feud chat counter unless the feud hub is on top.
/// </summary>
public class FactionFeudChatChannel : ChatChannel
{
	public const string CHANNEL_PREFIX = "FeudChat";

	public FactionFeudChatChannel()
	{
	}

	public override int initialMessageCount
	{
		get
		{
			return MiscParams.PubnubFactionFeudChannelInitialPull;
		}
	}

	public override int loadMoreMessageCount
	{
		get
		{
			return MiscParams.PubnubFactionFeudChannelSubsequentPull;
		}
	}

	public override void Subscribe(string factionId)
	{
		base.Subscribe(CHANNEL_PREFIX + factionId);
	}

	public override void Unsubscribe()
	{
		base.Unsubscribe();
		Singleton<StackCountManager>.Instance.Set(StackCountType.stack_FactionFeudChat, 0);
	}

	/// <summary>
	/// Drops messages meant for another team: a message naming a team (TeamID) is kept only while
	/// that is the player's team; a message naming none is for the whole faction.
	/// </summary>
	protected override ChatEntryInfo ProcessDeserializedMessage(object deserializedMessage)
	{
		ChatEntryInfo entry = base.ProcessDeserializedMessage(deserializedMessage);
		if (entry == null || string.IsNullOrEmpty(entry.TeamID))
		{
			return entry;
		}
		FactionFeudMatchup team = Singleton<FactionFeudManager>.Instance.curAllianceMatchup;
		if (team == null || entry.TeamID != team.teamID)
		{
			return null;
		}
		return entry;
	}

	protected override void UpdateStackCount(uint _time, bool isUser, ChatEntryInfo.EType etype, bool isBlocked)
	{
		WPPlayerData playerData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
		if (playerData.FactionFeudChatLastReceivedAt < (long)_time)
		{
			if (!isUser && !isBlocked && !(Singleton<UIManager>.Instance.TopScreen() is FactionFeudController))
			{
				Singleton<StackCountManager>.Instance.Increment(StackCountType.stack_FactionFeudChat, 1);
			}
			playerData.FactionFeudChatLastReceivedAt = _time;
		}
	}
}
