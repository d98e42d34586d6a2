using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The mailbox menu (MenuType.Mailbox), on its menu panel. Each time the panel is shown it fetches
/// the player's inbox and lists it, newest first as the server sends it: a message row shows the
/// mail's title and text, a reward row also has a claim button. A reward whose claim the server
/// took leaves the list, its rewards added to the player's data by the claim's reply. It also
/// keeps the sprites of the inbox tiles' banners by texture name (TextureDict), so a tile whose
/// banner is known shows it at once; the sprites go with the panel.
/// </summary>
public class MailMainController : Singleton<MailMainController>
{
	/// <summary>
	/// The mailbox the menu lists.
	/// </summary>
	public const string InboxName = "Inbox";

	/// <summary>
	/// Banner sprites by the name they are loaded under (e.g. "UI" + an event's inbox texture).
	/// </summary>
	public Dictionary<string, Sprite> TextureDict = new Dictionary<string, Sprite>();

	/// <summary>
	/// The panel's content, shown while the menu is.
	/// </summary>
	[SerializeField]
	private GameObject mRoot;

	/// <summary>
	/// Where the rows go, one a mail, each named after its mail's ID.
	/// </summary>
	[SerializeField]
	private GameObject mMailList;

	/// <summary>
	/// The row prefabs (UIPrefabs short names): a message row has the texts "Subject" and
	/// "Message"; a reward row also has the text "Rewards" and the button "Claim".
	/// </summary>
	[SerializeField]
	private string mMessageTilePrefabName;

	[SerializeField]
	private string mRewardTilePrefabName;

	private readonly List<MailBaseCell> mCells = new List<MailBaseCell>();

	/// <summary>
	/// The rows listed now, in order.
	/// </summary>
	public List<MailBaseCell> Cells
	{
		get { return mCells; }
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		TextureDict.Clear();
	}

	/// <summary>
	/// Sent by the menu panel as it shows: the inbox is fetched and listed again.
	/// </summary>
	private void MenuShowFunc()
	{
		mRoot.SetActive(true);
		TFServerOp op = Singleton<MailManager>.Instance.FetchMailbox(InboxName, delegate(bool success, Dictionary<string, object> dict)
		{
			Populate();
		});
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_MAIL, null, op);
		op.Execute();
	}

	private void MenuHideFunc()
	{
		mRoot.SetActive(false);
	}

	/// <summary>
	/// Lists the inbox as last fetched: every message, and every reward not yet claimed.
	/// </summary>
	public void Populate()
	{
		mMailList.transform.DestroyAllChildren();
		mCells.Clear();
		Mailbox inbox = Singleton<MailManager>.Instance.GetMailBox(InboxName);
		List<MailData> mails = inbox != null ? inbox.List : new List<MailData>();
		foreach (MailData mail in mails)
		{
			bool reward = mail.Rewards.Count > 0;
			if (reward && mail.IsClaimed)
			{
				continue;
			}
			MailBaseCell cell = reward ? (MailBaseCell)new MailRewardTileCell() : new MailMessageTileCell();
			cell.MailData = mail;
			mCells.Add(cell);
			AddRow(cell, reward);
		}
	}

	private void AddRow(MailBaseCell cell, bool reward)
	{
		GameObject row = mMailList.InstantiateAsChild(UIPrefabs.GetPrefab(reward ? mRewardTilePrefabName : mMessageTilePrefabName));
		if (row == null)
		{
			return;
		}
		MailData mail = cell.MailData;
		row.name = mail.ID;
		SetText(row, "Subject", mail.Subject);
		SetText(row, "Message", mail.Message);
		if (reward)
		{
			List<string> rewards = new List<string>();
			foreach (RewardEntry entry in mail.Rewards)
			{
				rewards.Add(entry.GetItemCount() + " " + LORNETIALocalization.Get(entry.GetItemName()));
			}
			SetText(row, "Rewards", string.Join(", ", rewards.ToArray()));
			Transform claim = row.transform.Find("Claim");
			if (claim != null)
			{
				claim.GetComponent<Button>().onClick.AddListener(delegate { OnClickClaim(cell); });
			}
		}
		Button open = row.GetComponent<Button>();
		if (open != null)
		{
			open.onClick.AddListener(delegate { OnClickMail(cell); });
		}
	}

	/// <summary>
	/// A mail row tapped: an unread mail is marked read.
	/// </summary>
	public void OnClickMail(MailBaseCell cell)
	{
		cell.Selected = true;
		if (!cell.MailData.IsRead)
		{
			Singleton<MailManager>.Instance.ReadMail(cell.MailData, null);
		}
	}

	/// <summary>
	/// A reward row's claim: once the server gives the rewards, the row leaves the list.
	/// </summary>
	public void OnClickClaim(MailBaseCell cell)
	{
		Singleton<MailManager>.Instance.ClaimMailRewards(cell.MailData, delegate(bool success, Dictionary<string, object> dict)
		{
			if (success)
			{
				ToastController.ShowItemReceived();
			}
			Populate();
		});
	}

	private static void SetText(GameObject row, string child, string text)
	{
		Transform t = row.transform.Find(child);
		if (t != null)
		{
			t.GetComponent<Text>().text = text;
		}
	}
}
