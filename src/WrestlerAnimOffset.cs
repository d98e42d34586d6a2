/*
 * Makes this model's face bones follow animation authored for a shared reference face while
 * keeping this model's own proportions. Init pairs each bone under Puppet_BN_Face in the reference
 * object with the same-named bone here, and for each pair stores the position difference and
 * relative rotation between their rest poses. LateUpdate then adds these stored offsets to the
 * animated bones every frame while Align is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class WrestlerAnimOffset : MonoBehaviour {

    /// <summary>
    /// Static, so all instances share one reference face, created by the first Init that finds it
    /// missing.
    /// </summary>
    public static GameObject FacialTargetObj;
    public GameObject TargetWrestlerPrefab;
    public Vector3 FaceBone0Pos;
    public Vector3 FaceBone1Pos;
    private bool mInitDone = false;
    private List<Transform>[] FacialBones = new List<Transform>[2]; //Index 0 is for the first set of bones (source (Animator target)), 
                                                                   //Index 1 is for the second set (destination (Animator))
    public List<Vector3> mDifList = new List<Vector3>();
    /// <summary>
    /// mDifList and mRotDifList hold one entry per bone pair, at the same index as that pair in
    /// FacialBones.
    /// </summary>
    public List<Quaternion> mRotDifList = new List<Quaternion>();
    public bool Align = true;

    private void Init()
    {
        //Load the target wrestler model
        if (TargetWrestlerPrefab == null)
        {
            TargetWrestlerPrefab = (GameObject)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource("_Face/Face_Avatar");
        } 

        if (FacialTargetObj == null)
        {
            // The reference face is parented under the battle or front-end wrestler controller,
            // depending on the scene; any other scene creates none here.
            if (LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle)
            {
                FacialTargetObj = Singleton<WrestlerFightController>.Instance.transform.InstantiateAsChild(TargetWrestlerPrefab);
            }
            else if (LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.FrontEnd)
            {
                FacialTargetObj = Singleton<FrontEndWrestlerController>.Instance.transform.InstantiateAsChild(TargetWrestlerPrefab);
            }
        }
        for (int i = 0; i < 2; i++)
        {
            FacialBones[i] = new List<Transform>();
        }

        GameObject temp = FacialTargetObj.FindInChildren("Puppet_BN_Face");
        Transform[] children = temp.GetComponentsInChildren<Transform>();
        foreach (Transform child in children)
        {
            FacialBones[0].Add(child);
            FacialBones[1].Add(null);
        }
        
        temp = this.gameObject.FindInChildren("Puppet_BN_Face");
        children = temp.GetComponentsInChildren<Transform>();
        for (int i = 0; i < FacialBones[0].Count; i++)
        {
            // A reference bone with no same-named bone here stays null, and the pair is dropped
            // from both lists below.
            Transform result = children.Find(x => x.name == FacialBones[0][i].name);
            if (result != null)
            {
                FacialBones[1][i] = result;
            }
        }
        // Runs backwards so that removing an entry does not shift indices still to be checked.
        for (int i = FacialBones[1].Count - 1; i >= 0; i--)
        {
            if (FacialBones[1][i] == null)
            {
                FacialBones[0].RemoveAt(i);
                FacialBones[1].RemoveAt(i);
            }
        }

        for (int i = 0; i < FacialBones[0].Count; i++)
        {
            Vector3 tPos = FacialBones[0][i].localPosition;
            Vector3 iPos = FacialBones[1][i].localPosition;
            // Example: a reference bone at local (0,1,0) and this model's bone at (0,1.2,0) give
            // dif (0,0.2,0).
            Vector3 dif = iPos - tPos;
            mDifList.Add(dif);

            Quaternion tRot = FacialBones[0][i].localRotation;
            Quaternion iRot = FacialBones[1][i].localRotation;
            // Rotation taking the reference's rest rotation to this bone's, so tRot * rDif equals
            // iRot.
            Quaternion rDif = Quaternion.Inverse(tRot) * iRot;
            mRotDifList.Add(rDif);
        }
        mInitDone = true;
    }

    private void Awake()
    {
        Init();
    }
    /// <summary>
    /// LateUpdate runs after the animator has written the bones this frame, so offsets land on the
    /// freshly animated pose: with the example dif, an animated (0,1.1,0) ends at (0,1.3,0).
    /// </summary>
    private void LateUpdate()
    {
        if (!mInitDone)
        {
            Init();
        }
        if (!Align)
            return;
        for (int i = 0; i < FacialBones[1].Count; i++)
        {
            Vector3 current = FacialBones[1][i].localPosition;
            current += mDifList[i];
            FacialBones[1][i].localPosition = current;

            Quaternion currentRot = FacialBones[1][i].localRotation;
            currentRot *= mRotDifList[i];
            FacialBones[1][i].localRotation = currentRot;
        }
    }
}
