/**
 * GotoFrontEnd
 * 
 * Typically, we don't want to cross the streams. But for transitioning from the battle scene to the front-end,
 * the entire battle scene is destroyed, so we load the world-map from inside here.
 * 
 * This implementation needs to be often checked against StartUpSceneController transitions to ensure consistency.
 */

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Single-use runner that survives the battle scene unload, drives the front end to a return
/// screen, then destroys itself.
/// </summary>
public class GotoFrontEnd : MonoBehaviour {
    public const float populatedWaitDelay = 3f; //When starting the front end make sure the pages are populated before fading off the black/progress bar.


    private static GotoFrontEnd mInstance = null;

    /// <summary>
    /// Step order matters: fade to black, load the front end, lock input, wait for menus, jump,
    /// then unlock.
    /// </summary>
    private IEnumerator DoToUIScreen(SceneFlowManager.ReturnLocation returnLoc) {
        bool _isFading = true;
        // Face To the Black Fade so we can get past the FTUE
        Singleton<ScreenFadeController>.Instance.ShowBlackFade(() =>
        {
            _isFading = false;    
        });

        while (_isFading) {
            yield return null;
        }

        // load anything, since from the battle they're all unloaded
        LORNETIASingleton<SceneFlowManager>.Instance.LoadFrontEndScene();

        // wait until SingletonInitializer and MainMenuController are ready before updating the screen
        while (!Singleton<LoadingScreenController>.HasInstance) {
            yield return null;
        }
        // there is a time at the start of the load where these objects are transitioning; block input until everything is ready
        Singleton<LoadingScreenController>.Instance.SetLock(true);

        // LoadingScreenController can exist before MainMenuController, so each one is awaited
        // separately.
        while (!Singleton<MainMenuController>.HasInstance) {
            yield return null;
        }

        // Make sure the Front End is populated before fading off the black/progress bar.
        float currentTimer = 0f;
        // Gives up after populatedWaitDelay seconds, so an unpopulated menu can still be shown
        // rather than hanging.
        while (!Singleton<MainMenuController>.Instance.isPopulated && currentTimer < populatedWaitDelay) {
            currentTimer += Time.deltaTime;
            yield return null;
        }


        //Do NOT jump to prep screen if we're disconnected!
        if (Singleton<ICDisconnectIndicator>.Instance.IsShowing()) {
            // NotSet matches no case below, so no deep link is started and the player stays on the
            // default screen.
            returnLoc = SceneFlowManager.ReturnLocation.NotSet;
        }

        switch (returnLoc) {
            case SceneFlowManager.ReturnLocation.FightCardHub:
                UserProgressionData data = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
                string lastActiveQuestId = data.LastActiveQuest;
                QuestDataManager questDataManager = QuestDataManager.Instance;

                // grab the QuestData so we know what league to jump into
                QuestData questData = questDataManager.GetDataWithDifficulty(lastActiveQuestId, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
                // Quest lookup uses the player's current difficulty, so the league comes from that
                // difficulty's data.
                Singleton<DeepLinkManager>.Instance.JumpToPvELeague(questData.League, lastActiveQuestId);
                LORNETIASingleton<SceneFlowManager>.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.FightCardHub);
                Singleton<DeepLinkManager>.Instance.StartDeepLinkJump();
                break;
            case SceneFlowManager.ReturnLocation.Pvp:
                Singleton<DeepLinkManager>.Instance.JumpToPvPTournament();
                Singleton<DeepLinkManager>.Instance.StartDeepLinkJump();
                break;
            case SceneFlowManager.ReturnLocation.PvpPreMatch:
                Singleton<DeepLinkManager>.Instance.JumpToPvPTournament();
                LORNETIASingleton<SceneFlowManager>.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.PvpPreMatch);
                Singleton<DeepLinkManager>.Instance.StartDeepLinkJump();
                break;
            case SceneFlowManager.ReturnLocation.FactionFeud:
                LORNETIASingleton<SceneFlowManager>.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.FactionFeud);
                Singleton<DeepLinkManager>.Instance.StartDeepLinkJump();
                break;
            case SceneFlowManager.ReturnLocation.FactionFeudPrep:
                LORNETIASingleton<SceneFlowManager>.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.FactionFeudPrep);
                Singleton<DeepLinkManager>.Instance.StartDeepLinkJump();
                break;
        }

        // Input stays locked until the deep link finishes; a jump that never ends keeps it locked.
        while (Singleton<DeepLinkManager>.Instance.JumpActive) {
            yield return null;
        }

        // Checked again because the loading screen may have gone away during the jump.
        if (Singleton<LoadingScreenController>.HasInstance) {
            Singleton<LoadingScreenController>.Instance.SetLock(false);
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Call this to front-end after unloading all the scenes (typically from the end of the battle scene)
    /// </summary>
    static public void To(SceneFlowManager.ReturnLocation returnLoc) {
        // A second call while a transition is running is ignored, including its return location.
        if (mInstance == null) {
            mInstance = (new GameObject("_GotoFrontEnd")).AddComponent<GotoFrontEnd>();
            mInstance.StartCoroutine(mInstance.DoToUIScreen(returnLoc));
        }
    }

    void Awake() {
        Object.DontDestroyOnLoad(this.gameObject);
    }
}
