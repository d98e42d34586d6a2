/*
 * Animator state behaviour that sets the gacha controller's IsGachaSpinning flag on entering its
 * state and clears it on leaving.
 */
using UnityEngine;

public class GachaBoxSmb : StateMachineBehaviour {

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        Singleton<GachaSequenceController>.Instance.IsGachaSpinning = true;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        Singleton<GachaSequenceController>.Instance.IsGachaSpinning = false;
    }
}
