using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A wrestler's portrait on the battle HUD: picture, health bar and HP label, hit highlight,
/// partner move icons, the superstar info popup opened from it, and the health bar's notches and
/// loot icons for the post-win health countdown.
/// </summary>
public class HeroPortraitScript : MonoBehaviour
{
	/// <summary>
	/// The wrestler shown, as an index into WPGame.AllPlayers; -1 before Init.
	/// </summary>
	public int allPlayersIndex = -1;

	/// <summary>
	/// While set, the portrait opens no superstar info popup (match over, tutorials).
	/// </summary>
	public bool isSSInfoPopupDisabled;

	public Image HeroPortrait;

	public Text HeroHP;

	public GameObject HealthBar;

	/// <summary>
	/// The filled part of the health bar; its fill is the health fraction.
	/// </summary>
	public Image HealthBarFill;

	public Image highlightFrame;

	/// <summary>
	/// Where damage and healing fly effects aimed at this wrestler land.
	/// </summary>
	public Transform particleTarget;

	/// <summary>
	/// One PartnerAbilityIcon object per move slot; shown on partner portraits, where the benched
	/// wrestler's moves still collect charge.
	/// </summary>
	public GameObject[] abilityIcons = new GameObject[0];

	/// <summary>
	/// Parent of the superstar info popup; its first child is the open popup.
	/// </summary>
	public Transform PopupParent;

	public HealthBarNotch NotchPrefab;

	public HealthBarNotchIcon LootIconPrefab;

	/// <summary>
	/// Parent of the health bar's countdown notches and of their loot icons.
	/// </summary>
	public Transform NotchParent;

	/// <summary>
	/// Placed on the notch where the countdown ran out of health.
	/// </summary>
	public GameObject FailMark;

	/// <summary>
	/// The countdown notches and their loot icons made by SetupNotches; serialized so a copy of
	/// the portrait holds its own copies and replaces them when it sets up its notches.
	/// </summary>
	[SerializeField]
	private List<HealthBarNotch> notches = new List<HealthBarNotch>();

	[SerializeField]
	private List<HealthBarNotchIcon> lootIcons = new List<HealthBarNotchIcon>();

	/// <summary>
	/// Shows the wrestler at allPlayersIndex: picture, health and, for a partner portrait, the move
	/// icons of the moves it holds.
	/// </summary>
	public void Init(int allPlayersIndex, bool isPartner = false)
	{
		this.allPlayersIndex = allPlayersIndex;
		PlayerState player = GetPlayer();
		if (player == null)
		{
			return;
		}

		if (HeroPortrait != null && player.Wrestler != null && player.Wrestler.Form != null)
		{
			HeroPortrait.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(player.Wrestler.Form.PortraitTexture, typeof(Sprite)) as Sprite;
		}
		SetHealth(player.HP, player.MaxHP, false);

		for (int i = 0; i < abilityIcons.Length; i++)
		{
			if (abilityIcons[i] == null)
			{
				continue;
			}
			PartnerAbilityIcon icon = abilityIcons[i].GetComponent<PartnerAbilityIcon>();
			if (icon != null)
			{
				icon.heroPortraitScript = this;
			}
			abilityIcons[i].SetActive(isPartner && i < player.AbilitySet.Count && player.AbilitySet[i] != null);
		}
	}

	/// <summary>
	/// Sets the bar to hp out of maxHp and the label to hp. The bar is set at once whether or not
	/// animate is asked for.
	/// </summary>
	public void SetHealth(int hp, int maxHp, bool animate)
	{
		if (HealthBarFill != null)
		{
			HealthBarFill.fillAmount = (maxHp > 0) ? Mathf.Clamp01((float)hp / (float)maxHp) : 0f;
		}
		if (HeroHP != null)
		{
			HeroHP.text = hp.ToString();
		}
	}

	public void ShowHighlight(bool show)
	{
		if (highlightFrame != null)
		{
			highlightFrame.gameObject.SetActive(show);
		}
	}

	/// <summary>
	/// Opens the superstar info popup of the wrestler shown: the HUD's popup for its side
	/// (BattleHudController.wrestlerInfoPopups, the user's first, the opponent's second) under
	/// PopupParent. None opens while one is open, while the portrait opens none, or before the
	/// first-time tutorial is done (as the HUD's portrait click).
	/// </summary>
	public void OnClickSuperstarInfo()
	{
		PlayerState player = GetPlayer();
		if (isSSInfoPopupDisabled || player == null || PopupParent == null || PopupParent.childCount > 0
			|| !Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			return;
		}
		bool isOpponent = player.Type == PlayerType.Opponent;
		BattleSuperstarInfoPopupController[] popups = Singleton<BattleHudController>.Instance.wrestlerInfoPopups;
		int side = isOpponent ? 1 : 0;
		if (popups == null || side >= popups.Length || popups[side] == null)
		{
			return;
		}
		BattleSuperstarInfoPopupController popup = PopupParent.InstantiateAsChild(popups[side]);
		popup.Show(player.Wrestler, isOpponent);
	}

	/// <summary>
	/// Closes the superstar info popup when one is open.
	/// </summary>
	public void OnCloseSuperstarInfo()
	{
		if (PopupParent == null || PopupParent.childCount == 0)
		{
			return;
		}
		BattleSuperstarInfoPopupController popup = PopupParent.GetChild(0).GetComponent<BattleSuperstarInfoPopupController>();
		if (popup != null)
		{
			popup.HideAndDestroy();
		}
	}

	#region Health countdown

	/// <summary>
	/// Rebuilds the bar's countdown notches, one per WPGame.GetHealthCountdownNotchesPerHealthBar,
	/// each with a hidden loot icon, and hides the fail mark.
	/// </summary>
	public void SetupNotches()
	{
		for (int i = 0; i < notches.Count; i++)
		{
			if (notches[i] != null)
			{
				Destroy(notches[i].gameObject);
			}
		}
		for (int i = 0; i < lootIcons.Count; i++)
		{
			if (lootIcons[i] != null)
			{
				Destroy(lootIcons[i].gameObject);
			}
		}
		notches.Clear();
		lootIcons.Clear();

		if (FailMark != null)
		{
			FailMark.SetActive(false);
		}

		Transform parent = (NotchParent != null) ? NotchParent : ((HealthBar != null) ? HealthBar.transform : transform);
		PlayerState owner = GetPlayer();
		int count = WPGame.GetHealthCountdownNotchesPerHealthBar();
		for (int i = 0; i < count; i++)
		{
			if (NotchPrefab != null)
			{
				HealthBarNotch notch = parent.InstantiateAsChild(NotchPrefab);
				if (notch != null)
				{
					notch.Init(false);
					notches.Add(notch);
				}
			}
			if (LootIconPrefab != null)
			{
				HealthBarNotchIcon icon = parent.InstantiateAsChild(LootIconPrefab);
				if (icon != null)
				{
					icon.Init(false, false, false, false, owner);
					lootIcons.Add(icon);
				}
			}
		}
	}

	/// <summary>
	/// One step of the countdown: the health left, initialRatio of the bar, drains by progress (0
	/// to 1 of the bar). Each notch drained while health is left earns a loot icon, up to maxLoot,
	/// and stops at failNotchCount when that is 0 or more. healthNotchCount is the notch the drain
	/// has reached. True once this bar is done: its health ran out, it earned maxLoot, it reached
	/// the fail notch or the whole bar drained.
	/// </summary>
	public bool SetHealthCountdown(float progress, float initialRatio, int maxLoot, out int lootIconCount, out int healthNotchCount, int failNotchCount)
	{
		int notchCount = WPGame.GetHealthCountdownNotchesPerHealthBar();
		healthNotchCount = Mathf.FloorToInt(progress * notchCount);
		int healthNotches = Mathf.FloorToInt(initialRatio * notchCount);

		int earned = Mathf.Min(healthNotchCount, healthNotches);
		if (failNotchCount >= 0)
		{
			earned = Mathf.Min(earned, failNotchCount);
		}
		lootIconCount = Mathf.Max(0, Mathf.Min(earned, maxLoot));

		if (HealthBarFill != null)
		{
			HealthBarFill.fillAmount = Mathf.Max(0f, initialRatio - progress);
		}

		// Each icon launches its fly effect to the HUD loot row once, when it is first earned.
		PlayerState owner = GetPlayer();
		for (int i = 0; i < lootIcons.Count; i++)
		{
			if (lootIcons[i] != null && i < lootIconCount)
			{
				lootIcons[i].Init(true, false, false, true, owner);
			}
		}

		return progress >= 1f
			|| progress > initialRatio
			|| lootIconCount >= maxLoot
			|| (failNotchCount >= 0 && healthNotchCount >= failNotchCount);
	}

	/// <summary>
	/// Shows the fail mark on the notch at failNotchCount; an index outside the notches shows
	/// nothing.
	/// </summary>
	public void ShowFailMark(int failNotchCount)
	{
		if (FailMark == null || failNotchCount < 0 || failNotchCount >= notches.Count || notches[failNotchCount] == null)
		{
			return;
		}
		FailMark.transform.position = notches[failNotchCount].transform.position;
		FailMark.SetActive(true);
	}

	public List<HealthBarNotchIcon> GetHealthCountdownLootIcons()
	{
		return lootIcons;
	}

	/// <summary>
	/// True while any loot icon's show tween is still playing.
	/// </summary>
	public bool IsBusy()
	{
		for (int i = 0; i < lootIcons.Count; i++)
		{
			if (lootIcons[i] != null && lootIcons[i].IsBusy())
			{
				return true;
			}
		}
		return false;
	}

	#endregion

	private PlayerState GetPlayer()
	{
		if (!Singleton<WPGame>.HasInstance)
		{
			return null;
		}
		PlayerState[] all = Singleton<WPGame>.Instance.AllPlayers;
		if (all == null || allPlayersIndex < 0 || allPlayersIndex >= all.Length)
		{
			return null;
		}
		return all[allPlayersIndex];
	}
}
