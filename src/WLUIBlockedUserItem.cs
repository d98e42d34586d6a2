/*
 * List entry for a blocked user. A click asks for confirmation, and on confirm the user is
 * unblocked, the save data is written and any open chat is told.
 */
using UnityEngine;
using UnityEngine.UI;

public class WLUIBlockedUserItem : MonoBehaviour
{
    public Text Name;

    public string UUID { get; set; }

    /// <summary>
    /// Runs only as the prompt's confirm callback. UUID must already be set by whoever built the
    /// entry.
    /// </summary>
    private void OnUnblockUser()
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UnblockUser(this.UUID);
        Singleton<PlayerInfoScript>.Instance.SaveWP(null);
        // The chat controller is notified only when one exists.
        if (WLUIChatController.Instance)
        {
            WLUIChatController.Instance.OnUnblockedPlayer(this.UUID);
        }
    }

    public void OnClicked()
    {
        Singleton<SimplePopupController>.Instance.ShowPrompt(KFFLocalization.Get("!!USER_BLOCK_UNBLOCK_PROMPT_TITLE"), 
                                                             string.Format(KFFLocalization.Get("!!USER_BLOCK_UNBLOCK_PROMPT_MESSAGE"),this.Name.text), 
                                                             OnUnblockUser, null, SimplePopupController.PopupPriority.Normal);
    }
}
