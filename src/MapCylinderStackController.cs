/*
 * Runs the map cylinder screen when it is pushed or regains focus. PushRoutine reads the menu type
 * and league from the screen info, fills the cylinder through PopulateMap, shows the matching
 * bottom menu and the PVE sidebar, and reactivates the portrait container. PopulateMap turns on
 * touch spinning only once the tutorial is complete or its Fight4 block is done.
 */
using UnityEngine;
using System.Collections;

public class MapCylinderStackController : StackBaseController
{
    public override void Setup()
    {

    }

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        type = info.Get<MenuType>("MenuType");
        LeagueData league = info.Get<LeagueData>("League");
        PopulateMap(league);
        Singleton<BottomMenuController>.Instance.ShowSingleMenu(type.ToString(), false, true);
        RestoreMapPortraits();
        PVESidebarController.ShowSidebar(true, true);
        yield return null;
    }

    public void PopulateMap(LeagueData _league)
    {
        Singleton<MapCylinderController>.Instance.Populate(_league);
        bool isFTUEComplete = Singleton<TutorialController>.Instance.IsFTUEComplete();
        if (!isFTUEComplete)
        {
            // Falling back to the Fight4 block lets touch spinning unlock before the whole
            // tutorial is finished.
            isFTUEComplete = Singleton<TutorialController>.Instance.IsBlockComplete("Fight4");
        }

        Singleton<MapCylinderController>.Instance.CylinderSpinScript.useTouchInput = isFTUEComplete;
    }

    public override void OnFocus()
    {

        RestoreMapPortraits();
        // The top menu may not exist yet, so its icon is updated only when an instance is present.
        if (Singleton<TopMenuController>.HasInstance)
        {
            Singleton<TopMenuController>.Instance.UpdateTopIconSprite(MenuType.FightModal);
        }

        base.OnFocus();
    }

    public override void Back()
    {
        base.Back();
    }

    private void RestoreMapPortraits()
    {
        // Reactivates the portrait parent only when it is inactive in the hierarchy; this runs on
        // every push and every focus.
        if (!Singleton<MapCylinderController>.Instance.PortraitSpawnParent.activeInHierarchy)
        {
            Singleton<MapCylinderController>.Instance.PortraitSpawnParent.SetActive(true);
        }
    }
}
