using System.Collections.Generic;
using Multiplayer;

/// <summary>
/// The player's mailboxes ("Inbox", "PVP", "FACTIONFEUD") as last fetched from the server, and
/// the counts of unread mail and of mail with rewards not yet claimed.
/// </summary>
/// <remarks>
/// A fetch posts {"mailbox": name} to ic_mail/get_mailbox/; the reply message GET_MAIL carries
/// {"mailbox": name, "mails": [mail...]} (MailData reads one mail). A reply without "mailbox" is
/// filed under the name the fetch asked for. A read or a claim posts {"mail_id"} to
/// ic_mail/read_mail/ or ic_mail/claim_mail_rewards/; a claim's reply carries, besides
/// CLAIM_MAIL_REWARDS, the messages that add the rewards to the player's data.
/// </remarks>
public class MailManager : Singleton<MailManager>
{
	private readonly Dictionary<string, Mailbox> mMailboxes = new Dictionary<string, Mailbox>();

	/// <summary>
	/// The mails of the GET_MAIL reply just handled, and the mailbox it named (if any), until the
	/// fetch's callback files them.
	/// </summary>
	private List<MailData> mReceivedMails;

	private string mReceivedMailboxName;

	/// <summary>
	/// The mailbox of this name as last fetched, or null when it was not fetched yet.
	/// </summary>
	public Mailbox GetMailBox(string name)
	{
		Mailbox mailbox;
		return name != null && mMailboxes.TryGetValue(name, out mailbox) ? mailbox : null;
	}

	/// <summary>
	/// Builds (does not send) the fetch of one mailbox; its reply replaces the mailbox kept here
	/// before the callback runs.
	/// </summary>
	public TFServerOp FetchMailbox(string name, MessageCallback callback)
	{
		Singleton<ICMultiplayer>.Instance.SetMessageHandler(ICMPMessageType.GET_MAIL, OnMailboxReceived);
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["mailbox"] = name;
		return new TFServerOp(Singleton<SessionManager>.Instance.theSession, ICUrls.GET_MAILBOX_URL, parameters, delegate(bool success, Dictionary<string, object> dict)
		{
			// The reply's handler ran first and left the mails it read here.
			if (mReceivedMails != null)
			{
				string boxName = string.IsNullOrEmpty(mReceivedMailboxName) ? name : mReceivedMailboxName;
				mMailboxes[boxName] = new Mailbox(boxName, mReceivedMails);
				mReceivedMails = null;
				mReceivedMailboxName = null;
			}
			if (callback != null)
			{
				callback(success, dict);
			}
		});
	}

	/// <summary>
	/// Marks the mail read on the server, then here.
	/// </summary>
	public void ReadMail(MailData mail, MessageCallback callback)
	{
		Send(ICUrls.READ_MAIL_URL, mail, ICMPMessageType.GET_MAIL_BODY, callback);
	}

	/// <summary>
	/// Takes the mail's rewards, holding the screen until the server answers. The server refuses a
	/// mail with no rewards or whose rewards were taken; on success the mail is read and claimed.
	/// </summary>
	public void ClaimMailRewards(MailData mail, MessageCallback callback)
	{
		Send(ICUrls.CLAIM_MAIL_REWARDS_URL, mail, ICMPMessageType.CLAIM_MAIL_REWARDS, delegate(bool success, Dictionary<string, object> dict)
		{
			if (success)
			{
				mail.IsClaimed = true;
			}
			if (callback != null)
			{
				callback(success, dict);
			}
		});
	}

	private void Send(string route, MailData mail, ICMPMessageType reply, MessageCallback callback)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["mail_id"] = mail.ID;
		TFServerOp op = new TFServerOp(Singleton<SessionManager>.Instance.theSession, route, parameters, delegate(bool success, Dictionary<string, object> dict)
		{
			if (success)
			{
				mail.IsRead = true;
			}
			if (callback != null)
			{
				callback(success, dict);
			}
		});
		Singleton<ICMultiplayer>.Instance.SetMessageHandler(reply, OnMailChanged);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(reply, null, op);
		op.Execute();
	}

	/// <summary>
	/// A read or claim reply: its callback marks the mail.
	/// </summary>
	private bool OnMailChanged(ICMPMessageType messageType, List<object>.Enumerator dataEnumerator)
	{
		return true;
	}

	/// <summary>
	/// Mails not read yet, over every mailbox fetched.
	/// </summary>
	public int GetUnreadMailCount()
	{
		int count = 0;
		foreach (Mailbox mailbox in mMailboxes.Values)
		{
			foreach (MailData mail in mailbox.List)
			{
				if (!mail.IsRead)
				{
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Mails whose rewards were not claimed yet, over every mailbox fetched.
	/// </summary>
	public int GetUnreadRewardCount()
	{
		int count = 0;
		foreach (Mailbox mailbox in mMailboxes.Values)
		{
			foreach (MailData mail in mailbox.List)
			{
				if (!mail.IsClaimed && mail.Rewards.Count > 0)
				{
					count++;
				}
			}
		}
		return count;
	}

	private bool OnMailboxReceived(ICMPMessageType messageType, List<object>.Enumerator dataEnumerator)
	{
		if (Singleton<ICMultiplayer>.Instance.GetMessageResponse(messageType).errorCode < 0)
		{
			return true;
		}
		Dictionary<string, object> reply = dataEnumerator.Current as Dictionary<string, object>;
		if (reply == null)
		{
			return true;
		}
		List<MailData> mails = new List<MailData>();
		List<object> list = TFUtils.LoadList<object>(reply, "mails");
		if (list != null)
		{
			foreach (object item in list)
			{
				Dictionary<string, object> mail = item as Dictionary<string, object>;
				if (mail != null)
				{
					mails.Add(new MailData(mail));
				}
			}
		}
		mReceivedMails = mails;
		mReceivedMailboxName = TFUtils.LoadString(reply, "mailbox", string.Empty);
		return true;
	}
}
