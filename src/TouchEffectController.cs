/*
 * In single-gacha mode only, each left click or tap while the gacha camera is enabled spawns a
 * touch effect under this object at the tapped point. It also plays a wrong-tap sound when the
 * single-gacha controller exists but is not in its tapping state.
 */
using UnityEngine;

public class TouchEffectController : MonoBehaviour {

    [SerializeField] private Camera GachaCamera;
    [SerializeField] private GameObject TouchEffect;
    [SerializeField] private AudioClip GachaWrongTapSound;
    
    private float distance;
    
    void Start ()
    {
        // This camera-to-object distance becomes the z depth for ScreenToWorldPoint, so taps map
        // onto this object's plane.
        distance =  Vector3.Distance(GachaCamera.gameObject.transform.position, gameObject.transform.position);
    }

	void Update () 
	{
        if (Singleton<GachaSequenceController>.Instance.GachaMode != GACHA_MODE.GACHA_SINGLE)
            return;
            
        if (Input.GetMouseButtonDown(0) && GachaCamera.enabled) 
        {

            Vector3 screenPositionTapped = new Vector3(Input.mousePosition.x, Input.mousePosition.y, distance);
            Vector3 worldPositionTapped = GachaCamera.ScreenToWorldPoint(screenPositionTapped);

            GameObject ob = Instantiate(TouchEffect, Vector3.zero, transform.rotation) as GameObject;
            ob.transform.SetParent(transform);
            ob.transform.localPosition = worldPositionTapped;
			
			if (Singleton<OpenSingleGachaController>.HasInstance &&
				!Singleton<OpenSingleGachaController>.Instance.IsGachaTapping)
			{
				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaWrongTapSound, false);
			}
        }
	}
}
