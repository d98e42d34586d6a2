/*
 * Runs the in-battle pause menu: opening and closing via tweens, volume settings, and the quit or
 * give-up flow. The back button resumes the game only while the menu is fully shown, because the
 * handler is added when the show tween finishes and removed when the hide tween finishes. Volume
 * changes go straight to the mixer and music controller but reach `PlayerPrefs` only on resume or
 * exit, tracked by `bVolumeUpdated`. `popupData` holds the one open quit prompt and blocks opening
 * a second until it is answered or removed.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using LORNETIALite;

public class BattlePauseController : LORNETIALite.Singleton<BattlePauseController> {
	public StipulationRuleUIPopupController stipulationRuleUIPopupController;
	/// <summary>
	/// Set once the special-rules section has been built, so `Setup` runs at most once per
	/// instance. It stays false when the match has no special rules, so the check repeats on every
	/// show.
	/// </summary>
	bool doneInitSpecialRules = false;

	public UITweenController ShowTween;
	public UITweenController HideTween;
	public GameObject PauseMenu;
	bool mPanelShown = false;

	public bool PauseMenuOpen{
		get { return PauseMenu.activeSelf; }
	}
	
	public AudioMixer masterMixer;

	public float SFXVolume;
	public float MusicVolume;
	public Slider mSliderMusic;
	public Slider mSliderSFX;
	public GameObject stipulationSettingDivider;

	/// <summary>
	/// Non-null while a quit prompt is open; cleared by Stay, give up, exit, destroy or close.
	/// </summary>
	SimplePopupController.PopupData popupData;
	/// <summary>
	/// Also set by the loads in `Start`, so the first resume or exit writes both prefs back even if
	/// the user moved no slider.
	/// </summary>
	bool bVolumeUpdated = false;

	void Start(){
		// Registering the back call only after the show tween completes keeps a back press during
		// the opening animation from triggering resume.
		ShowTween.OnFinished.Add(new EventDelegate(() => {
			BackButtonManager.Instance.AddBackCall(OnClicResume);
		}));
		HideTween.OnFinished.Add(new EventDelegate(() => {
			BackButtonManager.Instance.RemoveBackCall(OnClicResume);
		}));
		
		if (Application.isPlaying)
		{
			// When asset bundles are in use, the downloader's mixer replaces any
			// inspector-assigned one, so `SetSfxVolume` writes to that mixer.
			if (LORNETIAResourceManager.Instance.IsUsingAssetBundles())
			{
				masterMixer = LORNETIASingleton<WPAssetBundleDownloader>.Instance.masterMixer;
			}
		}

		// The 0..1 range matches the linear levels that `SetSfxVolume` and `SetMusicVolume`
		// expect.
		mSliderMusic.minValue = 0f;
		mSliderSFX.minValue = 0f;
		mSliderMusic.maxValue = 1f;
		mSliderSFX.maxValue = 1f;

		// Each key is handled on its own: a missing SFX key resets only SFX and a missing music key
		// resets only music, while the other is loaded from its saved value.
		// Saved values are used as stored, with no clamp to the slider's 0..1 range.
		if (!PlayerPrefs.HasKey("SFX_Volume"))
		{
			SetSfxVolume(1f);
			mSliderSFX.value = 1f;
		}
		else
		{
			float sfxValue = PlayerPrefs.GetFloat("SFX_Volume");
			SetSfxVolume(sfxValue);
		}
		if (!PlayerPrefs.HasKey("Music_Volume"))
		{
			SetMusicVolume(1f);
			mSliderMusic.value = 1f;
		}
		else
		{
			float musicValue = PlayerPrefs.GetFloat("Music_Volume");
			SetMusicVolume(musicValue);
		}
	}

	public void SetSfxVolume(float sfxLvl)
	{
		// The mixer parameter takes decibels, so the linear slider level is converted first; music
		// instead goes through the music controller, which takes the linear level.
		float dB = LORNETIAMusicController.LinearToDecibel(sfxLvl);
		masterMixer.SetFloat("sfxVol", dB);
		mSliderSFX.value = SFXVolume = sfxLvl;
		bVolumeUpdated = true;
	}
	
	public void SetMusicVolume(float musicLvl)
	{
		Singleton<LORNETIAMusicController>.Instance.SetMusicVolume(musicLvl);
		mSliderMusic.value = MusicVolume = musicLvl;
		bVolumeUpdated = true;
	}

	/// <summary>
	/// Returns early while a prompt is already open. PVP and non-PVP differ in prompt text and
	/// give-up handler (`OnClickGiveUpPVP` vs `OnClickExit`), and both register the prompt with the
	/// HUD so it closes when the match ends.
	/// </summary>
	public void OnClickQuitBattle() {
		if(popupData != null) {
			return;
		}
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) {
			popupData = Singleton<SimplePopupController>.Instance.ShowPrompt(LORNETIALocalization.Get("!!GIVE_UP_TITLE"), LORNETIALocalization.Get("!!GIVE_UP_PROMPT2"), OnClickStay, OnClickGiveUpPVP, LORNETIALocalization.Get("!!BUTTON_STAY"), LORNETIALocalization.Get("!!BUTTON_GIVE_UP"));
			Singleton<BattleHudController>.Instance.ClosePopupWhenMatchOver(popupData);
		} else {
			popupData = Singleton<SimplePopupController>.Instance.ShowPrompt(LORNETIALocalization.Get("!!GIVE_UP_TITLE"), LORNETIALocalization.Get("!!GIVE_UP_PROMPT1"), OnClickStay, OnClickExit, LORNETIALocalization.Get("!!BUTTON_STAY"), LORNETIALocalization.Get("!!BUTTON_GIVE_UP"));
			Singleton<BattleHudController>.Instance.ClosePopupWhenMatchOver(popupData);
		}
	}

	/// <summary>
	/// Clearing `popupData` lets the quit button open a new prompt later.
	/// </summary>
	void OnClickStay() {
		popupData = null;
	}

	/// <summary>
	/// Persists both volumes only when one changed since the last save, then hides; the hide
	/// tween's completion removes the back-button handler.
	/// </summary>
	public void OnClicResume() {
		if (bVolumeUpdated) {
			PlayerPrefs.SetFloat("SFX_Volume", SFXVolume);
			PlayerPrefs.SetFloat("Music_Volume", MusicVolume);
			PlayerPrefs.Save();
			bVolumeUpdated = false;
		}
		HideTween.Play();
	}

	/// <summary>
	/// Marks player 1 defeated and zeroes every user player's HP, ending the match as a loss. The
	/// return location is set to PVP main only in PVP.
	/// </summary>
	void OnClickGiveUpPVP() {
		popupData = null;

		HideTween.Play();
		Singleton<WPGame>.Instance.SetGameState(GameState.P1Defeated);

		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) {
			LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.PVPMain);
		}

		foreach(PlayerState state in Singleton<WPGame>.Instance.UserPlayers) {
			state.HP = 0;
		}
	}

	/// <summary>
	/// Shows the 3D scene, zeroes all user players' HP and ends with the quit outcome without
	/// resurrection, then hides the menu and saves any pending volume change.
	/// </summary>
	public void OnClickExit() {
		popupData = null;

		Singleton<WPGame>.Instance.Show3DScene(true);
		foreach (PlayerState state in Singleton<WPGame>.Instance.UserPlayers) {
			state.HP = 0;
		}
		
		Singleton<WPGame>.Instance.DontResurrect(WPGame.OutcomeTrigger.quit);
		HideTween.Play();
		
		if (bVolumeUpdated) {
			PlayerPrefs.SetFloat("SFX_Volume", SFXVolume);
			PlayerPrefs.SetFloat("Music_Volume", MusicVolume);
			PlayerPrefs.Save();
			bVolumeUpdated = false;
		}
	}
	
	/// <summary>
	/// Refuses to open while a resurrection popup is up or the match-over lock is set.
	/// </summary>
	public void ShowPauseMenu() {
		ResurrectionPopup rPopup = Singleton<UIManager>.Instance.TryGetScreen<ResurrectionPopup>();
		if ((rPopup != null && rPopup.ResurrectionPopupOpen) ||
			Singleton<WPGame>.Instance.matchOverPauseLock) {
			return;
		}

		if (!doneInitSpecialRules) {
			// Special rules are shown only for survival, gen-mod spawn or alter-gem-weight
			// matches, and never in Faction Feud.
			if (
				Singleton<WPGame>.Instance.isSurvivalMatch ||
				Singleton<WPGame>.Instance.hasGenModSpawnMode ||
				Singleton<WPGame>.Instance.hasAlterGemWeightMode) {
				//Faction Feud doesn't support special rules
				if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud) {
					stipulationRuleUIPopupController.Setup();
					stipulationSettingDivider.SetActive(true);
					doneInitSpecialRules = true;
				}
			}
		}		
		ShowTween.Play();
	}

	/// <summary>
	/// Does nothing when the menu is already closed. Otherwise it resumes (saving volumes) and
	/// closes whatever simple popup is active, which can be the quit prompt.
	/// </summary>
	public void HidePauseMenu() {
		if (PauseMenuOpen) {
			OnClicResume();
			if (Singleton<SimplePopupController>.Instance.IsActive) {
				Singleton<SimplePopupController>.Instance.OnClickClose();
			}
		}
	}

	/// <summary>
	/// Removes any open quit prompt before destroying the object, so its buttons are not left
	/// pointing at handlers on a destroyed menu.
	/// </summary>
	public void DestroyPauseMenu() {
		if(popupData != null) {
			Singleton<SimplePopupController>.Instance.RemovePopup(popupData);
			popupData = null;
		}
		Destroy(this.gameObject);
	}
	
	/// <summary>
	/// Same prompt cleanup as `DestroyPauseMenu`, but keeps the object and resumes only if the menu
	/// is open.
	/// </summary>
	public void ClosePauseMenu() {
		if(popupData != null) {
			Singleton<SimplePopupController>.Instance.RemovePopup(popupData);
			popupData = null;
		}
		if (PauseMenuOpen) {
			OnClicResume();
		}
	}
}
