using System;
using System.Collections.Generic;

public class FactionChatChannel : ChatChannel
{
	public FactionChatChannel()
	{
	}

	public bool requestingHelp { get; set; }

	public event Action<AllianceHelpChat> OnAllianceHelpUpdate;

	public override int initialMessageCount
	{
		get
		{
			return MiscParams.PubnubFactionChannelInitialPull;
		}
	}

	public override int loadMoreMessageCount
	{
		get
		{
			return MiscParams.PubnubFactionChannelSubsequentPull;
		}
	}

	public override void Subscribe(string allianceId)
	{
		base.Subscribe("Chat" + allianceId);
	}

	public override void Unsubscribe()
	{
		base.Unsubscribe();
		Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_AllianceChat, 0);
		Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_AllianceHelp, 0);
	}

	protected override bool AddChatEntry(ChatEntryInfo entry)
	{
		if (entry.UDID == Singleton<SessionManager>.Instance.PlayerID && this.requestingHelp)
		{
			this.requestingHelp = false;
		}
		bool flag = this.isStartReached;
		if (!this.isStartReached)
		{
			flag = this.IsUserJoinedMessage(entry);
			if (flag && (entry.timeToken == 0L || this.loadMoreDirection > 0))
			{
				this.chatEntries.Clear();
			}
		}
		bool result = base.AddChatEntry(entry);
		this.isStartReached = flag;
		return result;
	}

	protected override ChatEntryInfo ProcessDeserializedMessage(object deserializedMessage)
	{
		Dictionary<string, object> dictionary = (Dictionary<string, object>)deserializedMessage;
		ChatEntryInfo.EType etype = ChatEntryInfo.EType.Chat;
		string text = TFUtils.LoadString(dictionary, "Type", string.Empty);
		if (!string.IsNullOrEmpty(text))
		{
			try
			{
				etype = (ChatEntryInfo.EType)Enum.Parse(typeof(ChatEntryInfo.EType), text);
			}
			catch (Exception)
			{
				etype = ChatEntryInfo.EType.Chat;
			}
		}
		ChatEntryInfo chatEntryInfo = null;
		switch (etype)
		{
		case ChatEntryInfo.EType.MileStone_RosterSize:
		case ChatEntryInfo.EType.MileStone_PVE:
		case ChatEntryInfo.EType.MileStone_FC:
		{
			MileStoneChatEntry mileStoneChatEntry = new MileStoneChatEntry();
			mileStoneChatEntry.Deserialize(dictionary);
			chatEntryInfo = mileStoneChatEntry;
			break;
		}
		case ChatEntryInfo.EType.TrainerBuilds:
			if (Singleton<UIManager>.Instance.DevTrainer_Active)
			{
				TrainerBuildsChatEntry trainerBuildsChatEntry = new TrainerBuildsChatEntry();
				trainerBuildsChatEntry.Deserialize(dictionary);
				chatEntryInfo = trainerBuildsChatEntry;
			}
			else
			{
				return null;
			}
			break;
		case ChatEntryInfo.EType.TrainerBuilds_v2:
			if (Singleton<UIManager>.Instance.DevTrainer_Active)
			{
				TrainerBuildsChatEntry trainerBuildsChatEntry2 = new TrainerBuildsChatEntry();
				trainerBuildsChatEntry2.Deserialize(dictionary);
				chatEntryInfo = trainerBuildsChatEntry2;
			}
			else
			{
				return null;
			}
			break;
		default:
			chatEntryInfo = new ChatEntryInfo();
			chatEntryInfo.Deserialize(dictionary);
			break;
		}
		if (chatEntryInfo.Type != ChatEntryInfo.EType.Chat)
		{
			Singleton<AllianceManager>.Instance.ForceNextUpdate();
		}
		return chatEntryInfo;
	}

	private bool IsUserJoinedMessage(ChatEntryInfo entry)
	{
		if (!entry.isUser)
		{
			return false;
		}
		string text = LORNETIALocalization.Get("!!FACTION_SYS_MES_JOINED");
		text = text.Replace("<member_name>", entry.UserName);
		text = text.Replace("<faction_name>", entry.TargetAlliance);
		return (entry.Type == ChatEntryInfo.EType.Management && entry.Message == text) || entry.Type == ChatEntryInfo.EType.RequestAccepted;
	}

	public bool ContainsAllianceHelpRemove(AllianceHelpChat help)
	{
		foreach (ChatEntryInfo chatEntryInfo in this.chatEntries)
		{
			if (chatEntryInfo != null && chatEntryInfo.Type == ChatEntryInfo.EType.AllianceHelpRemove)
			{
				AllianceHelpRemove allianceHelpRemove = chatEntryInfo as AllianceHelpRemove;
				if (allianceHelpRemove != null && allianceHelpRemove.UDID == help.UDID && allianceHelpRemove.WrestlerId == help.WrestlerId && allianceHelpRemove.TimeOfSubmission == help.TimeOfSubmission)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool AddAllianceHelp(AllianceHelpChat help)
	{
		if (help.UDID == Singleton<SessionManager>.Instance.PlayerID && this.requestingHelp)
		{
			this.requestingHelp = false;
		}
		if (this.ContainsAllianceHelpRemove(help))
		{
			help.TimeExpire = default(DateTime);
		}
		List<AllianceHelpUpdate> list = this.FindAllAllianceHelpUpdate(help);
		foreach (AllianceHelpUpdate allianceHelpUpdate in list)
		{
			if (allianceHelpUpdate.helperPlayerId == Singleton<SessionManager>.Instance.PlayerID)
			{
				help.SelfClicked = true;
			}
			if (help.ProgressCurrent < allianceHelpUpdate.ProgressCurrent)
			{
				help.ProgressCurrent = allianceHelpUpdate.ProgressCurrent;
			}
			if (help.ProgressMax < allianceHelpUpdate.ProgressMax)
			{
				help.ProgressMax = allianceHelpUpdate.ProgressMax;
			}
		}
		return this.AddChatEntry(help);
	}

	public bool AddAllianceHelpRemove(AllianceHelpRemove helpRemove)
	{
		this.RemoveAllianceHelp(helpRemove.UDID, helpRemove.WrestlerId, helpRemove.TimeOfSubmission);
		return this.AddChatEntry(helpRemove);
	}

	public bool AddAllianceUpdate(AllianceHelpUpdate helpUpdate)
	{
		this.UpdateAllianceHelp(helpUpdate.UDID, helpUpdate.WrestlerId, helpUpdate.helperPlayerId, helpUpdate.TimeOfSubmission, helpUpdate.ProgressCurrent, helpUpdate.ProgressMax);
		return this.AddChatEntry(helpUpdate);
	}

	public bool HasPendingHelpRequest(string wrestlerId)
	{
		LinkedListNode<ChatEntryInfo> linkedListNode = this.chatEntries.First;
		while (linkedListNode != null)
		{
			if (linkedListNode.Value.Type == ChatEntryInfo.EType.AllianceHelp)
			{
				AllianceHelpChat allianceHelpChat = (AllianceHelpChat)linkedListNode.Value;
				if (allianceHelpChat.UDID == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId && allianceHelpChat.WrestlerId == wrestlerId && allianceHelpChat.IsActive)
				{
					return true;
				}
			}
			linkedListNode = linkedListNode.Next;
		}
		return false;
	}

	private AllianceHelpChat FindAllianceHelpEntry(string playerId, string wrestlerId, DateTime timeOfSubmission)
	{
		LinkedListNode<ChatEntryInfo> linkedListNode = this.chatEntries.Last;
		while (linkedListNode != null)
		{
			if (linkedListNode.Value.Type == ChatEntryInfo.EType.AllianceHelp)
			{
				AllianceHelpChat allianceHelpChat = (AllianceHelpChat)linkedListNode.Value;
				if (allianceHelpChat.UDID == playerId && allianceHelpChat.WrestlerId == wrestlerId && allianceHelpChat.TimeOfSubmission == timeOfSubmission)
				{
					return allianceHelpChat;
				}
			}
			linkedListNode = linkedListNode.Previous;
		}
		return null;
	}

	public List<AllianceHelpUpdate> FindAllAllianceHelpUpdate(AllianceHelpChat help)
	{
		List<AllianceHelpUpdate> list = new List<AllianceHelpUpdate>();
		LinkedListNode<ChatEntryInfo> linkedListNode = this.chatEntries.Last;
		while (linkedListNode != null)
		{
			if (linkedListNode.Value.Type == ChatEntryInfo.EType.AllianceHelpUpdate)
			{
				AllianceHelpUpdate allianceHelpUpdate = linkedListNode.Value as AllianceHelpUpdate;
				if (allianceHelpUpdate.UDID == help.UDID && allianceHelpUpdate.WrestlerId == help.WrestlerId && allianceHelpUpdate.TimeOfSubmission == help.TimeOfSubmission)
				{
					list.Add(allianceHelpUpdate);
				}
			}
			linkedListNode = linkedListNode.Previous;
		}
		return list;
	}

	private void RemoveAllianceHelp(string playerId, string wrestlerId, DateTime timeSubmission)
	{
		AllianceHelpChat allianceHelpChat = this.FindAllianceHelpEntry(playerId, wrestlerId, timeSubmission);
		if (allianceHelpChat != null)
		{
			allianceHelpChat.TimeExpire = default(DateTime);
			if (this.OnAllianceHelpUpdate != null)
			{
				this.OnAllianceHelpUpdate(allianceHelpChat);
			}
		}
	}

	private void UpdateAllianceHelp(string playerId, string wrestlerId, string helperPlayerId, DateTime timeSubmission, int progressCurrent, int progressMax)
	{
		AllianceHelpChat allianceHelpChat = this.FindAllianceHelpEntry(playerId, wrestlerId, timeSubmission);
		if (allianceHelpChat == null)
		{
			return;
		}
		if (helperPlayerId == Singleton<SessionManager>.Instance.PlayerID)
		{
			allianceHelpChat.SelfClicked = true;
		}
		allianceHelpChat.ProgressCurrent = progressCurrent;
		allianceHelpChat.ProgressMax = progressMax;
		if (!allianceHelpChat.IsExpired && allianceHelpChat.UDID == Singleton<SessionManager>.Instance.PlayerID && allianceHelpChat.ProgressCurrent >= allianceHelpChat.ProgressMax)
		{
			WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(wrestlerId);
			if (wrestler != null)
			{
				long timeOfRecovery = wrestler.GetTimeOfRecovery();
				DateTime dateTime = TFUtils.ServerTimestamp(timeOfRecovery * 1000L);
				if (allianceHelpChat.TimeExpire == dateTime)
				{
					if (wrestler.IsInjured())
					{
						ToastController.ShowAllianceHelpReceived();
					}
					Singleton<PlayerInfoScript>.Instance.SaveWP(null);
				}
			}
		}
		Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_AllianceHelp, this.GetActiveHelpEntryCount());
		if (this.OnAllianceHelpUpdate != null)
		{
			this.OnAllianceHelpUpdate(allianceHelpChat);
		}
	}

	public bool ContainsRequestAcceptedOrRejectedOrRevoked(ChatEntryInfo chatInfo)
	{
		bool flag = false;
		LinkedListNode<ChatEntryInfo> linkedListNode = this.chatEntries.First;
		while (linkedListNode != null)
		{
			if (linkedListNode.Value == chatInfo)
			{
				flag = true;
			}
			else if (flag && this.IsCompletedJoinRequest(linkedListNode.Value, chatInfo.UDID))
			{
				return true;
			}
			linkedListNode = linkedListNode.Next;
		}
		return false;
	}

	private bool IsCompletedJoinRequest(ChatEntryInfo entry, string requesterID)
	{
		return entry != null && (entry.Type == ChatEntryInfo.EType.RequestAccepted || entry.Type == ChatEntryInfo.EType.RequestRejected || entry.Type == ChatEntryInfo.EType.RequestRevoked) && entry.UDID == requesterID;
	}

	protected override void UpdateStackCount(uint _time, bool isUser, ChatEntryInfo.EType etype, bool isBlocked)
	{
		if ((long)Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AllianceChatLastReceivedAt < (long)((ulong)_time))
		{
			if (!isUser && !isBlocked)
			{
				if (etype != ChatEntryInfo.EType.Chat)
				{
					Singleton<StackCountManager>.Instance.Set(StackCountType.Stack_AllianceHelp, this.GetActiveHelpEntryCount());
				}
				else if (!(Singleton<UIManager>.Instance.TopScreen() is FactionHomeController))
				{
					Singleton<StackCountManager>.Instance.Increment(StackCountType.Stack_AllianceChat, 1);
				}
			}
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AllianceChatLastReceivedAt = _time;
		}
	}

	public int GetActiveHelpEntryCount()
	{
		int num = 0;
		if (!Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
		{
			return num;
		}
		AllianceUserData allianceUserData = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
		if (allianceUserData == null)
		{
			return num;
		}
		bool flag = false;
		FactionPermissionData memberPermissions = FactionPermissionsDataManager.GetMemberPermissions(allianceUserData);
		if (memberPermissions != null)
		{
			flag = memberPermissions.MemberAccept;
		}
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		LinkedListNode<ChatEntryInfo> linkedListNode = this.chatEntries.First;
		while (linkedListNode != null)
		{
			ChatEntryInfo value = linkedListNode.Value;
			switch (value.Type)
			{
			case ChatEntryInfo.EType.AllianceHelp:
			{
				AllianceHelpChat allianceHelpChat = (AllianceHelpChat)value;
				if (allianceHelpChat.CanClick)
				{
					num++;
				}
				break;
			}
			case ChatEntryInfo.EType.Request:
				if (flag && !dictionary.ContainsKey(value.UDID))
				{
					dictionary.Add(value.UDID, 1);
				}
				break;
			case ChatEntryInfo.EType.RequestAccepted:
			case ChatEntryInfo.EType.RequestRejected:
			case ChatEntryInfo.EType.RequestRevoked:
				if (flag && dictionary.ContainsKey(value.UDID))
				{
					dictionary[value.UDID] = dictionary[value.UDID] - 1;
					if (dictionary[value.UDID] <= 0)
					{
						dictionary.Remove(value.UDID);
					}
				}
				break;
			}
			linkedListNode = linkedListNode.Next;
		}
		num += dictionary.Count;
		return num;
	}

	private void OnProcessPlayerAlliance(ICMultiplayer.AllianceProcessResult result)
	{
	}

	public void AddEventListeners()
	{
		Singleton<ICMultiplayer>.Instance.onProcessRemoveHealRequest += this.RemoveAllianceHelp;
		Singleton<ICMultiplayer>.Instance.onProcessAcceptHeal += this.UpdateAllianceHelp;
		Singleton<ICMultiplayer>.Instance.onProcessPlayerAlliance += this.OnProcessPlayerAlliance;
	}

	public void RemoveEventListeners()
	{
		if (Singleton<ICMultiplayer>.HasInstance)
		{
			Singleton<ICMultiplayer>.Instance.onProcessRemoveHealRequest -= this.RemoveAllianceHelp;
			Singleton<ICMultiplayer>.Instance.onProcessAcceptHeal -= this.UpdateAllianceHelp;
			Singleton<ICMultiplayer>.Instance.onProcessPlayerAlliance -= this.OnProcessPlayerAlliance;
		}
	}
}
