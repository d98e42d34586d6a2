/*
 * Shows a wrestler's health bar and a heal button that moves between four states: single heal, max
 * heal, injured and request help. Populate stores the wrestler and an optional slot, then Refresh
 * works out current and max HP and hides the group at full health. Below full health it updates
 * the label and bar, may start a toggle animation to the state that fits the HP, and calls
 * RefreshCurrState to fill in cost and description text. Clicking heal spends health packs through
 * a server heal message, or offers a currency conversion or purchase when none are left; on
 * success the bar fills in a coroutine. Both coroutines share the isAnimating lock, and Refresh
 * skips all work while it is held.
 */
using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Multiplayer;
using System;

/// <summary>
/// Most serialized references are null-checked, so a prefab may leave out labels, icons, tweens or
/// sounds; healthRootObject in SetHealActive and healthBar in AnimateHealthIncrease are used
/// without a check and must be assigned.
/// </summary>
public class HealthInfoGroup : MonoBehaviour
{
	[SerializeField]
	bool isOpponent;

	[SerializeField]
	GameObject toggleButtonGroup;

	[SerializeField]
	Text costLabel;

	[SerializeField]
	Text buttonLabel;

	[SerializeField]
	Text requestLabel;

	[SerializeField]
	Text descriptionLabel;

	[SerializeField]
	GameObject costLabelGroup;

	[SerializeField]
	GameObject healthpackIcon;

	[SerializeField]
	GameObject factionIcon;

	[SerializeField]
	GameObject healthRootObject;

	[SerializeField]
	Text healthLabel;

	[SerializeField]
	Image healthBar;

	[SerializeField]
	Button healButton;

	[Space]
	[SerializeField]
	GameObject healButtonRoot;

	[Space]
	[SerializeField]
	Transform healVFXRoot;

	[SerializeField]
	GameObject healVFXPrefab;

	[Space]
	[SerializeField]
	AudioSource healthBarFill;

	[SerializeField]
	AudioSource healthBarFull;

	[Space]
	[SerializeField]
	UITweenController hideDescriptionTween;

	[SerializeField]
	UITweenController showDescriptionTween;

	[SerializeField]
	AnimationCurve healFillAnimCurve;

	/// <summary>
	/// Optional; read only to hide the health display for a DefensiveSS slot while the PVP Hub V2
	/// is active.
	/// </summary>
	PVEPrepScreenWrestlerSlot mParentSlotScript;

	/// <summary>
	/// Seconds; the fill curve is sampled at elapsed/duration, so the curve's 0 to 1 time range is
	/// stretched over two seconds.
	/// </summary>
	const float HEAL_FILL_ANIMATION_DURATION = 2.0f;

	HealthInfoState m_CurrState;
	WrestlerItem wrestler;
	/// <summary>
	/// Lock shared by AnimateHealToggle and AnimateHealthIncrease; AcquireAnimationLock sets it and
	/// each coroutine clears it when it finishes.
	/// </summary>
	bool isAnimating;
	/// <summary>
	/// Stored by OnClickHealWrestler so that HealWrestler can run later with no arguments, as the
	/// purchase prompt's callback.
	/// </summary>
	bool isMaxHeal;
	MessageCallback healCallback;

	enum HealthInfoState
	{
		SINGLE_HEAL,
		MAX_HEAL,
		INJURED,
		REQUEST_HELP
	}

	/// <summary>
	/// The setter first hides both labels and resets interactability, then shows only what the new
	/// state needs; it does not update cost text, so callers run RefreshCurrState after it.
	/// </summary>
	HealthInfoState currState
	{
		get {
			return m_CurrState;
		}
		set {
			m_CurrState = value;

			// Update for buttons that only should appear in certain configurations here
			if (buttonLabel != null) {
				buttonLabel.gameObject.SetActive(false);
			}

			if (requestLabel != null) {
				requestLabel.gameObject.SetActive(false);
			}

			if (healButton != null) {
				// wrestler must already be set, as it is read on every assignment.
				healButton.interactable = !wrestler.InFightCard &&
										  !wrestler.InFactionFeud;
			}

			switch(currState){
				case HealthInfoState.INJURED:
					if (buttonLabel != null) {
						buttonLabel.gameObject.SetActive(true);
						buttonLabel.text = LORNETIALocalization.Get("!!BUTTON_USE");
					}

					if (descriptionLabel != null) {
						descriptionLabel.text = LORNETIALocalization.Get("!!HEAL");
					}

					if (toggleButtonGroup) {
						toggleButtonGroup.SetActive(true);
					}

					if (healthpackIcon != null) {
						healthpackIcon.SetActive(true);
					}
					if (factionIcon) {
						factionIcon.SetActive(false);
					}
					if (costLabelGroup) {
						costLabelGroup.SetActive(true);
					}
					break;
				case HealthInfoState.MAX_HEAL:
					if (buttonLabel != null) {
						buttonLabel.gameObject.SetActive(true);
						buttonLabel.text = LORNETIALocalization.Get("!!BUTTON_USE");
					}

					if (toggleButtonGroup) {
						toggleButtonGroup.SetActive(true);
					}

					if (healthpackIcon != null) {
						healthpackIcon.SetActive(true);
					}
					if (factionIcon) {
						factionIcon.SetActive(false);
					}
					if (costLabelGroup) {
						costLabelGroup.SetActive(true);
					}
					break;
				// toggleButtonGroup is not touched here; RefreshCurrState shows it only when a max
				// heal would take more than one pack.
				case HealthInfoState.SINGLE_HEAL:
					if (buttonLabel != null) {
						buttonLabel.gameObject.SetActive(true);
						buttonLabel.text = LORNETIALocalization.Get("!!BUTTON_USE");
					}

					if (healthpackIcon != null) {
						healthpackIcon.SetActive(true);
					}
					if (factionIcon) {
						factionIcon.SetActive(false);
					}
					if (costLabelGroup) {
						costLabelGroup.SetActive(true);
					}
					break;
				case HealthInfoState.REQUEST_HELP:
					// The faction channel is cast directly, so GetChannel must return a
					// FactionChatChannel for FACTION.
					var chatChannel = (FactionChatChannel)Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION);
					// If a help request for this wrestler is already pending, or one is being
					// sent, the button is disabled and the requested label is shown in upper case.
					if (chatChannel.HasPendingHelpRequest(wrestler.Form.ID) ||
						chatChannel.requestingHelp) {
						if (healButton != null) {
							healButton.interactable = false;
						}
						// A separate requestLabel takes priority; buttonLabel carries the request
						// text only when no requestLabel is assigned.
						if (buttonLabel != null && requestLabel == null) {
							buttonLabel.gameObject.SetActive(true);
							buttonLabel.text = LORNETIALocalization.Get("!!ALLIANCE_REQUESTED_LABEL").ToUpper();
						}
						if (requestLabel != null) {
							requestLabel.gameObject.SetActive(true);
							requestLabel.text = LORNETIALocalization.Get("!!ALLIANCE_REQUESTED_LABEL").ToUpper();
						}
					} else {
						if (buttonLabel != null && requestLabel == null) {
							buttonLabel.gameObject.SetActive(true);
							buttonLabel.text = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST");
						}
						if (requestLabel != null) {
							requestLabel.gameObject.SetActive(true);
							requestLabel.text = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST");
						}
					}
					if (descriptionLabel) {
						descriptionLabel.text = LORNETIALocalization.Get("!!ALLIANCE_HELP");
					}

					if (toggleButtonGroup) {
						toggleButtonGroup.SetActive(true);
					}

					if (healthpackIcon != null) {
						healthpackIcon.SetActive(false);
					}
					if (factionIcon) {
						factionIcon.SetActive(true);
					}
					if (costLabelGroup) {
						costLabelGroup.SetActive(false);
					}
					break;
			}
		}
	}

	void Start()
	{
		// The serialized prefab is replaced by whatever FixPrefab returns before it is
		// instantiated in AnimateHealthIncrease.
		if (healVFXPrefab != null) {
			healVFXPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab (healVFXPrefab, false) as GameObject;
		}
	}

	/// <summary>
	/// Toggles the root's children, not the root itself, so Refresh's own SetActive on
	/// healthRootObject stays separate.
	/// </summary>
	public void SetHealActive(bool active){
		foreach (Transform child in healthRootObject.transform) {
			child.gameObject.SetActive (active);
		}
	}

	public void Populate(WrestlerItem wrestler, PVEPrepScreenWrestlerSlot slotScript = null) {
		mParentSlotScript = slotScript;

		this.wrestler = wrestler;

		// While ICMultiplayer is blocked, for example waiting for the HEAL_WRESTLER message set up
		// in HealWrestler, the refresh is skipped but the wrestler is still stored for the next
		// Refresh.
		if (!Singleton<ICMultiplayer>.Instance.IsBlocked ()) {
			Refresh ();
		}
	}

	public void Refresh() {
		if (wrestler == null) {
			if (healthRootObject != null && healthRootObject.activeSelf) {
				healthRootObject.SetActive (false);
			}
			return;
		}

		// The bar is not overwritten while a fill or toggle animation is running.
		if (IsAnimating()) {
			return;
		}

		int currHP = 0;
		float opponentHPFactor = 1.0f;

		QuestData activeQuestData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
		// For an opponent on the active quest, the factor is AIStatsFactors[0] of the last loadout
		// whose WrestlerID contains the group ID; later matches overwrite earlier ones.
		if (activeQuestData != null && isOpponent) {
			for(int i = 0; i < activeQuestData.SetLoadouts.Count; i++) {
				if(activeQuestData.SetLoadouts[i].WrestlerID.Contains(wrestler.Form.GroupID)) {
					opponentHPFactor = activeQuestData.SetLoadouts[i].AIStatsFactors[0];
				}
			}
		}
		// Faction feud opponents are always shown unscaled.
		if (isOpponent && wrestler.InFactionFeud) {
			opponentHPFactor = 1.0f;
		}

		// On the PVE prep screen or PVP hub panel, HP comes from GetWrestlerHealthBoost; on any
		// other screen it comes from GetWrestlerHealthWithTrainerBuffR15.
		bool showantstuff = false;
		if (Singleton<UIManager>.Instance.TopScreen() as PVEPrepScreenController) {
			showantstuff = true;
		}
		if (Singleton<UIManager>.Instance.TopScreen() as PVPHubPanel) {
			showantstuff = true;
		}

		int maxHP = wrestler.HP;
		if (showantstuff) {
			if (isOpponent) {
				currHP = (int) (Singleton<BoostController>.Instance.GetWrestlerHealthBoost(wrestler, false, isOpponent, false) * opponentHPFactor);
			} else {
				currHP = Singleton<BoostController>.Instance.GetWrestlerHealthBoost(wrestler, false, isOpponent, true);
			}
			// The factor stays 1 for the player's own wrestlers, so only opponent values change;
			// for example, a boosted max of 1000 with factor 1.5 shows as 1500.
			maxHP = (int) (Singleton<BoostController>.Instance.GetWrestlerHealthBoost(wrestler, true, isOpponent, false) * opponentHPFactor);
		} else {
			Singleton<BoostController>.Instance.GetWrestlerHealthWithTrainerBuffR15 (wrestler, out currHP, out maxHP, false);
		}

		// In a defensive slot the root is hidden, but the label, bar and state updates below still
		// run.
		if (Singleton<UIManager>.Instance.PVP_Hub_V2_Active &&
			mParentSlotScript != null &&
			mParentSlotScript.SlotMode == WrestlerSlotMode.DefensiveSS) {
			if (healthRootObject != null) {
				healthRootObject.SetActive (false);
			}
		} else {
			// At full health the group hides and returns early, leaving the state and labels as
			// they were.
			if (currHP >= maxHP) {
				if (healthRootObject != null && healthRootObject.activeSelf) {
					healthRootObject.SetActive (false);
				}
				return;
			} else {
				// The state resets to SINGLE_HEAL only when the root goes from hidden to shown; a
				// root that is already visible keeps its current state.
				if (healthRootObject != null && !healthRootObject.activeSelf) {
					healthRootObject.SetActive (true);
					currState = HealthInfoState.SINGLE_HEAL;
					if (healButton != null) {
						healButton.interactable = !wrestler.InFightCard &&
												  !wrestler.InFactionFeud;
					}
				}
			}
		}

		if (healthLabel != null) {
			// Numbers are shown when HP is above zero, for opponents, and in a fight card; at zero
			// HP a feud wrestler gets the injured label, and any other wrestler gets the injured
			// label plus the time left until recovery.
			if (currHP > 0 || isOpponent || wrestler.InFightCard) {
				healthLabel.text = string.Format("{0} / {1}", currHP, maxHP);
			} else if (wrestler.InFactionFeud || wrestler.InFightCard ) {
				healthLabel.text = LORNETIALocalization.Get("!!FC_INJURED_LABEL");
			} else {
				healthLabel.text = string.Format("{0}! {1}", LORNETIALocalization.Get("!!INJURED_LABEL"), PlayerInfoScript.BuildTimerString(wrestler.GetTimeUntilRecoveryFromInjury()));
			}
		}

		if (healthBar != null) {
			// For example, 250 of 1000 HP gives a fill of 0.25; the clamp keeps boosted values
			// above max inside 0 to 1.
			healthBar.fillAmount = Mathf.Clamp01((float)currHP/maxHP);
		}

		// Only trigger animations when user's party is opened
		// Since the request help queue could get cluttered with too many healReqs when you'r outside of the faction
		// So we only "reset" to request help when user is really inside
		if (!isOpponent && gameObject.activeInHierarchy) {
			// Zero HP moves to INJURED unless already injured or requesting help. HP above zero
			// returns from either of those to SINGLE_HEAL. MAX_HEAL falls back to SINGLE_HEAL once
			// one pack or fewer is left. StartCoroutine needs an active GameObject, hence the
			// hierarchy check.
			if (currHP == 0 && currState != HealthInfoState.INJURED && currState != HealthInfoState.REQUEST_HELP) {
				StartCoroutine (AnimateHealToggle (HealthInfoState.INJURED));
			} else if (currHP > 0 && (currState == HealthInfoState.INJURED || currState == HealthInfoState.REQUEST_HELP)) {
				StartCoroutine (AnimateHealToggle (HealthInfoState.SINGLE_HEAL));
			} else if (currState == HealthInfoState.MAX_HEAL &&
				Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack <= 1) {
				StartCoroutine (AnimateHealToggle (HealthInfoState.SINGLE_HEAL));
			}
		}

		if (!isOpponent) {
			// This runs straight away with the current state; a toggle started above refreshes
			// again itself once it has switched.
			RefreshCurrState();
		}

		// Wrestlers in a fight card or faction feud cannot be healed from here, so the whole
		// button root is hidden.
		if (wrestler.InFightCard || wrestler.InFactionFeud) {
			if (healButtonRoot != null) {
				healButtonRoot.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Writes the cost label as packs used over packs owned, green when affordable and red "1/0"
	/// when none are owned, and the matching description; REQUEST_HELP has no cost.
	/// </summary>
	void RefreshCurrState() {
		bool isFullHeal = true; // default to true to prevent the cost to heal/max heal button
		int maxHealHealthPackCount = 0;
		int healthPackCount = 0;
		switch (currState) {
			case HealthInfoState.INJURED:
				healthPackCount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;
				if (healthPackCount > 0) {
					if (costLabel != null) {
						costLabel.text = string.Format("<color=lime>1</color>/{0}", healthPackCount);
					}
				} else if (costLabel != null) {
					costLabel.text = "<color=red>1</color>/0";
				}
				break;
			case HealthInfoState.MAX_HEAL:
				// Cost is the pack count needed to reach full health, capped at the packs owned;
				// the description is that count times HealthPackHealAmount, for example 3 packs at
				// 200 gives "+600 HP".
				maxHealHealthPackCount = GetMaxHealHealthPackCount(out isFullHeal);
				healthPackCount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;
				if (costLabel != null) {
					costLabel.text = string.Format("<color=lime>{0}</color>/{1}", maxHealHealthPackCount, healthPackCount);
				}
				if (descriptionLabel != null) {
					descriptionLabel.text = string.Format("+{0:n0} {1}", maxHealHealthPackCount*MiscParams.HealthPackHealAmount, LORNETIALocalization.Get("!!HP"));
				}
				break;
			case HealthInfoState.SINGLE_HEAL:
				maxHealHealthPackCount = GetMaxHealHealthPackCount(out isFullHeal);
				healthPackCount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;
				if (healthPackCount > 0) {
					if (costLabel != null) {
						costLabel.text = string.Format("<color=lime>1</color>/{0}", healthPackCount);
					}
				} else if (costLabel != null) {
					costLabel.text = "<color=red>1</color>/0";
				}
				if (descriptionLabel != null) {
					descriptionLabel.text = string.Format("+{0:n0} {1}", MiscParams.HealthPackHealAmount, LORNETIALocalization.Get("!!HP"));
				}
				if (toggleButtonGroup) {
					// Toggling to max heal only makes sense when it would use more than one pack.
					toggleButtonGroup.SetActive(maxHealHealthPackCount > 1);
				}
				break;
			case HealthInfoState.REQUEST_HELP:
				break;
		}
	}

	public bool IsAnimating() {
        return isAnimating;
	}

    /// <summary>
    /// Returns true and takes the lock only when it was free; the coroutines poll it once per frame
    /// until they get it.
    /// </summary>
    bool AcquireAnimationLock()
    {
        if (isAnimating)
		{
			return false;
		}
        isAnimating = true;
        return true;
    }

    /// <summary>
    /// Does nothing unless the wrestler still has time left until full health. With packs owned it
    /// heals at once. Without packs it looks up the hard-currency-to-pack conversion entry and
    /// offers a conversion if the player can afford it, or a purchase prompt whose callback is
    /// HealWrestler; if that entry is missing, nothing happens.
    /// </summary>
    void OnClickHealWrestler(bool maxHeal, MessageCallback callback)
    {
        isMaxHeal = maxHeal;
        healCallback = callback;
        var resData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

		if (wrestler.GetTimeUntilFullHealth() > 0) {
			if (resData.HealthPack > 0) {
                HealWrestler();
            } else {
                StoreData data = StoreDataManager.Instance.GetData("Conversion_HC_to_HP_1");
                if (data != null) {
                    int hcCost = data.CurrencyCountFrom;
                    if (resData.HardCurrency >= hcCost) {
                        Singleton<StoreConfirmModals>.Instance.ShowConversionItemConfirmModal(HealthPackConvertConfirmModalCallback, data, data);
                    } else {
                        string title = LORNETIALocalization.Get("!!Wrestler_Resurrect");
                        string body = LORNETIALocalization.Get("!!Wrestler_Resurrect_Body");
                        // Fills in the localized body's cost, currency and wrestler name
                        // placeholders.
                        body = body.Replace("<cost>", hcCost.ToString());
                        body = body.Replace("<currency>", LORNETIALocalization.Get("!!CURRENCY_HARD"));
                        body = body.Replace("<name>", wrestler.Form.Name);

                        Singleton<SimplePopupController>.Instance.ShowHardCurrencyPurchasePrompt(body,
                            LORNETIALocalization.Get("!!CURRENCY_CASH_HEALTHPACK_PURCHASE"),
                            hcCost,
                            HealWrestler,
                            true, title,
                            new WPAnalyticsManager.ProposalContext(
                                WPAnalyticsManager.ProposalLocationType.roster,
                                "revive"));
                    }
                }
            }
        }
	}

	/// <summary>
	/// param is the StoreData passed as the modal's extra argument in OnClickHealWrestler.
	/// </summary>
	void HealthPackConvertConfirmModalCallback(bool confirmed, object param) {
		if (confirmed) {
			var item = param as StoreData;
			var packId = item.ID;
			if (item != null) {
				Singleton<CurrencyManager>.Instance.ConvertCurrency(packId, CurrencyConversionCallBack);
            } else {
                Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"),
                    LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"));
            }
		}
	}

	void CurrencyConversionCallBack(bool _success, Dictionary<string, object> _dict) {
		if (_success) {
			// Was successful, optionally do some extra code.
		}
	}

	/// <summary>
	/// SINGLE_HEAL and INJURED both send a single heal, MAX_HEAL sends a max heal, and each success
	/// callback animates the bar to the wrestler's new HP ratio. REQUEST_HELP needs the player to
	/// be in an alliance with a real name; otherwise it shows a join prompt.
	/// </summary>
	public void OnClickHeal () {
		bool hasInjury = false;
		switch(currState){
			case HealthInfoState.SINGLE_HEAL:
			case HealthInfoState.INJURED:
				hasInjury = wrestler.IsInjured();
                OnClickHealWrestler(false, (success, dict) =>
				{
					if (!success)
					{
						LORNETIADebug.LogCriticalError("HealWrestler Fail");
						return;
					}
					// The target is read inside the callback so that it reflects the HP after the
					// server has applied the heal.
					StartCoroutine(AnimateHealthIncrease((float)wrestler.GetCurrentHP() / wrestler.HP));
				});

				break;
			case HealthInfoState.MAX_HEAL:
				bool isFullHeal = true;
				int maxHealHealthPackCount = GetMaxHealHealthPackCount(out isFullHeal);
				hasInjury = wrestler.IsInjured();
                int healthPackCount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;

                OnClickHealWrestler(true, (success, dict) =>
                {
                    if (!success)
                    {
                        LORNETIADebug.LogCriticalError("MaxHealWrestler Fail");
                        return;
                    }
                    StartCoroutine(AnimateHealthIncrease((float)wrestler.GetCurrentHP() / wrestler.HP));
                });
				break;
			case HealthInfoState.REQUEST_HELP:
				if (!Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName()) {
					Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!ALLIANCE_JOIN_PROMPT_TITLE"), LORNETIALocalization.Get("!!ALLIANCE_JOIN_PROMPT_MESSAGE"));
					break;
				}

				Multiplayer.Multiplayer.SendHealRequest(wrestler, OnSendHealRequestCallback);
				break;
		}
	}

	/// <summary>
	/// On success, disables the button and shows the requested label (not upper-cased, unlike the
	/// setter); on failure nothing changes.
	/// </summary>
	void OnSendHealRequestCallback(bool success, Dictionary<string, object> dict) {
		if (success) {
			if (buttonLabel != null) {
				buttonLabel.gameObject.SetActive(false);
			}
			if (requestLabel != null) {
				requestLabel.gameObject.SetActive(false);
			}

			if (healButton != null) {
				healButton.interactable = false;
			}

			if (currState == HealthInfoState.REQUEST_HELP) {
				if (buttonLabel != null && requestLabel == null) {
					buttonLabel.gameObject.SetActive(true);
					buttonLabel.text = LORNETIALocalization.Get("!!ALLIANCE_REQUESTED_LABEL");
				}
				if (requestLabel != null) {
					requestLabel.gameObject.SetActive(true);
					requestLabel.text = LORNETIALocalization.Get("!!ALLIANCE_REQUESTED_LABEL");
				}
			}
		}
	}

    /// <summary>
    /// Builds either the max or the single heal message with the stored callback, blocks
    /// ICMultiplayer until HEAL_WRESTLER arrives, and only then executes it, so the block is in
    /// place before the request goes out.
    /// </summary>
    void HealWrestler() {
        var execTime = (isMaxHeal) 
            ? Multiplayer.Multiplayer.HealWrestlerMax(Singleton<SessionManager>.Instance.theSession, wrestler.Form.ID, healCallback)
            : Multiplayer.Multiplayer.HealWrestler(Singleton<SessionManager>.Instance.theSession, wrestler.Form.ID, healCallback);

		Singleton<ICMultiplayer>.Instance.BlockTillMessage (ICMPMessageType.HEAL_WRESTLER, null, execTime);

		execTime.Execute();
	}

	/// <summary>
	/// Flips between the paired states: SINGLE_HEAL with MAX_HEAL, and INJURED with REQUEST_HELP.
	/// </summary>
	public void OnClickToggleHealButton () {
		switch(currState){
			case HealthInfoState.SINGLE_HEAL:
				StartCoroutine(AnimateHealToggle(HealthInfoState.MAX_HEAL));
				break;
			case HealthInfoState.MAX_HEAL:
				StartCoroutine(AnimateHealToggle(HealthInfoState.SINGLE_HEAL));
				break;
			case HealthInfoState.INJURED:
				StartCoroutine(AnimateHealToggle(HealthInfoState.REQUEST_HELP));
				break;
			case HealthInfoState.REQUEST_HELP:
				StartCoroutine(AnimateHealToggle(HealthInfoState.INJURED));
				break;
		}
	}

	/// <summary>
	/// Waits for the lock, plays the hide tween and waits for it to end, switches state and
	/// refreshes the text while hidden, then plays the show tween. After releasing the lock,
	/// entering REQUEST_HELP clears the alliance heal request data.
	/// </summary>
	IEnumerator AnimateHealToggle(HealthInfoState newState) {
		while (!AcquireAnimationLock()) {
			yield return null;
		}

		if (hideDescriptionTween) {
			hideDescriptionTween.Play();
			while (hideDescriptionTween != null &&
				hideDescriptionTween.Tweens != null &&
				hideDescriptionTween.AnyTweenPlaying()) {
				yield return null;
			}
		}

		currState = newState;
		RefreshCurrState();

		if (showDescriptionTween) {
			showDescriptionTween.Play();
			while (showDescriptionTween != null && showDescriptionTween.Tweens != null && showDescriptionTween.AnyTweenPlaying()) {
				yield return null;
			}
		}

		isAnimating = false;

		if (currState == HealthInfoState.REQUEST_HELP) {
			Singleton<AllianceManager>.Instance.UpdateHealRequestData(null);
		}
	}

	/// <summary>
	/// Counts the packs needed to reach max HP, plus HealthPackRemoveInjuryCost when at zero,
	/// capped at the packs owned; isFullHeal is false only when the cap applied. With max 1000,
	/// zero HP, a heal amount of 300 and a hypothetical injury cost of 2, it gives 2 +
	/// ceil(1001/300) = 6.
	/// </summary>
	int GetMaxHealHealthPackCount(out bool isFullHeal) {
		int currHP = wrestler.GetCurrentHP();
		int maxHP = wrestler.HP;
		int maxHealHealthPackCount = 0;
		if (currHP == maxHP) {
			maxHealHealthPackCount = 0;
			isFullHeal = true;
        } else {
			int rawHealAmount = maxHP - currHP;
			if (currHP == 0) {
				maxHealHealthPackCount = MiscParams.HealthPackRemoveInjuryCost;
				// At zero HP one extra point is counted; with max 1000 and a heal amount of 250
				// this gives ceil(1001/250) = 5 rather than 4.
				rawHealAmount = rawHealAmount + 1;
			}
			maxHealHealthPackCount = maxHealHealthPackCount +
				(int)Mathf.Ceil((float)rawHealAmount / (float)MiscParams.HealthPackHealAmount);

			int healthPackCount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack;
            if(healthPackCount < maxHealHealthPackCount) {
                maxHealHealthPackCount = healthPackCount;
				isFullHeal = false;
			} else {
				isFullHeal = true;
			}
        }

		return maxHealHealthPackCount;
	}

	/// <summary>
	/// Plays the fill sound and spawns the VFX, then eases the fill from its current value toward
	/// targetFill along the curve, clamping any overshoot. The loop ends only when the fill reaches
	/// targetFill, so the curve's final value must be at least 1; a target at or below the current
	/// fill skips the loop.
	/// </summary>
	IEnumerator AnimateHealthIncrease(float targetFill) {
		while (!AcquireAnimationLock()) {
			yield return null;
		}

		float duration = HEAL_FILL_ANIMATION_DURATION;
        float startFill = healthBar.fillAmount;
        float totalTime = 0.0f;
        float addedFill = 0.0f;

        if (healthBarFill != null) {
            healthBarFill.Play();
        }
        if (healVFXRoot != null && healVFXPrefab != null) {
            healVFXRoot.InstantiateAsChild(healVFXPrefab);
        }
		while (healthBar.fillAmount < targetFill) {
            totalTime += Time.deltaTime;
            addedFill = Mathf.Lerp(startFill, targetFill, healFillAnimCurve.Evaluate(totalTime/duration));
            healthBar.fillAmount = addedFill;

			if (healthBar.fillAmount > targetFill) {
				healthBar.fillAmount = targetFill;
			}

			yield return null;
		}

        // The full-health sound plays only when the heal ends with the bar full.
        if (healthBar.fillAmount >= 1.0f && healthBarFull != null) {
            healthBarFull.Play();
        }

		isAnimating = false;
	}
}
