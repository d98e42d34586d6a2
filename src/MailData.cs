using System.Collections.Generic;

/// <summary>
/// One mail in a mailbox, as the server reported it: whether it was read, the rewards attached
/// to it and whether they were claimed, and the mail's custom data (for a PVP reward mail the
/// tournament, "tourney", and the notice kind, "notify_id").
/// </summary>
public class MailData
{
	public string ID { get; private set; }

	/// <summary>
	/// The mail's title and text as the sender wrote them.
	/// </summary>
	public string Subject { get; private set; }

	public string Message { get; private set; }

	public bool IsRead { get; set; }

	/// <summary>
	/// Whether the attached rewards were taken.
	/// </summary>
	public bool IsClaimed { get; set; }

	/// <summary>
	/// The attached rewards; empty for a plain message.
	/// </summary>
	public List<RewardEntry> Rewards { get; private set; }

	/// <summary>
	/// Never null; empty when the mail carries none.
	/// </summary>
	public Dictionary<string, object> CustomData { get; private set; }

	/// <summary>
	/// Reads one mail of a GET_MAIL reply: {"id", "subject", "message", "is_read", "is_claimed", "rewards": ["item:amount",
	/// ...], "custom_data": {...}}.
	/// </summary>
	public MailData(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "id", string.Empty);
		Subject = TFUtils.LoadString(dict, "subject", string.Empty);
		Message = TFUtils.LoadString(dict, "message", string.Empty);
		IsRead = TFUtils.LoadBool(dict, "is_read", false);
		IsClaimed = TFUtils.LoadBool(dict, "is_claimed", false);
		Rewards = new List<RewardEntry>();
		List<object> rewards = TFUtils.LoadList<object>(dict, "rewards");
		if (rewards != null)
		{
			foreach (object reward in rewards)
			{
				string text = reward as string;
				if (!string.IsNullOrEmpty(text))
				{
					Rewards.Add(new RewardEntry(text, null, null, -1, true));
				}
			}
		}
		CustomData = TFUtils.TryLoadDict(dict, "custom_data") ?? new Dictionary<string, object>();
	}
}
