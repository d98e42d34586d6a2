/*
 * Builds the gacha machine list: Populate clears the grid, orders the current gacha events by the
 * chapter and subchapter they unlock at, and creates one tile per event, limited-time events
 * first. Limited-time tiles are left out until the tutorial block Fire1 is complete, and such
 * events can also set the event background. mGachaTile keeps the built tiles so GetGachaGameObject
 * can find one by gacha id. MenuShowFunc rebuilds the whole list each time it runs.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class GachaMainController : Singleton<GachaMainController>
{
    public UITweenController HideTween;
    public UITweenController ShowTween;

    public GameObject GachaTilePrefab;

    public ScrollRect GachaTileParentScrollRect;
    public VerticalLayoutGroup TileGrid;
    private GachaTileScript[] mGachaTile;
    
    public GachaTileScript CurrentlyOpenedTile;

    /// <summary>
    /// Static, so the value is shared by every instance and outlives any one of them.
    /// </summary>
    public static GachaTileScript LastOpenedTile;

    public AudioClip ClaimButtonSound;
	[SerializeField]
	private Image mEventBackground;

    /// <summary>
    /// Returns the first tile whose gacha id matches, or null if none does or Populate has not run.
    /// With the lower-case flag only the tile's id is lowercased, so _id is compared exactly as
    /// passed.
    /// </summary>
    public GameObject GetGachaGameObject(string _id, bool _check_with_all_lower_case = false)
    {
        if (mGachaTile != null)
        {
            for (int i = 0; i < mGachaTile.Length; ++i)
            {
                if (mGachaTile[i] == null)
                {
                    continue;
                }
                string gacha_id = mGachaTile[i].GetGachaID();
                if (!_check_with_all_lower_case)
                {
                    if (gacha_id == _id)
                    {
                        return (mGachaTile[i].gameObject);
                    }
                }
                else
                {
                    gacha_id = gacha_id.ToLower();
                    if (gacha_id == _id)
                    {
                        return (mGachaTile[i].gameObject);
                    }
                }
            }
        }
        return (null);
    }

    public void Populate()
	{
		// The scroll view stays hidden while tiles are rebuilt and is shown again at the end.
		GachaTileParentScrollRect.gameObject.SetActive(false);
		
		ResetGrid();
		
		List<GachaEventStatus> all_events = GachaEventDataManager.Instance.GetCurrentEvents();

		List<GachaEventStatus> non_limited_time_events = new List<GachaEventStatus>();
		List<GachaEventStatus> instantiate_first = new List<GachaEventStatus>();


        // Insertion sort by AvailableFromChapter, then AvailableFromSubChapter; strict less-than
        // keeps equal events in arrival order. Example: (2,1), (1,3), (2,1) becomes (1,3), (2,1),
        // (2,1).
        List<GachaEventStatus> sorted = new List<GachaEventStatus>();
        foreach (GachaEventStatus stat in all_events)
        {
            bool placed = false;
            foreach (GachaEventStatus sortedStat in sorted)
            {
                if (stat.Machine.AvailableFromChapter < sortedStat.Machine.AvailableFromChapter ||
                    (stat.Machine.AvailableFromChapter == sortedStat.Machine.AvailableFromChapter &&
                    stat.Machine.AvailableFromSubChapter < sortedStat.Machine.AvailableFromSubChapter))
                {
                    sorted.Insert(sorted.IndexOf(sortedStat), stat);
                    placed = true;
                    break;
                }
            }

            if (!placed)
            {
                sorted.Add(stat);
            }
        }

        foreach (GachaEventStatus status in sorted)
        {
            if (status.LimitedTimeGacha)
            {
                instantiate_first.Add(status);
				
				//mechanism for backgroundTexture path
				string event_chained_background_texture = status.Event.EventBackgroundTexture;
				if (!string.IsNullOrEmpty(event_chained_background_texture))
				{
					// Each limited-time event with a loadable background sets it, so the last such
					// event in sorted order wins.
					Sprite spriteFromEvent = (Sprite)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(event_chained_background_texture, typeof(Sprite), null, null);
					if (spriteFromEvent != null)
					{
						mEventBackground.sprite = spriteFromEvent;
					}
				}
			}
			else
            {
                non_limited_time_events.Add(status);
            }
        }


        // Example: 3 regular and 2 limited-time events give 3 tiles before Fire1 is complete and 5
        // after, with the limited ones at the top.
        bool isFirstTime = !TutorialController.Instance.IsBlockComplete("Fire1");

        int maxNumTile = 0;
        if (isFirstTime)
        {
            maxNumTile = non_limited_time_events.Count;
        }
        else
        {
            maxNumTile = non_limited_time_events.Count + instantiate_first.Count;
        }

        mGachaTile = new GachaTileScript[maxNumTile];

        int index = 0;

        if (!isFirstTime)
        {
            for (int i=0; i< instantiate_first.Count; i++)
            {
                GameObject gameObj = TileGrid.transform.InstantiateAsChild(GachaTilePrefab);

                mGachaTile[index] = gameObj.GetComponent<GachaTileScript>();
                mGachaTile[index].Populate(instantiate_first[i]);
                index = index + 1;
            }
        }

        for (int i = 0; i < non_limited_time_events.Count; i++)
        {
            GameObject gameObj = TileGrid.transform.InstantiateAsChild(GachaTilePrefab);

            mGachaTile[index] = gameObj.GetComponent<GachaTileScript>();
            mGachaTile[index].Populate(non_limited_time_events[i]);
            index = index + 1;
        }

        // Scrolling is enabled only once the FTUE is complete.
        GachaTileParentScrollRect.enabled = TutorialController.Instance.IsFTUEComplete();

		GachaTileParentScrollRect.gameObject.SetActive(true);


        // The first tile's script starts only with at least two tiles and no deep link jump in
        // progress.
        if (!DeepLinkManager.Instance.JumpActive && mGachaTile.Length > 1 && mGachaTile[0] != null)
        {
            mGachaTile[0].StartTileEnsureScript();
        }
	}
    
    private void ResetGrid()
    {
        TileGrid.transform.DestroyAllChildren();
    }
    
    public void MenuShowFunc()
    {
        Populate();
    }
}
