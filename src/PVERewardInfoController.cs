/*
 * Shows the looted entries of one map reward in a tweened panel, one tile per entry.
 * mInfoWindowActive and Reward record what is on screen. Asking for the same reward while the
 * panel is open does nothing. A different reward closes the panel, waits for the hide tween and
 * builds the new one. The hide tween's callback clears both fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PVERewardInfoController : Singleton<PVERewardInfoController>
{
    public UITweenController            ShowTween;
    public UITweenController            HideTween;
    public GameObject                   GridRoot;

    public bool                         mInfoWindowActive = false;

    [SerializeField]
    private GameObject                  mRewardTilePrefab;

    private List<RewardTileScript>[]    mLootRewardLists;

    public static int LOOT_LIST_COUNT = 3;

    public MapRewardData                Reward { get; set; }

    // Use this for initialization
    void Start()
    {
    }

    private void TweenCallback()
    {
        mInfoWindowActive = false;
        Reward = null;
    }

    public void CloseEventInfo()
    {
        if (mInfoWindowActive == true)
        {
            HideTween.PlayWithCallback(TweenCallback);
        }
    }

    private IEnumerator CloseWindowAndReopen(MapRewardData _reward)
    {
        CloseEventInfo();
        // Polls once per frame until the hide tween finishes, so the rebuild does not cut off the
        // closing animation.
        while (HideTween.AnyTweenPlaying())
            yield return null;
        PopulatePVEPrep(_reward);
    }

    public void PopulatePVEPrep(MapRewardData _reward)
    {
        if(mInfoWindowActive == true)
        {
            if (_reward != Reward)
            {
                //show a different tile
                StartCoroutine(CloseWindowAndReopen(_reward));
            }
            return;
        }

        ShowTween.Play();
        mInfoWindowActive = true;        
        Reward = _reward;
        
        // Old tiles are destroyed first so entries from the previous reward do not pile up.
        GridRoot.transform.DestroyAllChildren();

        foreach (RewardEntry itemEntry in Reward.RewardLooted)
        {
            GameObject tempEntry = GridRoot.transform.InstantiateAsChild(mRewardTilePrefab);

            RewardTileScript currentData = tempEntry.GetComponent<RewardTileScript>();

            currentData.Populate(itemEntry);

            // The amount is shown with a plus sign, for example "+ 25" for an entry of 25.
            currentData.SetAmountText(string.Format("+ {0}", itemEntry.Amount));
            currentData.SetRewardNameText(itemEntry.ItemRewarded.GetItemName());
            currentData.TileMode = RewardTileMode.Looted;

            currentData.gameObject.transform.SetParent(GridRoot.transform, true);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
