/*
 * Holds inspector references to the tween controllers behind each battle banner and message, and
 * wraps each one in a play method. Every play or show method checks its tween for null first, so
 * an unassigned banner does nothing instead of throwing. `ShowBannerPowerMove` can chain the hide
 * tween after the show tween, and two getters hand out the extra-turn and wild-card tweens so
 * callers can attach their own handling.
 */
using UnityEngine;
using UnityEngine.UI;
using LORNETIALite;

public class BattleMessagesController : Singleton<BattleMessagesController> {
	public UITweenController BannerPowerMoveShow;
	public UITweenController BannerPowerMoveHide;
	public UITweenController PinnedBreak;
	public UITweenController PlayerTurn;
	public UITweenController OppTurn;
	public UITweenController SpecialPlayerSwitch;
	public UITweenController ExtraTurn;
	public UITweenController Reshuffle;
	public UITweenController SubmissionShow;
	public UITweenController SpecialNewOpp;
	public UITweenController SpecialOppSwitch;
	public UITweenController SubmissionBreak;
	public UITweenController WildCard;
	public UITweenController OppTakingTurnShow;
	public UITweenController OppTakingTurnHide;
	public UITweenController Pinned;
	public UITweenController PartnerSave;

	public Text PowerMoveText;
	public GameObject OppTurnBanner;

	/// <summary>
	/// With `hide` true, the hide tween starts from the show tween's completion callback, so the
	/// banner appears and then retracts. With `hide` false, only the show tween plays and a later
	/// `HideBannerPowerMove` call must dismiss it.
	/// </summary>
	public void ShowBannerPowerMove(bool hide) {
		if (BannerPowerMoveShow != null) {
			if (hide) {
				BannerPowerMoveShow.PlayWithCallback(HideBannerPowerMove);
			} else {
				BannerPowerMoveShow.Play();
			}
		}
	}

	public void HideBannerPowerMove(){
		if (BannerPowerMoveHide != null) {
			BannerPowerMoveHide.Play();
		}
	}

	public void PlayPlayerSwitch() {
		if (SpecialPlayerSwitch != null) {
			SpecialPlayerSwitch.Play();
		}
	}

	public void PlayExtraTurn() {
		if (ExtraTurn != null) {
			ExtraTurn.Play();
		}
	}

	/// <summary>
	/// Returns the assigned tween, or null when none is set; callers must null-check before hooking
	/// into it.
	/// </summary>
	public UITweenController GetExtraTurnTween() {
		if (ExtraTurn != null) {
			return ExtraTurn;
		} else {
			return null;
		}
	}

	public void PlayReshuffle() {
		if (Reshuffle != null) {
			Reshuffle.Play();
		}
	}

	public void ShowSubmission() {
		if (SubmissionShow != null) {
			SubmissionShow.Play();
		}
	}

	public void ShowNewOpponent() {
		if (SpecialNewOpp != null) {
			SpecialNewOpp.Play();
		}
	}

	public void ShowSubmissionBreak() {
		if (SubmissionBreak != null) {
			SubmissionBreak.Play();
		}
	}

	public void PlayWildCard() {
		if (WildCard != null) {
			WildCard.Play();
		}
	}

	/// <summary>
	/// Same contract as `GetExtraTurnTween`: the wild-card tween, or null when unassigned.
	/// </summary>
	public UITweenController GetWildCardTween() {
		if(WildCard != null) {
			return WildCard;
		} else {
			return null;
		}
	}

	public void ShowOpponentTakingTurn() {
		if (OppTakingTurnShow != null) {
			OppTakingTurnShow.Play();
		}
	}

	public void HideOpponentTakingTurn() {
		if (OppTakingTurnHide != null) {
			OppTakingTurnHide.Play();
		}
	}

	public void PlayPinned() {
		if (Pinned != null) {
			Pinned.Play();
		}
	}

	public void PlayPartnerSave() {
		if (PartnerSave != null) {
			PartnerSave.Play();
		}
	}

	/// <summary>
	/// Only updates the banner label and plays no tween, so it needs pairing with
	/// `ShowBannerPowerMove` for the text to be seen.
	/// </summary>
	public void SetPowerMoveText(string moveText) {
		if (PowerMoveText != null) {
			PowerMoveText.text = moveText;
		}
	}

	/// <summary>
	/// Unlike the other messages, this toggles the banner object directly instead of tweening it,
	/// so it shows or hides at once.
	/// </summary>
	public void ShowOpponentTurnBanner(bool show) {
		if (OppTurnBanner != null) {
			OppTurnBanner.SetActive(show);
		}
	}
}
