/*
 * Each call to HideBattleHudForCapture flips every listed object between hidden and shown.
 */
using UnityEngine;

public class DebugHideUIForBattle : MonoBehaviour
{
    [Header("--- Cymetec Wants Them Hidden For Capture --- ")]
    public GameObject[] DebugHideObjects;

    private bool isHiding;
    private bool debugStatus;

    public void HideBattleHudForCapture()
    {
        foreach (GameObject hideObject in DebugHideObjects)
        {
            // isHiding starts false, so the first call deactivates the objects and the second
            // reactivates them.
            hideObject.SetActive(isHiding);
        }

        isHiding = !isHiding;
    }

    void Update()
    {
    }
}
