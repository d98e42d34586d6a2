/*
 * Ticks one loot drop slot when the first team's displayed gem count reaches that slot's
 * threshold. The counter assigns the slot index through Init, and Update rereads the thresholds
 * from MiscParams every frame. The check tween plays only on a change from unticked to ticked.
 */
using UnityEngine;

public class LootGemIcon : MonoBehaviour
{
    public UnityEngine.UI.Image background;
    public UnityEngine.UI.Image check;
    public UITweenController checkTween;

    int lootIndex;
    /// <summary>
    /// -1 matches neither computed state, so the first valid frame always records the state and
    /// plays the tween if the slot is already met.
    /// </summary>
    int isChecked = -1;
    /// <summary>
    /// Refilled every frame, so changes to MiscParams take effect without a new Init.
    /// </summary>
    int[] req = new int[3];

    // Use this for initialization
    public void Init(int idx)
    {
        lootIndex = idx;

        if (check != null)
        {
            check.gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (WPGame.Instance == null || WPGame.Instance.Teams == null || WPGame.Instance.Teams.Length < 1 || WPGame.Instance.Teams[0] == null)
        {
            return;
        }

        req[0] = MiscParams.OneLootDropReq;
        req[1] = MiscParams.TwoLootDropReq;
        req[2] = MiscParams.ThreeLootDropReq;


        int displayedLootGemCount = (int)WPGame.Instance.Teams[0].displayedLootGemCount;
        int i = lootIndex;
        // Icons whose index is 3 or more are never updated.
        if (i >= 0 && i < req.Length)
        {
            // This reads the displayed count rather than the raw count the counter label uses.
            int newIsChecked = (req[i] > 0 && displayedLootGemCount >= req[i]) ? 1 : 0;
            if (newIsChecked != isChecked)
            {
                isChecked = newIsChecked;
                if (isChecked == 1 && checkTween != null)
                {
                    checkTween.Play();
                }
            }
        }
    }
}
