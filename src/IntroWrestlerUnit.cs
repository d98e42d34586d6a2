/*
 * Holds the scene references for one wrestler's intro and can return the camera to the local pose
 * it had when Init ran.
 */
using UnityEngine;

[System.Serializable]
public class IntroWrestlerUnit
{
    public Camera Cam;
    public Animator CamAlignNodeAnimator;
    public Transform CamAlignNode, CamTargetAlignNode;
    public Transform WrestlerSpawnPoint;
    public PlayerState Wrestler, TagPartner;
    public GameObject WrestlerObj, TagPartnerObj;
    public GameObject RampObj, RingObj;
    public GameObject IntroPropObj, IntroLightObj;
    public Vector3 DefaultCamPos;
    public Quaternion DefaultCamRot;
    public Animator RingAnim;

    public void Reset()
    {
        Wrestler = null;
        WrestlerObj = null;
        // Init must run before this, or the camera is moved to the default-valued position and
        // rotation fields.
        Cam.transform.localPosition = DefaultCamPos;
        Cam.transform.localRotation = DefaultCamRot;
    }

    public void Init()
    {
        DefaultCamPos = Cam.transform.localPosition;
        DefaultCamRot = Cam.transform.localRotation;
    }
}
