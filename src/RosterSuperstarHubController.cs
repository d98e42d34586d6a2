using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The superstar hub (frontEnd_roster_ss): one wrestler's name, level and rarity stars over the
/// tabs of its details (RosterSuperstarDetailsController and the others), with the wrestler's 3D
/// model behind. It is pushed with the wrestler as "wrestler" (the current wrestler when none is
/// given); the tabs get that wrestler in their screen info.
/// </summary>
public class RosterSuperstarHubController : UIScreen, IUITabController
{
	public Text NameText;
	public Text TitleText;

	/// <summary>
	/// "Lv 12 / 40".
	/// </summary>
	public Text LevelText;

	/// <summary>
	/// The rarity stars, one per star the wrestler can have; as many as its rarity are shown.
	/// </summary>
	public RarityStarTileScript[] Stars;

	/// <summary>
	/// Played on the stars when the wrestler's rarity or tier went up.
	/// </summary>
	public UITweenController PulseStarsTween;

	private bool mAutoLevelUp;

	/// <summary>
	/// The wrestler the hub shows.
	/// </summary>
	public WrestlerItem CURRENT_WRESTLER { get; private set; }

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		WrestlerItem wrestler = info != null ? info.TryGet<WrestlerItem>(RosterSuperstarDetailsController.INFO_WRESTLER) : null;
		mAutoLevelUp = info != null && info.TryGet<bool>(RosterSuperstarDetailsController.INFO_AUTO_LEVELUP);
		CURRENT_WRESTLER = wrestler ?? Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
		UpdateLevelUpStatus();
		if (CURRENT_WRESTLER != null && FrontEndWrestlerController.HasInstance)
		{
			StartCoroutine(FrontEndWrestlerController.Instance.SpawnWrestlerModel(CURRENT_WRESTLER, 0));
		}
		yield return base.PushRoutine(info);
	}

	public override void OnFocus()
	{
		base.OnFocus();
		UpdateLevelUpStatus();
		Handle3DModelVisibility();
	}

	public override void OnLostFocus()
	{
		base.OnLostFocus();
		Handle3DModelVisibility();
	}

	/// <summary>
	/// Shows the level text for the wrestler as it is now.
	/// </summary>
	public void UpdateSimpleLevelText()
	{
		if (LevelText != null && CURRENT_WRESTLER != null)
		{
			LevelText.text = LORNETIALocalization.Get("!!LV") + CURRENT_WRESTLER.Level + " / " + CURRENT_WRESTLER.MaxLevel;
		}
	}

	/// <summary>
	/// Refreshes the hub after a level-up, awakening or evolution: an evolved wrestler is a new
	/// item of the roster, found by its group; then the name, level and stars are shown again.
	/// </summary>
	public void UpdateLevelUpStatus()
	{
		if (CURRENT_WRESTLER == null)
		{
			return;
		}
		if (CURRENT_WRESTLER.IsPlayerOwned && CURRENT_WRESTLER.Form != null)
		{
			WrestlerItem owned = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(CURRENT_WRESTLER.Form.GroupID);
			if (owned != null)
			{
				CURRENT_WRESTLER = owned;
			}
		}
		WrestlerData form = CURRENT_WRESTLER.Form;
		if (NameText != null)
		{
			NameText.text = form != null ? form.Name : string.Empty;
		}
		if (TitleText != null)
		{
			TitleText.text = form != null ? form.Title : string.Empty;
		}
		UpdateSimpleLevelText();
		if (Stars != null && form != null)
		{
			for (int i = 0; i < Stars.Length; i++)
			{
				if (Stars[i] == null)
				{
					continue;
				}
				Stars[i].gameObject.SetActive(i < form.Rarity);
				Stars[i].SetStarColor(form.Tier);
			}
		}
	}

	/// <summary>
	/// The 3D model shows while the hub is the top screen, and hides under any screen pushed over
	/// it.
	/// </summary>
	public void Handle3DModelVisibility()
	{
		if (!FrontEndWrestlerController.HasInstance)
		{
			return;
		}
		if (Singleton<UIManager>.Instance.TopScreen() == this)
		{
			FrontEndWrestlerController.Instance.ShowWrestlerInSSHub();
		}
		else
		{
			FrontEndWrestlerController.Instance.HideWrestlerInSSHub();
		}
	}

	/// <summary>
	/// Plays the stars' pulse and waits the given seconds.
	/// </summary>
	public IEnumerator PulseStars(float duration)
	{
		if (PulseStarsTween != null)
		{
			PulseStarsTween.Play();
		}
		yield return new WaitForSeconds(duration);
	}

	#region IUITabController

	/// <summary>
	/// Every tab shows the hub's wrestler; the details tab also levels up at once when the hub was
	/// opened for that.
	/// </summary>
	public ScreenInfo GetScreenInfo(string tabScreenPrefabName)
	{
		ScreenInfo info = new ScreenInfo();
		info.Add(RosterSuperstarDetailsController.INFO_WRESTLER, CURRENT_WRESTLER);
		info.Add(RosterSuperstarDetailsController.INFO_AUTO_LEVELUP, mAutoLevelUp);
		mAutoLevelUp = false;
		return info;
	}

	public bool CanTabBeOpened(string tabScreenPrefabName)
	{
		return CURRENT_WRESTLER != null;
	}

	public bool CanTabBeClosed(string tabScreenPrefabName)
	{
		return true;
	}

	public void OnTabChangeStart()
	{
	}

	public void OnTabChanged()
	{
		Handle3DModelVisibility();
	}

	#endregion
}
