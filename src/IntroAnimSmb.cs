/*
 * Finishes intro animation states. When normalized time reaches 0.99, it pauses the animated
 * object and turns off the intro camera through an intro controller, found in the recruit scene in
 * the front end or else taken from BattleWrestlerIntroLoader. In battle it also marks the intro
 * panel animation done, and mAnimCompleted limits that to once per entry.
 */
using UnityEngine;

public class IntroAnimSmb : StateMachineBehaviour
{
    public bool IsCutScene;
    private bool mIsInBattle;
    private bool mAnimCompleted;

    public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
        // Reused by update and exit; outside Battle the return skips resetting mAnimCompleted.
        mIsInBattle = LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle;
        if(mIsInBattle == false ) {
            return;
        }

        mAnimCompleted = false;
    }

	override public void OnStateUpdate( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
        // Find the intro controller when in the front end.
        WrestlerIntroController introController = null;
        // Outside the front end introController stays null, which picks the battle loader's
        // controller below.
        if(LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd() ) {
            introController = Singleton<WrestlerRecruitSceneLoader>.Instance.GetController().gameObject.GetComponentInChildren<WrestlerIntroController>(); 
        }

        // Cut scenes are handled outside battle too; this branch never sets mAnimCompleted, so it
        // runs on every update past 0.99.
        if (IsCutScene == true && stateInfo.normalizedTime >= 0.99 && !mAnimCompleted)
        {
			if(introController == null)
			{
				Singleton<BattleWrestlerIntroLoader>.Instance.GetController().PauseAll( animator.gameObject );
				Singleton<BattleWrestlerIntroLoader>.Instance.GetController().DisableCameraAfterIntroAnim(animator);
			}
			else
			{
				introController.PauseAll( animator.gameObject );
				introController.DisableCameraAfterIntroAnim(animator);
			}
        }

        if(mIsInBattle == false ) {
            return;
        }

        // If the intro battle is done, then allow the next animation to play.
        if (stateInfo.normalizedTime >= 0.99 && !mAnimCompleted)
        {
            // Allow the intro panel to continue if we are on the "P1 vs. P2 " panel.
            if(Singleton<IntroPanelLoader>.Instance.HasController()) {
                Singleton<IntroPanelLoader>.Instance.GetController().SetCurrentAnimationDone();
            }

			if(introController == null)
			{
				Singleton<BattleWrestlerIntroLoader>.Instance.GetController().PauseAll( animator.gameObject );
				Singleton<BattleWrestlerIntroLoader>.Instance.GetController().DisableCameraAfterIntroAnim(animator);
			}
			else
			{
				introController.PauseAll( animator.gameObject );
				introController.DisableCameraAfterIntroAnim(animator);
			}

            mAnimCompleted = true;
        }
    }

    public override void OnStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
    {
        if(mIsInBattle == false ) {
            return;
        }
    }
}
