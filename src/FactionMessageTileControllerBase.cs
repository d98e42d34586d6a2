/*
 * Base for faction chat message tiles. It handles the show and remove animations and a popup that
 * opens a player profile. Populate stores the data and lets the subclass fill its views. Old
 * messages then jump to the end of the show tween, and new ones reset the remove tween. Update
 * runs each frame and calls the subclass refresh. For a new message, it plays the show tween once
 * no message tile on the faction home screen is animating, and clears isNew so the tween plays
 * only once.
 */
using UnityEngine;

public abstract class FactionMessageTileControllerBase : MonoBehaviour {
	[Header("Faction Message Tile")]
	[SerializeField] private UITweenController removeTween;
	[SerializeField] private UITweenController showTween;

	public FactionMessageTileData data { get; private set; }
	private FactionHomeController factionHomeCtrl;

	public virtual void Populate(FactionMessageTileData data) {
		this.data = data;
		PopulateImpl();
		// Old messages appear fully shown at once; new ones are left for Update to animate in.
		if (!data.isNew) {
			if (showTween != null) {
				showTween.ForceEnd();
			}
			Update();
		} else {
			if (removeTween != null) {
				removeTween.ForceEnd();
			}
		}
	}

	protected void Update() {
		if (data == null) {
			return;
		}
		UpdateImpl();

		if (data.isNew) {
			// The screen lookup is cached after the first time it is found.
			if(factionHomeCtrl == null) {
				factionHomeCtrl = Singleton<UIManager>.Instance.GetScreen<FactionHomeController>();
			}
			// A new message waits here, frame after frame, until the home screen reports no
			// message tile tween playing.
			if (factionHomeCtrl != null && !factionHomeCtrl.AnyMessageTileTweenPlaying()) {
				data.isNew = false;
				PlayShowTween();
			}
		} 
	}
	
	protected abstract void PopulateImpl();
	protected abstract void UpdateImpl();

	public void OnClickSystemMessage(){
		// The popup only opens when the sender is found in the alliance data.
		AllianceUserData allianceUserData = Singleton<AllianceManager>.Instance.GetAllianceUserData(data.UDID);
		if (allianceUserData != null)
		{
			var buttons = new System.Collections.Generic.List<SimplePopupController.NewButtonContext>();
			buttons.Add(this.CreateViewButtonContext());

			Singleton<SimplePopupController>.Instance.ShowNewContext(this.GetButtonPosition(), buttons.ToArray());
		}
	}

	protected Vector3 GetButtonPosition() {
		Vector3 v = gameObject.transform.position;
		v.y += 1.5f;

		// Set X-axis to position where user tapped.
		if(Input.touchCount > 0) {
			Camera CurrentCamera = Camera.main;
			Touch touch = Input.GetTouch(0);
			Vector3 touchPoint = CurrentCamera.ScreenToWorldPoint(touch.position);
			v.x = touchPoint.x;
		} else {
			v.x = Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
		}

		// Set a sane position when tap near screen right/left bounds.
		if(v.x < -4.0f) {
			v.x = -4.0f;
		} else if(v.x > 4.0f) {
			v.x = 4.0f;
		}
		return v;
	}

	protected SimplePopupController.NewButtonContext CreateViewButtonContext() {
		SimplePopupController.NewButtonContext button = new SimplePopupController.NewButtonContext();
		button.Title = LORNETIALocalization.Get("!!BUTTON_VIEW");
		button.OnClickCallback = OnPlayerProfileClicked;
		button.BtnColor = SimplePopupController.NewButtonContext.ButtonColor.Green;
		return button;
	}

	private void OnPlayerProfileClicked() {
		if (Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName()) {
			// The last argument is true only for request-type messages.
			FactionPlayerProfileController.OpenPlayerProfile(this.data.UDID, Singleton<AllianceManager>.Instance.PlayerAlliance, this.data.type == ChatEntryInfo.EType.Request);
		}
	}

	public void PlayShowTween() {
		if (showTween != null) {
			showTween.Play();
		}
	}
	
	public void PlayRemoveTween(EventDelegate.Callback onFinished) {
		if (removeTween != null) {
			removeTween.PlayWithCallback(onFinished);
		} else {
			// Without a remove tween the callback runs immediately, so removal still finishes.
			onFinished();
		}
	}
	
	public bool AnyTweenPlaying() {
		return (showTween != null && showTween.AnyTweenPlaying() || removeTween != null && removeTween.AnyTweenPlaying());
	}
}
