/*
 * Builds a debug overlay at runtime, on demand. A coroutine polls every five seconds for a
 * four-finger touch or the D key, then fills the GameObject's `Canvas` with a dark panel holding
 * info text and three buttons. `AddText` stacks lines by advancing the shared `yPosition`, and the
 * buttons are then placed on the next free row. Each button passes its GameObject name to
 * `OnBtnTrigger`. That method either tears the UI down and restarts polling, throws a C#
 * exception, triggers a native crash through `ErrorReporterManager`, or schedules a local
 * notification. `canvas` being null is the closed state the polling loop waits on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace Cymetec
{
    public class SPDebugMenu : MonoBehaviour
    {
        /// <summary>
        /// These names serve both as the button GameObject names and as the case labels in
        /// `OnBtnTrigger`, so each pair must match exactly.
        /// </summary>
        const string BTN_CLOSE = "CloseBtn";
        const string BTN_UNITY_CRASH = "UnityCrash";
        const string BTN_NATIVE_CRASH = "NativeCrash";
        const string BTN_LOCAL_NOTIF = "LocalNotif";

        /// <summary>
        /// Null while the menu is closed; the polling coroutine runs only while it is null.
        /// </summary>
        private Canvas canvas;
        /// <summary>
        /// Next free top inset inside the panel, in pixels; `AddText` advances it by 30 and closing
        /// the menu resets it to 10.
        /// </summary>
        private int yPosition = 10;

        /* METHODS -------------------------------------------------- */

        /*
            Debug menu will be activated if user touches screen with 4 fingers
        */
        private System.Collections.IEnumerator checkInputTriggerRoutine() {
            // A trigger is only noticed if it is present at the moment of a check, which happens
            // once every five seconds. Once `CreateUI` sets `canvas`, the loop condition fails and
            // the coroutine ends.
            while (canvas == null) {
                if (Input.touchCount == 4 || Input.GetKey(KeyCode.D)) {
                    StopCoroutine(checkInputTriggerRoutine());
                    CreateUI();
                } else {
                    yield return new WaitForSeconds(5.0f);
                }
            }
        }

        void Start() {
            // Set the GameObject's layer to UI.
            gameObject.layer = LayerMask.NameToLayer("UI");

            StartCoroutine(checkInputTriggerRoutine());
        }

        private void CreateUI() {
            // The `Canvas` is fetched, not added, so a `Canvas` must already be on this GameObject
            // before the menu opens.
            canvas = gameObject.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;

            GameObject panel = CreatePanel();

            // After the three text lines, `yPosition` is 10 + 3 × 30 = 100, so all three action
            // buttons share the row at top inset 100.
            AddText("HeadingText", "Cymetec SDK Debug Menu", panel, true);
            AddText("VersionText", "Version: 2.11.1", panel);
            AddText("DeviceTokenText", "Device token: " + CymetecPlatform.Instance.DeviceToken, panel);

            RectTransform closeBtn = AddButton(BTN_CLOSE, "X", panel, btnWidth: 50, btnHeight: 50, backgroundColor: new Color32(0x00, 0x44, 0x11, 0xFF), fontSize: 30);
            // The close button is pinned to the panel's top-right corner with a 5 px inset.
            closeBtn.anchorMax = new Vector2(1, 1);
            closeBtn.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 5, 50);
            closeBtn.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 5, 50);

            RectTransform unityCrash = AddButton(BTN_UNITY_CRASH, "Force C# Exception", panel, btnWidth: 200, btnHeight: 50, backgroundColor: new Color32(0x3F, 0x24, 0x00, 0xFF));
            unityCrash.anchorMin = new Vector2(0, 1);
            unityCrash.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, yPosition, 50);
            // Left insets of 10, 220 and 430 with 200 px widths leave a 10 px gap between buttons.
            unityCrash.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 10, 200);

            RectTransform nativeCrash = AddButton(BTN_NATIVE_CRASH, "Force Native Crash", panel, btnWidth: 200, btnHeight: 50, backgroundColor: new Color32(0x44, 0x00, 0x00, 0xFF));
            nativeCrash.anchorMin = new Vector2(0, 1);
            nativeCrash.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, yPosition, 50);
            nativeCrash.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 220, 200);

            RectTransform localNotif = AddButton(BTN_LOCAL_NOTIF, "Schedule Local notif", panel, btnWidth: 200, btnHeight: 50, backgroundColor: new Color32(0x0A, 0x0A, 0x3C, 0xFF));
            localNotif.anchorMin = new Vector2(0, 1);
            localNotif.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, yPosition, 50);
            localNotif.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 430, 200);
        }

        private GameObject CreatePanel() {
            // The panel is parented to this GameObject, so the close handler can destroy it by
            // iterating this transform's children.
            GameObject panel = new GameObject("Panel", typeof(RectTransform), typeof(Image));
            panel.transform.SetParent(transform);
            panel.layer = LayerMask.NameToLayer("UI");

            Image panelImage = panel.GetComponent<Image>();
            panelImage.color = new Color(0, 0, 0, 0.9f);

            RectTransform panelRectTransform = panel.GetComponent<RectTransform>();
            panelRectTransform.anchorMin = new Vector2(0, 1);
            panelRectTransform.anchorMax = new Vector2(1, 1);
            panelRectTransform.offsetMin = new Vector2(0, 1);
            panelRectTransform.offsetMax = new Vector2(1, 1);
            panelRectTransform.pivot = new Vector2(1, 1);
            // The panel spans the full width at the top with a fixed height of 160; the button row
            // ends at 100 + 50 = 150, inside that height.
            panelRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 160);

            return panel;
        }

        private void AddText(string gameObjectName, string textValue, GameObject parent, bool bolded = false) {
            GameObject textObject = new GameObject(gameObjectName, typeof(RectTransform), typeof(Text));
            textObject.transform.SetParent(parent.transform);
            textObject.layer = LayerMask.NameToLayer("UI");

            Text text = textObject.GetComponent<Text>();
            text.text = textValue;
            text.fontSize = 20;
            text.font = Font.CreateDynamicFontFromOSFont("Ariel", 20);
            text.color = Color.white;

            if (bolded) {
                text.fontStyle = FontStyle.Bold;
            }

            RectTransform rectTrans = textObject.GetComponent<RectTransform>();
            rectTrans.anchorMin = new Vector2(0, 1);
            rectTrans.anchorMax = new Vector2(1, 1);
            rectTrans.offsetMin = new Vector2(0, 1);
            rectTrans.offsetMax = new Vector2(1, 1);
            // Each line is 25 px tall and the next one starts 30 px lower, leaving a 5 px gap; the
            // width is set to the full screen width.
            rectTrans.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, yPosition, 25);
            rectTrans.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 10, Screen.width);

            yPosition += 30;
        }

        private RectTransform AddButton(string gameObjectName, string btnLabel, GameObject parent, int btnWidth, int btnHeight, Color32 backgroundColor, int fontSize = 16) {
            GameObject btnObject = new GameObject(gameObjectName, typeof(RectTransform), typeof(Button), typeof(Image));
            btnObject.transform.SetParent(parent.transform);
            btnObject.layer = LayerMask.NameToLayer("UI");

            Button btn = btnObject.GetComponent<Button>();
            // The delegate captures `gameObjectName`, so each button reports its own name to
            // `OnBtnTrigger`.
            btn.onClick.AddListener(delegate { OnBtnTrigger(gameObjectName); });
            btn.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = btn.colors;
            Color pressedColor = colors.pressedColor;
            // Only the alpha of the pressed tint is changed; the copy must be assigned back
            // because `ColorBlock` is a struct.
            pressedColor.a = 0.6f;
            colors.pressedColor = pressedColor;
            btn.colors = colors;

            GameObject btnTextObj = new GameObject("Text", typeof(RectTransform), typeof(Text));
            btnTextObj.transform.SetParent(btnObject.transform);
            btnTextObj.layer = LayerMask.NameToLayer("UI");

            // The `Text` found here is the label child created just above.
            Text btnText = btnObject.GetComponentInChildren<Text>();
            btnText.font = Font.CreateDynamicFontFromOSFont("Ariel", 20);
            btnText.fontSize = fontSize;
            btnText.alignment = TextAnchor.MiddleCenter;
            btnText.text = btnLabel;
            btnText.color = Color.white;

            RectTransform rectTrans = btnText.GetComponent<RectTransform>();
            rectTrans.anchorMin = new Vector2(0, 1);
            rectTrans.anchorMax = new Vector2(1, 1);
            rectTrans.offsetMin = new Vector2(0, 1);
            rectTrans.offsetMax = new Vector2(1, 1);
            // The label covers the button rect: zero inset from the top and left edges, sized to
            // the button's width and height.
            rectTrans.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, btnHeight);
            rectTrans.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, btnWidth);

            Image btnImage = btnObject.GetComponent<Image>();
            btnImage.color = backgroundColor;
            // Setting the target graphic makes the colour-tint transition act on the background
            // image.
            btn.targetGraphic = btnImage;

            // The button's own `RectTransform` is returned so the caller can anchor and place it.
            return btnObject.GetComponent<RectTransform>();
        }

        private void OnBtnTrigger(string btnName) {
            if (btnName == null) {      
                return;
            }

			switch (btnName) {
				case BTN_CLOSE:
	                // Destroying every child removes the panel and everything under it. Resetting
	                // `canvas` and `yPosition` lets the next trigger rebuild the menu from the
	                // first row.
	                foreach (Transform child in transform) {
	                    Destroy(child.gameObject);
	                }

	                canvas = null;
	                yPosition = 10;
	                StartCoroutine(checkInputTriggerRoutine());

				break;

				case BTN_UNITY_CRASH:
					// Calling a method on a null string raises a `NullReferenceException`, as the
					// button label says.
					string bad = null;
                	bad = bad.ToLower();

				break;

				case BTN_NATIVE_CRASH:
		            ErrorReporterManager.CauseAndroidOutOfRangeException();

				break;

				case BTN_LOCAL_NOTIF:
		            // The second argument, 5, is passed as given to the platform's scheduling
		            // call.
		            CymetecPlatform.Instance.ScheduleLocalPushNotification("Local notif from Cymetec Debug Menu", 5);
				break;
			}
        }
    }
}
