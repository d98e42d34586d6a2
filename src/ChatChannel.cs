using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChatChannel : ChatChannelLoadMoreMessages
{
	protected bool isStartReached;

	protected int loadMoreDirection;

	protected Action<bool, int, int> loadMoreChatMessagesCallback;

	public ChatChannel()
	{
		this.chatEntries = new LinkedList<ChatEntryInfo>();
	}

	public string channelName { get; protected set; }

	public LinkedList<ChatEntryInfo> chatEntries { get; protected set; }

	public bool isInitialMessagesLoaded { get; private set; }

	public virtual int initialMessageCount
	{
		get
		{
			return 9;
		}
	}

	public virtual int loadMoreMessageCount
	{
		get
		{
			return 9;
		}
	}

	public event Action OnMessagesClear;

	public event Action<ChatEntryInfo, int> OnMessageAdd;

	public event Action<int> OnMessageRemove;

	protected virtual void InvokeOnMessagesClear()
	{
		if (this.OnMessagesClear != null)
		{
			this.OnMessagesClear();
		}
	}

	protected virtual void InvokeOnMessageAdd(ChatEntryInfo entry, int where)
	{
		if (this.OnMessageAdd != null)
		{
			this.OnMessageAdd(entry, where);
		}
	}

	protected virtual void InvokeOnMessageRemove(int direction)
	{
		if (this.OnMessageRemove != null)
		{
			this.OnMessageRemove(direction);
		}
	}

	protected virtual void UpdateStackCount(uint _time, bool isUser, ChatEntryInfo.EType etype, bool isBlocked)
	{
	}

	public virtual void Subscribe(string channelName)
	{
		if (this.channelName == channelName)
		{
			return;
		}
		this.Unsubscribe();
		this.channelName = channelName;
		this.isInitialMessagesLoaded = false;
		this.isStartReached = false;
		PubNubManager.Instance.Subscribe(channelName, new PubNubManager.MessageHandler(this.MessageHandler), new Action<string>(this.ConnectHandler), 0.0, new Action(this.UnsubscribeHandler));
		if (PubNubManagerManager.PUBNUBMANAGER_VERSION >= 2)
		{
			PubNubManager_v2.Instance.SetLoadInitialMessagesDoneCallback(channelName, new Action<bool, int, int>(this.LoadInitialMessagesDoneCallback));
		}
	}

	public virtual void Unsubscribe()
	{
		if (string.IsNullOrEmpty(this.channelName))
		{
			return;
		}
		PubNubManager.Instance.Unsubscribe(this.channelName);
		this.Clear();
		this.channelName = null;
	}

	public virtual void LoadIntialMessages(ChatScrollerController scrollerController)
	{
		if (this.isInitialMessagesLoaded)
		{
			return;
		}
		this.isInitialMessagesLoaded = true;
		scrollerController.LoadMoreChatMessages(-1, -1L, this.initialMessageCount);
	}

	public void Publish(string message)
	{
		PubNubManager.Instance.Publish(this.channelName, message);
	}

	public virtual void Clear()
	{
		this.chatEntries.Clear();
		this.InvokeOnMessagesClear();
	}

	protected bool MessageHandler(string message, DateTime dateTime)
	{
		object obj = this.DeserializeAndStripTimeToken(message);
		if (!(obj is Dictionary<string, object>))
		{
			Singleton<ICMultiplayer>.Instance.UpdateMessagesHandler(obj, dateTime);
			return true;
		}
		ChatEntryInfo chatEntryInfo = this.ProcessDeserializedMessage(obj);
		return chatEntryInfo != null && this.AddChatEntry(chatEntryInfo);
	}

	protected virtual ChatEntryInfo ProcessDeserializedMessage(object deserializedMessage)
	{
		ChatEntryInfo result = new ChatEntryInfo();
		return result.Deserialize(deserializedMessage);
	}

	protected virtual bool AddChatEntry(ChatEntryInfo entry)
	{
		if (this.chatEntries.Contains(entry))
		{
			return false;
		}
		int num = 0;
		if (entry.timeToken == 0L)
		{
			this.chatEntries.AddLast(entry);
			num = 1;
		}
		else if (this.loadMoreDirection < 0 && !this.isStartReached)
		{
			LinkedListNode<ChatEntryInfo> linkedListNode = this.chatEntries.First;
			while (linkedListNode != null)
			{
				if (linkedListNode.Value.timeToken == 0L || linkedListNode.Value.timeToken >= entry.timeToken)
				{
					this.chatEntries.AddBefore(linkedListNode, entry);
					break;
				}
				linkedListNode = linkedListNode.Next;
			}
			if (linkedListNode == null)
			{
				this.chatEntries.AddLast(entry);
			}
			num = this.loadMoreDirection;
		}
		else if (this.loadMoreDirection > 0)
		{
			LinkedListNode<ChatEntryInfo> linkedListNode = this.chatEntries.Last;
			while (linkedListNode != null)
			{
				if (linkedListNode.Value.timeToken != 0L && linkedListNode.Value.timeToken <= entry.timeToken)
				{
					this.chatEntries.AddAfter(linkedListNode, entry);
					break;
				}
				linkedListNode = linkedListNode.Previous;
			}
			if (linkedListNode == null)
			{
				this.chatEntries.AddFirst(entry);
			}
			num = this.loadMoreDirection;
		}
		bool flag = false;
		if (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsUserBlocked(entry.UDID))
		{
			flag = true;
		}
		this.UpdateStackCount(UnityExtensions.UnixTimestamp(entry.TimeOfSubmission), entry.isUser, entry.Type, flag);
		if (num == 0)
		{
			return false;
		}
		this.InvokeOnMessageAdd(entry, num);
		this.CheckMaxLoadedMessages(num);
		return true;
	}

	protected virtual void ConnectHandler(string message)
	{
		PubNubManager.Instance.DisplayConnectStatusMessage(message);
	}

	protected virtual void UnsubscribeHandler()
	{
	}

	protected virtual void OnConnect(string s)
	{
	}

	protected virtual void LoadInitialMessagesDoneCallback(bool success, int direction, int messageCount)
	{
		if (!success)
		{
			return;
		}
		if (direction < 0)
		{
			this.isStartReached = true;
		}
	}

	protected void CheckMaxLoadedMessages(int where)
	{
		if (PubNubManagerManager.PUBNUBMANAGER_VERSION >= 2)
		{
			while (this.chatEntries.Count > 5000 && this.chatEntries.Count > 0)
			{
				this.chatEntries.RemoveFirst();
				this.InvokeOnMessageRemove((where != 0) ? -1 : 0);
			}
		}
	}

	protected object DeserializeAndStripTimeToken(string message)
	{
		object obj = Json.Deserialize(message);
		if (!(obj is Dictionary<string, object>))
		{
			return obj;
		}
		Dictionary<string, object> dictionary = (Dictionary<string, object>)obj;
		if (!dictionary.ContainsKey("timetoken"))
		{
			return obj;
		}
		obj = dictionary["message"];
		long num = ChatChannel.ParseTimeToken(dictionary["timetoken"]);
		if (obj is string)
		{
			obj = Json.Deserialize((string)obj);
		}
		if (obj is Dictionary<string, object>)
		{
			((Dictionary<string, object>)obj)["timetoken"] = num;
		}
		else if (obj is List<object>)
		{
			List<object> list = (List<object>)obj;
			if (list.Count > 0)
			{
				List<object>.Enumerator enumerator = list.GetEnumerator();
				enumerator.MoveNext();
				if (enumerator.Current is List<object>)
				{
					do
					{
						List<object> list2 = (List<object>)enumerator.Current;
						List<object>.Enumerator enumerator2 = list2.GetEnumerator();
						while (enumerator2.MoveNext())
						{
							object current = enumerator2.Current;
							if (current is Dictionary<string, object>)
							{
								((Dictionary<string, object>)current)["timetoken"] = num;
								break;
							}
						}
					}
					while (enumerator.MoveNext());
				}
				else
				{
					do
					{
						object current2 = enumerator.Current;
						if (current2 is Dictionary<string, object>)
						{
							((Dictionary<string, object>)current2)["timetoken"] = num;
							break;
						}
					}
					while (enumerator.MoveNext());
				}
			}
		}
		return obj;
	}

	private static long ParseTimeToken(object timeToken)
	{
		if (timeToken is long)
		{
			return (long)timeToken;
		}
		if (timeToken is string)
		{
			try
			{
				return long.Parse(timeToken as string);
			}
			catch (Exception)
			{
			}
		}
		return 0L;
	}

	public bool ShouldLoadMoreChatMessages(int direction)
	{
		return direction < 0 && !this.isStartReached;
	}

	public bool LoadMoreChatMessages(int direction, long timeToken, int count, Action<bool, int, int> callback)
	{
		this.loadMoreDirection = direction;
		this.loadMoreChatMessagesCallback = callback;
		return PubNubManager_v2.Instance.LoadMoreChatMessages(this.channelName, direction, timeToken, count, new Action<bool, int, int>(this.LoadMoreMessageDoneCallback));
	}

	protected virtual void LoadMoreMessageDoneCallback(bool success, int direction, int messageCount)
	{
		if (success && this.chatEntries.Count > 0)
		{
			if (messageCount <= 0 && direction < 0)
			{
				this.isStartReached = true;
			}
			this.CheckMaxLoadedMessages(direction);
		}
		if (this.loadMoreChatMessagesCallback != null)
		{
			this.loadMoreChatMessagesCallback(success, direction, messageCount);
		}
	}

	public void GetStartEndTimes(out long? startTimeToken, out long? endTimeToken)
	{
		if (this.chatEntries.Count > 0)
		{
			long value = this.chatEntries.First.Value.timeToken;
			long value2 = this.chatEntries.Last.Value.timeToken;
			startTimeToken = new long?(value);
			endTimeToken = new long?(value2);
		}
		else
		{
			startTimeToken = null;
			endTimeToken = null;
		}
	}

	private int CompareChatEntryInfoByTimeOfSubmission(ChatEntryInfo info1, ChatEntryInfo info2)
	{
		return DateTime.Compare(info1.TimeOfSubmission, info2.TimeOfSubmission);
	}

	public void GetCurrentUsers(Action<string> callback)
	{
		PubNubManager.Instance.GetCurrentUsers(this.channelName, callback);
	}
}
