using UnityEngine;

/// <summary>
/// The tile of one message in the faction chat: the sender with their role, the text and how long
/// ago it was sent; a help request also shows how far the faction's help has come and when it
/// runs out. The time texts are refreshed every few seconds.
/// </summary>
public class FactionMessageTileController : FactionMessageTileControllerBase
{
	/// <summary>
	/// Seconds between two refreshes of the time texts.
	/// </summary>
	private const float TIME_REFRESH_INTERVAL = 5f;

	[Header("Faction Message")]
	[SerializeField] private LORNETIAText userNameText;
	[SerializeField] private LORNETIAText roleText;
	[SerializeField] private LORNETIAText messageText;
	[SerializeField] private LORNETIAText timeAgoText;

	[Header("Help Request")]
	[SerializeField] private GameObject helpRoot;
	[SerializeField] private LORNETIAText helpProgressText;
	[SerializeField] private LORNETIAText helpExpireText;

	private float mTimeUntilRefresh;

	protected override void PopulateImpl()
	{
		SetText(userNameText, data.username);
		SetText(roleText, data.RoleInBrackets);
		SetText(messageText, data.message);
		AllianceHelpChat help = data.chatInfo as AllianceHelpChat;
		if (helpRoot != null)
		{
			helpRoot.SetActive(help != null);
		}
		if (help != null)
		{
			SetText(helpProgressText, help.ProgressCurrent + "/" + help.ProgressMax);
		}
		RefreshTimes();
	}

	protected override void UpdateImpl()
	{
		mTimeUntilRefresh -= Time.deltaTime;
		if (mTimeUntilRefresh <= 0f)
		{
			RefreshTimes();
		}
	}

	private void RefreshTimes()
	{
		mTimeUntilRefresh = TIME_REFRESH_INTERVAL;
		SetText(timeAgoText, data.timeAgo);
		AllianceHelpChat help = data.chatInfo as AllianceHelpChat;
		if (help != null)
		{
			SetText(helpExpireText, help.GetExpireTime());
		}
	}

	private static void SetText(LORNETIAText text, string value)
	{
		if (text != null)
		{
			text.text = value ?? string.Empty;
		}
	}
}
