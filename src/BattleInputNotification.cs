/*
 * Works out where battle input notifications sit on screen. When `NotificationObject` is assigned,
 * `Start` reads the notification's rect size and scales it by the parent canvas's scale factor to
 * get `windowDimensions`. It always records the screen size and a fixed anchor point, which other
 * code can read through the public fields.
 */
using UnityEngine;
using UnityEngine.UI;
using LORNETIALite;

public class BattleInputNotification : LORNETIALite.Singleton<BattleInputNotification> {
	public bool IsActive;
	
	public Vector2 centerPoint;
	public Vector2 inputPoint;
	public Vector2 screenDimensions;
	public Vector2 windowDimensions;
	
	public GameObject NotificationObject;
	private RectTransform NotificationRect;
	private Canvas NotificationCanvas;
	private CanvasScaler mScaler;

	public UITweenController NotificationTween;

	// Use this for initialization
	void Start () {
		if(NotificationObject != null) {
			NotificationRect = NotificationObject.GetComponent<RectTransform>();
			NotificationCanvas = gameObject.GetComponent<Canvas>();
			mScaler = gameObject.GetComponent<CanvasScaler>();
			
			float scaleFactorWidth = Screen.width / mScaler.referenceResolution.x;
			float scaleFactorHeight = Screen.height / mScaler.referenceResolution.y;
			
			
			// Rect size times the canvas scale factor gives the window size in screen pixels; a
			// 400x200 rect at scale factor 1.5 yields 600x300.
			windowDimensions = new Vector2(NotificationRect.GetWidth() * NotificationCanvas.scaleFactor, NotificationRect.GetHeight() * NotificationCanvas.scaleFactor);
		}

		// The point is centred horizontally (integer division, so a width of 1921 gives 960) and
		// sits at 60% of the screen height; 1920x1080 gives (960, 648).
		centerPoint = new Vector2(Screen.width/2,Screen.height*0.6f);
		screenDimensions = new Vector2(Screen.width, Screen.height);
	}
}
