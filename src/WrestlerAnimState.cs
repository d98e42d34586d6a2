/*
 * Drives battle and moves-preview logic from animator states, through a WrestlerAnimSmb attached
 * to each state that reacts as the state is entered, updated and exited. On enter it records
 * whether the scene is a battle or a preview, clears the interrupt flag, optionally resets or sets
 * wrestler rotations, writes the idle type parameters and optionally rescales the model by the
 * wrestler's size group using a StateScaleSetting. During the state it can force a Ground_Reset
 * trigger, and on exit it reports the end of a sequence, restores the saved scale and raises
 * TagEvent. OnStateUpdate and OnStateExit reuse the scene flags stored by the last OnStateEnter
 * that got past its layer check.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One scale choice, picked when the state's ScaleSettingParameter equals anim_target_index; size
/// group 0 uses SmallModelScale and group 2 uses LargeModelScale.
/// </summary>
[System.Serializable]
public class StateScaleSetting
{
    public int anim_target_index = 0;
    public Vector3 SmallModelScale = new Vector3(0.92f, 0.92f, 0.92f);
    public Vector3 LargeModelScale = new Vector3(1.08f, 1.08f, 1.08f);
}

public class WrestlerAnimSmb : StateMachineBehaviour {
    public idle_state_position idle_position_on_exit;
    public bool IsExitSeqence = false;
    /// <summary>
    /// Set in OnStateEnter and read by the later callbacks and by FindPlayerSize.
    /// </summary>
    private bool mIsInBattle = false;
    private bool mIsInPreview = false;
    /// <summary>
    /// Scale the model had when a custom-scale state was entered, restored on exit when
    /// ResetScaleAfterState is set.
    /// </summary>
    private Vector3 OriginalModelScale = new Vector3(1f, 1f, 1f);
    public bool UseWiderClipPlane = false;
    public bool IsActionController = false;
    public bool ResetRotations = false;
    public bool UseCustomModelScale = false;
    public string ScaleSettingParameter = string.Empty;
    public StateScaleSetting[] ScaleSettingList = new StateScaleSetting[1];
    public bool SetTagEvent = false;
    public bool ResetScaleAfterState = true;
    public bool VerifyGroundReset = false;
    public bool In_Idle = false;
    private List<bool> mImpactTriggered = new List<bool>();

    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Non-base layers with zero weight are ignored; the base layer always runs.
        if (animator.GetLayerWeight(layerIndex) == 0.0f && layerIndex != 0) { return; }
        SceneFlowManager.Scene mCurrentScene = LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene();
        UIScreen mCurrentScreen = Singleton<UIManager>.Instance.TopScreen();
        mIsInBattle = (mCurrentScene == SceneFlowManager.Scene.Battle);
        // Preview means the front end with a MovesPreviewController as the top UI screen.
        mIsInPreview = (mCurrentScene == SceneFlowManager.Scene.FrontEnd && ((mCurrentScreen as MovesPreviewController) != null));

        //Avoids extraneous battle calls when going from training to pause
        if (!mIsInBattle && !mIsInPreview)
        {
            return;
        }

        animator.SetBool("In_Idle", In_Idle);
        int Player_ID = animator.GetInteger("Player_ID");
        bool mExtraTurn = animator.GetBool("ExtraTurn");
        // Cleared on entry, so OnStateExit reports completion unless the flag is set again while
        // the state runs.
        animator.SetBool("Anim_Interrupt", false);

        if (mIsInBattle)
        {
            Singleton<WrestlerFightController>.Instance.SetAnimEventInterrupt(false);

            int Idle_Position = animator.GetInteger("Idle_Type_Position");

            // Rotations are reset only when this is not an extra turn and the idle position is 0
            // or 1.
            if (ResetRotations && !mExtraTurn)
            {
                if (Idle_Position == 0 || Idle_Position == 1)
                {
                    Singleton<WrestlerFightController>.Instance.ResetWrestlerRotationsOnTurn();
                }
            }
            if (IsActionController)
            {
                Singleton<WrestlerFightController>.Instance.SetWrestlersRotation(Player_ID);
            }

            // Called at entry, so the idle parameters change as soon as this state starts.
            ProcessPositionOnExit(animator,false);

            if (UseCustomModelScale)
            {
                int Player_Size = FindPlayerSize(animator.gameObject);
                OriginalModelScale = animator.gameObject.transform.localScale;
                // Example: with three settings whose anim_target_index values are 0, 1 and 2 and
                // the parameter at 2, Target_Index becomes 2; a parameter of 3 fails the length
                // check and keeps 0, as does a value no entry carries.
                int Target_Index = 0;
                if (ScaleSettingList.Length > 1 && ScaleSettingParameter != string.Empty)
                {
                    int Anim_Target = animator.GetInteger(ScaleSettingParameter);
                    if (Anim_Target < ScaleSettingList.Length)
                    {
                        for (int i = 0; i < ScaleSettingList.Length; i++)
                        {
                            if (ScaleSettingList[i].anim_target_index == Anim_Target)
                            {
                                Target_Index = i;
                                break;
                            }
                        }
                    }
                }    
                // Group 2 takes the large scale, group 0 the small one, and any other group the
                // unit scale.
                if (Player_Size == 2)
                {
                    animator.gameObject.transform.localScale = ScaleSettingList[Target_Index].LargeModelScale;
                }
                else if (Player_Size == 0)
                {
                    animator.gameObject.transform.localScale = ScaleSettingList[Target_Index].SmallModelScale;
                }
                else
                {
                    animator.gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                }
            }
        }
        else if (mIsInPreview)
        {
            MovesPreviewController mMPCSM = Singleton<UIManager>.Instance.TopScreen() as MovesPreviewController;
            int Idle_Position = animator.GetInteger("Idle_Type_Position");

            // Same steps as the battle branch, with rotations handled by WrestlerFightPreview
            // instead of the fight controller.
            if (ResetRotations && !mExtraTurn)
            {
                if (Idle_Position == 0 || Idle_Position == 1)
                {
                    Singleton<WrestlerFightPreview>.Instance.ResetWrestlerRotationsOnTurn();
                }
            }
            if (IsActionController)
            {
                Singleton<WrestlerFightPreview>.Instance.SetWrestlersRotation(Player_ID);
            }

            ProcessPositionOnExit(animator,false);

            if (UseCustomModelScale)
            {
                int Player_Size = FindPlayerSize(animator.gameObject);
                OriginalModelScale = animator.gameObject.transform.localScale;
                int Target_Index = 0;
                if (ScaleSettingList.Length > 1 && ScaleSettingParameter != string.Empty)
                {
                    int Anim_Target = animator.GetInteger(ScaleSettingParameter);
                    if (Anim_Target < ScaleSettingList.Length)
                    {
                        for (int i = 0; i < ScaleSettingList.Length; i++)
                        {
                            if (ScaleSettingList[i].anim_target_index == Anim_Target)
                            {
                                Target_Index = i;
                                break;
                            }
                        }
                    }
                }
                if (Player_Size == 2)
                {
                    animator.gameObject.transform.localScale = ScaleSettingList[Target_Index].LargeModelScale;
                }
                else if (Player_Size == 0)
                {
                    animator.gameObject.transform.localScale = ScaleSettingList[Target_Index].SmallModelScale;
                }
                else
                {
                    animator.gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                }
            }
        }
    }

    /// <summary>
    /// Unless set to None, writes idle_position_on_exit as both the Idle_Type float and the
    /// Idle_Type_Position integer, with two per-player corrections: standing_b becomes 0 for player
    /// 0 and standing becomes 1 for player 1.
    /// </summary>
    private void ProcessPositionOnExit(Animator animator, bool interrupt = false)
    {
        if (idle_position_on_exit != idle_state_position.None)
        {
            float idle_pos = (float)idle_position_on_exit;
            int player_index = animator.GetInteger("Player_ID");
            if (idle_position_on_exit==idle_state_position.standing_b && player_index == 0)
            {
                idle_pos = 0.0f;
            }
            if (idle_position_on_exit == idle_state_position.standing && player_index == 1)
            {
                idle_pos = 1.0f;
            }
            animator.SetFloat("Idle_Type", idle_pos);
            // The integer is cast from the float, so both parameters carry the same value.
            animator.SetInteger("Idle_Type_Position", (int)idle_pos);
        }
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!mIsInBattle && !mIsInPreview)
        {
            return;
        }
        if (VerifyGroundReset)
        {
            int Idle_Position = animator.GetInteger("Idle_Type_Position");
            int mPlayer_ID = animator.GetInteger("Player_ID");
            // With the idle position at 5, Ground_Reset fires on all wrestlers and the camera on
            // each frame it holds; in battle only player 0's animator fires it, and only while the
            // game accepts input.
            if (Idle_Position == 5)
            {
                if (mIsInBattle && Singleton<WPGame>.Instance.CanAcceptUserInput(false, false, false) && mPlayer_ID == 0)
                {
                    Singleton<WrestlerFightController>.Instance.ForceTriggerAllWrestlers("Ground_Reset");
                    Singleton<WrestlerFightCamera>.Instance.ForceCameraTrigger("Ground_Reset");
                }
                else if (mIsInPreview)
                {
                    MovesPreviewController mMPCSM = Singleton<UIManager>.Instance.TopScreen() as MovesPreviewController;
                    mMPCSM.ForceTriggerAllWrestlers("Ground_Reset");
                    Singleton<WrestlerFightCamera>.Instance.ForceCameraTrigger("Ground_Reset");
                }
            }
        }
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator.GetLayerWeight(layerIndex) == 0.0f && layerIndex != 0) { return; }
        if (!mIsInBattle && !mIsInPreview)
        {
            return;
        }
        // Sequence completion is reported only when no interrupt was flagged during the state.
        if (IsExitSeqence && !animator.GetBool("Anim_Interrupt"))
        {
            if (mIsInBattle)
            {
                Singleton<WrestlerFightController>.Instance.OnAnimSequenceCompleted();
            }
            else if (mIsInPreview)
            {
                MovesPreviewController mMPCSM = Singleton<UIManager>.Instance.TopScreen() as MovesPreviewController;
                mMPCSM.OnAnimSequenceCompleted();
            }
        }
        if (UseCustomModelScale && ResetScaleAfterState)
        {
            // Restores the scale saved by the last OnStateEnter that applied a custom scale;
            // before any such entry it is the unit scale.
            animator.gameObject.transform.localScale = OriginalModelScale;
        }
        if (SetTagEvent)
        {
            animator.SetBool("TagEvent", true);
        }
    }

    private void ResetComboFloats(Animator animator)
    {
        AnimatorControllerParameter[] parameters = animator.parameters;
        foreach (AnimatorControllerParameter param in parameters)
        {
            if (param.type == AnimatorControllerParameterType.Float)
            {
                param.defaultFloat = 0f;
            }
        }
    }
    /// <summary>
    /// Finds the wrestler whose animator owns obj and returns its player's Form.Group as an
    /// integer. Preview reads the preview screen's lists, battle the fight controller's wrestlers
    /// and the game's players; the wrestler and player lists are read at the same index, so they
    /// must share order. With no match the index stays 0, and with several matches the last one
    /// wins.
    /// </summary>
    private int FindPlayerSize(GameObject obj)
    {
        int index = 0;
        if (mIsInPreview)
        {
            int ret = 0;
            MovesPreviewController tMPCSM = Singleton<UIManager>.Instance.TopScreen() as MovesPreviewController;
            for (int i = 0; i < tMPCSM.AllWrestlers.Count; i++)
            {
                if (obj == tMPCSM.AllWrestlers[i].animator.gameObject)
                {
                    index = i;
                 }
            }
            ret = (int)tMPCSM.AllPlayers[index].Wrestler.Form.Group;
            return ret;
        }
        for (int i = 0; i < Singleton<WrestlerFightController>.Instance.AllWrestlers.Count; i++)
        {
            if (obj == Singleton<WrestlerFightController>.Instance.AllWrestlers[i].animator.gameObject)
            {
                index = i;
            }
        }
        return (int)Singleton<WPGame>.Instance.AllPlayers[index].Wrestler.Form.Group;
    }
}
