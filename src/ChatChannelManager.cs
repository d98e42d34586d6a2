using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

public class ChatChannelManager : Singleton<ChatChannelManager>
{
	private void Start()
	{
		((FactionChatChannel)this.channels[1]).AddEventListeners();
		base.StartCoroutine(this.InitialSubscribeToGlobalChat());
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		((FactionChatChannel)this.channels[1]).RemoveEventListeners();
	}

	private IEnumerator InitialSubscribeToGlobalChat()
	{
		for (;;)
		{
			if (PubNubManager.Instance != null && PubNubManager.Instance.Initialized)
			{
				if (Singleton<PlayerInfoScript>.HasInstance && Singleton<PlayerInfoScript>.Instance.SaveData != null && Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData != null && Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerDataLoaded && Singleton<ICMultiplayer>.Instance.subscribedPlayerChannel && string.IsNullOrEmpty(this.channels[0].channelName))
				{
					break;
				}
			}
			yield return null;
		}
		this.SubscribeToGlobalChat(-1);
		yield break;
	}

	public void SubscribeToGlobalChat(int channelIndex = -1)
	{
		string text = GlobalChatChannel.PickChannelName(channelIndex);
		string globalChatServerName = text.Substring(text.IndexOf('_') + 1);
		if (Singleton<UIManager>.Instance.Pubnub_Access_Manager_Active)
		{
			Singleton<SessionManager>.Instance.theSession.Server.UpdateChat(globalChatServerName, delegate(Dictionary<string, object> dict, HttpStatusCode status)
			{
				Singleton<MainThread>.Instance.Call(delegate
				{
					this.channels[0].Subscribe(text);
				});
			});
			return;
		}
		this.channels[0].Subscribe(text);
	}

	public ChatChannel GetChannel(ChatChannelType type)
	{
		return this.channels[(int)type];
	}

	public void SubscribeToFactionChannels(string factionId)
	{
		this.channels[1].Subscribe(factionId);
		this.channels[2].Subscribe(factionId);
	}

	public void UnsubscribeToFactionChannels()
	{
		this.channels[1].Unsubscribe();
		this.channels[2].Unsubscribe();
	}

	public bool IsSubscribedToFaction()
	{
		return !string.IsNullOrEmpty(this.channels[1].channelName);
	}

	public bool IsSubscribedToFactionFeud()
	{
		return !string.IsNullOrEmpty(this.channels[2].channelName);
	}

	public bool AddAllianceHelp(AllianceHelpChat entry)
	{
		return ((FactionChatChannel)this.channels[1]).AddAllianceHelp(entry);
	}

	public void GetUserChatRooms(Action<string> callback)
	{
		PubNubManager.Instance.GetUserChatRooms(callback);
	}

	private ChatChannel[] channels = new ChatChannel[]
	{
		new GlobalChatChannel(),
		new FactionChatChannel(),
		new FactionFeudChatChannel()
	};
}
