using System.Collections.Generic;

/// <summary>
/// One of the player's mailboxes ("Inbox", "PVP", "FACTIONFEUD") as last fetched: its mails,
/// newest first as the server sends them.
/// </summary>
public class Mailbox
{
	public string Name { get; private set; }

	public List<MailData> List { get; private set; }

	public Mailbox(string name, List<MailData> mails)
	{
		Name = name;
		List = mails ?? new List<MailData>();
	}
}
