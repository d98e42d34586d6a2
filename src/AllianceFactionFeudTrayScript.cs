using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The feud tray beside the faction home chat: the current (or last) feud's name, where it stands
/// (starting, running, brawling, over) and its countdown, refreshed every second from the moment
/// the tray is shown. Its button goes to the feud hub, or to the feud leaderboard once the feud is
/// over. The tray keeps the home screen's chat clear of it (SetMessageTraySpacer).
/// </summary>
public class AllianceFactionFeudTrayScript : MonoBehaviour
{
	public Text val_FeudTitle;
	public Text val_StateInfo;
	public Text val_Timer;

	public UITweenController ShowTween;

	private Coroutine mTimerCoroutine;

	/// <summary>
	/// Redraws the tray from the feud manager. startTimer (re)starts the countdown loop;
	/// playShowTween plays the tray's show tween.
	/// </summary>
	public void Populate(bool startTimer, bool playShowTween)
	{
		Redraw();

		FactionHomeController home = Singleton<UIManager>.Instance.TryGetScreen<FactionHomeController>();
		if (home != null)
		{
			RectTransform rect = transform as RectTransform;
			home.SetMessageTraySpacer(gameObject.activeInHierarchy && rect != null ? rect.GetWidth() : 0f);
		}

		if (startTimer && gameObject.activeInHierarchy)
		{
			StopTimer();
			mTimerCoroutine = StartCoroutine(TimerRoutine());
		}
		if (playShowTween && ShowTween != null)
		{
			ShowTween.Play();
		}
	}

	/// <summary>
	/// The tray's button: the feud hub while the feud runs, the leaderboard once it is over.
	/// </summary>
	public void OnClickFeud()
	{
		if (Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Available)
		{
			Singleton<UIManager>.Instance.QueuePush(FactionFeudLeaderboardController.prefabName);
			return;
		}
		FactionHomeController home = Singleton<UIManager>.Instance.TryGetScreen<FactionHomeController>();
		if (home != null)
		{
			home.onClickGoToFeud(FactionFeudManager.UnifiedUpdateCallbackFlag.Routing_FeudHub.ToString());
		}
	}

	private void OnEnable()
	{
		Populate(true, false);
	}

	private void OnDisable()
	{
		mTimerCoroutine = null;
	}

	private IEnumerator TimerRoutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f);
			Redraw();
		}
	}

	private void StopTimer()
	{
		if (mTimerCoroutine != null)
		{
			StopCoroutine(mTimerCoroutine);
			mTimerCoroutine = null;
		}
	}

	private void Redraw()
	{
		FactionFeudManager manager = Singleton<FactionFeudManager>.Instance;
		FactionFeudData feud = manager.curFactionFeud ?? manager.prevFactionFeud;
		UnityUtils.SetText(val_FeudTitle, feud != null ? LORNETIALocalization.Get(feud.Name) : string.Empty);

		switch (manager.curState)
		{
			case FactionFeudManager.State.Upcoming:
				UnityUtils.SetText(val_StateInfo, LORNETIALocalization.Get("!!STARTS_IN"));
				UnityUtils.SetText(val_Timer, PlayerInfoScript.BuildSeasonDaysString((int)(feud.startTime - TFUtils.ServerTimeUtc).TotalSeconds));
				break;
			case FactionFeudManager.State.Active:
				UnityUtils.SetText(val_StateInfo, LORNETIALocalization.Get("!!ENDS"));
				UnityUtils.SetText(val_Timer, manager.warTimeLeftInFeudInString);
				break;
			case FactionFeudManager.State.Brawling:
				UnityUtils.SetText(val_StateInfo, LORNETIALocalization.Get("!!FF_BRAWL2"));
				UnityUtils.SetText(val_Timer, manager.warTimeLeftInFeudInString);
				break;
			default:
				UnityUtils.SetText(val_StateInfo, string.Empty);
				UnityUtils.SetText(val_Timer, LORNETIALocalization.Get("!!ENDED"));
				break;
		}
	}
}
