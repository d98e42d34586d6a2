/*
 * Sets the attached camera's viewport to a fixed inset region when the shared
 * SetCanvasBounds.isIPhoneX flag is set, and to full screen otherwise.
 */
using UnityEngine;

public class iPhoneXCameraViewPort : MonoBehaviour {
    float lastScreenHeight = 0;

    public iPhoneXCameraViewPort() {

    }

    public bool IsQuickDetectiPhoneX() {
        // Multiplying by 1f forces float division, so 500/1100 ≈ 0.45 returns true.
        if ((Screen.width * 1f) / (Screen.height * 1f) < 0.48f) {
            return true;
        } else {
            return false;
        }
    }

    Rect GetSafeArea() {
        float pointY = 0f;

        float positionY = 0.04f;
        float pointHeight = 1f;
        float heightY = 0.91f;

        // Rect takes x, y, width, height in viewport fractions, leaving 4% uncovered at the bottom
        // and 5% at the top.
        Rect result = new Rect(pointY, positionY, pointHeight, heightY);
        return result;
    }

    void Awake() {
        GetComponent<Camera>().rect = new Rect(0, 0, 1, 1);
    }

    void ChangeViewPort() {
        if (!SetCanvasBounds.isIPhoneX) {
            GetComponent<Camera>().rect = new Rect(0, 0, 1, 1);
            return;
        }

        Rect safeArea = GetSafeArea();
        Camera cameraUI = GetComponent<Camera>();
        if (cameraUI != null) {
            cameraUI.rect = safeArea;
        }

        lastScreenHeight = Screen.height;
    }

}
