/// <summary>
/// The prompt shown to a player without a faction where a faction is needed (the faction tab of
/// the leaderboards): it invites the player to join one, and its yes button opens the faction
/// menu. One prompt is up at a time.
/// </summary>
public static class AllianceJoinPromptController
{
	private static SimplePopupController.PopupData s_Popup;

	/// <summary>
	/// Shows the prompt, unless it is up already.
	/// </summary>
	public static void Open()
	{
		if (s_Popup != null)
		{
			return;
		}
		s_Popup = Singleton<SimplePopupController>.Instance.ShowPrompt(
			LORNETIALocalization.Get("!!ALLIANCE_JOIN_PROMPT_TITLE"),
			LORNETIALocalization.Get("!!ALLIANCE_JOIN_PROMPT_MESSAGE"),
			OnJoinClicked, OnDismissed, null, null, SimplePopupController.PopupPriority.Normal, true, OnDismissed);
	}

	/// <summary>
	/// Takes the prompt away without running its buttons (when the screen that opened it closes).
	/// A prompt in the middle of its show or hide animation stays, to be answered by the player.
	/// </summary>
	public static void Close()
	{
		if (s_Popup == null || !Singleton<SimplePopupController>.HasInstance)
		{
			s_Popup = null;
			return;
		}
		if (Singleton<SimplePopupController>.Instance.RemovePopup(s_Popup))
		{
			s_Popup = null;
		}
	}

	private static void OnJoinClicked()
	{
		s_Popup = null;
		Singleton<BottomMenuController>.Instance.OnClickButton(MenuType.Alliance);
	}

	private static void OnDismissed()
	{
		s_Popup = null;
	}
}
