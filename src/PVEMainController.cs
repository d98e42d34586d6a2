/*
 * Builds the PVE menu's list of league tiles from the league database. Tutorial and limited-time
 * leagues are gated, and leagues with no quests get no tile. Populate first hides every existing
 * tile. It then walks each league, reusing a tile from LeagueTileObjects by league ID or creating
 * one under TileGrid, so that list and the grid's children stay in step. Limited-time leagues that
 * qualify are ordered by availability and moved to the top of the grid. MenuShowFunc rebuilds the
 * list when the menu opens, and MenuHideFunc closes tile maps and the quest and reward info panels
 * when it hides.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Linq;

public class PVEMainController : Singleton<PVEMainController>
{
    public UITweenController ShowMainTween;
    public UITweenController HideMainTween;

    public VerticalLayoutGroup TileGrid;
    public List<PVELeagueTileScript> LeagueTileObjects;
    public ScrollRect LeagueTileParentScrollRect;

    public GameObject PVEEventTilePrefab;

    /// <summary>
    /// Linear search of LeagueTileObjects by league ID; returns null when no tile has been built
    /// for that ID.
    /// </summary>
    public PVELeagueTileScript GetLeagueTileObject(string _id)
    {
        foreach (PVELeagueTileScript script in LeagueTileObjects)
        {
            if (script.League.ID == _id)
            {
                return script;
            }
        }

        return null;
    }

    public void Populate()
    {
        LeagueData mainLeague = LeagueDataManager.Instance.GetData("League_NXT");

        // Once the first-time tutorial is done, the main league is added to the unlocked list; the
        // Contains check keeps repeated opens from adding it twice.
        if(mainLeague != null && TutorialController.Instance.IsFTUEComplete())
        {
            if (PlayerInfoScript.Instance.SaveData.PVEProgressionData.UnlockedLeagueList.Contains(mainLeague.ID) == false)
            {
                PlayerInfoScript.Instance.SaveData.PVEProgressionData.UnlockedLeagueList.Add(mainLeague.ID);
            }
        }

        // Scrolling stays off while the first-time tutorial is still running.
        LeagueTileParentScrollRect.enabled = TutorialController.Instance.IsFTUEComplete();

        //Reset grid status conditions
        foreach (PVELeagueTileScript tile in LeagueTileObjects)
        {
            tile.gameObject.SetActive(false);
        }

        bool firstTimeEventUnlock = TutorialController.Instance.IsFTUEComplete();

        List<PVELeagueTileScript> limitedTimeTiles = new List<PVELeagueTileScript>();

        foreach (LeagueData league in LeagueDataManager.Instance.GetDatabase())
        {
            // After the tutorial step named here but before the tutorial is complete, the tutorial
            // league is skipped and its tile destroyed. The tile is also removed from
            // LeagueTileObjects so later lookups never reach a destroyed object.
            if (TutorialController.Instance.IsFTUEComplete() == false && TutorialController.Instance.IsTutorialComplete("Backstage4_Statement2") == true)
            {
                if (league.ID == "League_FTUE")
                {
                    PVELeagueTileScript shak = LeagueTileObjects.Find(m => m.League.ID == "League_FTUE");
                    if (shak != null)
                    {
                        LeagueTileObjects.Remove(shak);
                        Destroy(shak.gameObject);
                    }
                    continue;
                }
            }

            if(league.LimitedTimeLeague == true)
            {
                // A limited-time league that is neither previewing nor running loses its tile
                // entirely instead of just staying hidden.
                if (league.PreviewActive == false && league.Active == false)
                {
                    PVELeagueTileScript shak = LeagueTileObjects.Find(m => m.League.ID == league.ID);
                    if (shak != null)
                    {
                        LeagueTileObjects.Remove(shak);
                        Destroy(shak.gameObject);
                    }

                    continue;
                }

                //fill empty daily quest data
                if (league.LimitedTimeLeague == true && (league.PreviewActive == true || league.Active == true) && league.Quests.Count <= 0 && league.DailyLeague == true)
                {
                    // Daily leagues get their quest list built from DailyQuestIDs the first time
                    // they are shown. IDs with no quest data are skipped, and each quest is linked
                    // back to its league. Once Quests is non-empty, later calls skip this step.
                    for(int i = 0; i < league.DailyQuestIDs.Length; i++)
                    {
                        QuestData questData = QuestDataManager.Instance.GetData(league.DailyQuestIDs[i]);
                        if(questData != null)
                        {
                            questData.League = league;
                            league.Quests.Add(questData);
                        }
                    }
                }
            }

            // Leagues without quests get no tile, and a tile left from an earlier call stays
            // inactive after the reset loop above.
            if (league.Quests.Count > 0)
            {
                PVELeagueTileScript shak = LeagueTileObjects.Find(m => m.League.ID == league.ID);

                if (shak == null)
                {
                    GameObject tileObject = TileGrid.transform.InstantiateAsChild(PVEEventTilePrefab);
                    shak = tileObject.GetComponent<PVELeagueTileScript>();
                    shak.Populate(league);
                    LeagueTileObjects.Add(shak);
                    shak.gameObject.SetActive(true);
                }
                else
                {
                    shak.Populate(league);
                    shak.gameObject.SetActive(true);
                }

                // Tiles are collected for ordering only once the tutorial is done and the player
                // rank reaches the special PVE unlock level; otherwise tiles keep database order.
                if (firstTimeEventUnlock == true && PlayerInfoScript.Instance.SaveData.PlayerData.GetPlayerRank() >= MiscParams.SpecialPVEUnlockPlayerLevel && league.LimitedTimeLeague == true)
                {
                    if(league.PreviewActive == true || league.Active == true)
                        limitedTimeTiles.Add(shak);
                }
            }
        }

        PVELeagueTileScript[] limitedEventTilesArray = limitedTimeTiles.ToArray();

        // Pairwise exchange sort in ascending order of the availability value: after the inner
        // loop for position i, the smallest remaining value sits at i.
        for (int i = 0; i < limitedEventTilesArray.Length - 1; i++)
        {
            for (int j = i + 1; j < limitedEventTilesArray.Length; j++)
            {
                LeagueData leagueI = limitedEventTilesArray[i].League;
                LeagueData leagueJ = limitedEventTilesArray[j].League;

                uint compareI = leagueI.CheckLeagueAvailability();
                uint compareJ = leagueJ.CheckLeagueAvailability();

                //sort leagues that havent started yet behind the active ones
                if (leagueI.Active == false)
                {
                    // A fixed offset pushes preview-only leagues after running ones. For example,
                    // a running league at 100 and a preview league at 50 compare as 100 and 50 +
                    // 15552000, so the running league comes first.
                    compareI += 15552000;
                }

                if (leagueJ.Active == false)
                {
                    compareJ += 15552000;
                }

                if (compareJ < compareI)
                {
                    PVELeagueTileScript temp = limitedEventTilesArray[i];
                    limitedEventTilesArray[i] = limitedEventTilesArray[j];
                    limitedEventTilesArray[j] = temp;
                }
            }
        }

        // Sibling indices 0, 1, 2 and so on put the sorted limited-time tiles ahead of every other
        // tile in the vertical layout.
        int sortedIndex = 0;
        foreach (PVELeagueTileScript obj in limitedEventTilesArray)
        {
            obj.gameObject.transform.SetSiblingIndex(sortedIndex++);
        }
    }

    void ResetGrid()
    {
        TileGrid.transform.DestroyAllChildren();
    }

    /// <summary>
    /// Walks TileGrid's children directly rather than LeagueTileObjects and returns the tile's open
    /// button, or null when no child has that league ID.
    /// </summary>
    public GameObject GetLeagueObject(string leagueId)
    {
        for (int i = 0; i < TileGrid.transform.childCount; i++)
        {
            PVELeagueTileScript script = TileGrid.transform.GetChild(i).GetComponent<PVELeagueTileScript>();

            if (script.League.ID == leagueId)
            {
                return script.OpenLeagueButton.gameObject;
            }
        }

        return null;
    }

    public PVELeagueTileScript CurrentlyOpenedTile;
    public static PVELeagueTileScript LastOpenedTile = null;

    public void MenuShowFunc()
    {
        Populate();        
    }

    public void OnClickBack()
    {
    }

    public void MenuHideFunc()
    {
        // GetComponentsInChildren without includeInactive finds only tiles on active objects, so
        // only visible tiles get HideMap.
        PVELeagueTileScript[] components = TileGrid.GetComponentsInChildren<PVELeagueTileScript>();

        foreach(PVELeagueTileScript tile in components)
        {
            tile.HideMap();
        }

        // If a tile is recorded as open, its own click handler is invoked during hide.
        if(CurrentlyOpenedTile != null)
            CurrentlyOpenedTile.OnLeagueTileClicked();

        PVEQuestInfoTileScript.Instance.CloseEventInfo();

        PVERewardInfoController.Instance.CloseEventInfo();
    }
}
