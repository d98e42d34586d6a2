/*
 * Scales the animated object uniformly from the Animator float Wrestler_Scale while a state runs,
 * and restores the earlier scale on exit.
 */
using UnityEngine;

public class ScaleAnimSmb : StateMachineBehaviour
{
    public bool UseXMLData = true;
    public bool ResetScaleAfterState = true;
    public bool RestrictToFrontEnd = true;
    
    Vector3 OriginalModelScale = new Vector3(1.0f, 1.0f, 1.0f);
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {        
        // The scale is captured before the front-end check, so the reset on exit restores the
        // right value even when entry skipped scaling.
        OriginalModelScale = animator.gameObject.transform.localScale;

        bool isFrontEnd = LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.FrontEnd;
        if (RestrictToFrontEnd && isFrontEnd == false)
        {
            return;
        }

        if (UseXMLData)
        {
            float newScale = animator.GetFloat("Wrestler_Scale");
            // A Wrestler_Scale of 1.2 gives a local scale of (1.2, 1.2, 1.2).
            animator.gameObject.transform.localScale = new Vector3(newScale, newScale, newScale);
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {}

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (ResetScaleAfterState)
        {
            animator.gameObject.transform.localScale = OriginalModelScale;
        }
    }
}
