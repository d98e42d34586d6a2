/*
 * Holds cloth simulation off briefly when an animator state is entered. On entry it disables every
 * Cloth under the animator's object and freezes rotation on rigidbodies whose name contains
 * "Joint". OnStateUpdate reverses both once delay seconds have passed. When the animator bool
 * ClothSmbFlag is set, entry clears it and skips the whole hold.
 */
using UnityEngine;

public class ClothAnimSmb : StateMachineBehaviour
{
    /// <summary>
    /// Seconds on the Time.time clock; entering at 10.0 with delay 1 restores cloth on the first
    /// update after 11.0.
    /// </summary>
    public float delay = 1;

    private GameObject mObj;
    private float mStartTimer;
    private bool mActivate;
    private Rigidbody mJointObj;

    public void ActivateClothObject(Transform parent, bool flag)
    {
        Cloth[] c_array = parent.GetComponentsInChildren<Cloth>(true);
        for (int i = 0; i < c_array.Length; i++)
        {
            c_array[i].ClearTransformMotion();
            c_array[i].enabled = flag;
        }
    }

    public void ActivateJointObject(Transform parent, bool flag)
    {
        // Unlike the cloth search, inactive children are left out here.
        Rigidbody[] r_array = parent.GetComponentsInChildren<Rigidbody>();
        for (int i = 0; i < r_array.Length; i++)
        {
            if (r_array[i].name.Contains("Joint"))
            {
                r_array[i].freezeRotation = flag;
            }
        }
    }

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        mObj = animator.gameObject;

        if (!animator.GetBool("ClothSmbFlag"))
        {
            ActivateClothObject(mObj.transform, false);
            ActivateJointObject(mObj.transform, true);
            mStartTimer = Time.time;
            mActivate = true;
        }
        else
        {
            animator.SetBool("ClothSmbFlag", false);
        }
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(mActivate && Time.time - mStartTimer > delay)
        {
            ActivateClothObject(mObj.transform, true);
            ActivateJointObject(mObj.transform, false);
            mActivate = false;
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        
    }
}
