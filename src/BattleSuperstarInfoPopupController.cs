/*
 * Drives the superstar info popup: name and title, per-gem damage values, health, and a list of
 * active boosts. `Show` stores the wrestler, fills these sections, then plays a sound and the show
 * tween; in the battle scene `Update` refreshes health every frame. Boost entries are gathered
 * into `ActiveBoosts`, either from RPS, link and synergy boosts or, when the dev trainer is
 * active, from buffs converted to `Boost` records. `UpdateBoostList` then lays them out as tiles.
 * Gem values come from the live player state in battle, or outside battle from the wrestler's
 * stats with badge bonuses and boost scaling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORNETIALite;

/// <summary>
/// Display record for one boost tile; `ToString` returns the benefit text.
/// </summary>
public class Boost {
	public Sprite Icon;
	public string BoostBenefit;
	public int Rarity;
	public WrestlerTier Tier;

	/// <summary>
	/// Default rarity 0 makes the tile hide its star grid.
	/// </summary>
	public Boost(Sprite icon, string benefit, int rarity = 0, WrestlerTier tier = WrestlerTier.Gold) {
		Icon = icon;
		BoostBenefit = benefit;
		Rarity = rarity;
		Tier = tier;
	}

	public override string ToString() {
		return BoostBenefit;
	}
}

public class BattleSuperstarInfoPopupController : MonoBehaviour {
	
	private WrestlerItem Wrestler;
	
	public UITweenController ShowTweens;
	public UITweenController HideTweens;
	
	public LORNETIAText SuperstarNameLabel;
	public LORNETIAText SuperstarNicknameLabel;
	public GameObject BoostExpandableList;
	public GameObject BoostScrollableList;
	public GameObject BoostScrollableParent;
	public GameObject BoostTileObject;
	public GameObject NoBoostsObject;

	/// <summary>
	/// Rebuilt by `UpdateActiveBoosts` or `UpdateActiveBuffs` and read by `UpdateBoostList`.
	/// </summary>
	private List<Boost> ActiveBoosts = new List<Boost>();
	private IEnumerable<BuffData> ActiveBuffs = new List<BuffData>();

	public LORNETIAText GemValuePower;
	public LORNETIAText GemValueAttack;
	public LORNETIAText GemValueAgility;
	public LORNETIAText GemValueTechnique;
	public LORNETIAText GemValueResilience;
	public LORNETIAText GemValueCheat;

	public LORNETIAText HealthValue;
	public UnityEngine.UI.Image HealthBar;

	public AudioClip ShowSound;
	public AudioClip HideSound;

	/// <summary>
	/// Remembered so `Update` refreshes the health of the same side that was shown.
	/// </summary>
	private bool isOpp = false;

	public void Show(WrestlerItem wrestlerItem, bool isOpponent = false) {
		Wrestler = wrestlerItem;
		// A null wrestler also clears the field, which stops `Update` from refreshing health; the
		// UI is left untouched.
		if (Wrestler == null) return;

		isOpp = isOpponent;

		UpdateWrestlerInfo(Wrestler, isOpponent);
		UpdateSuperstarHealth(isOpponent);

		if (Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.DevTrainer_Active) {
			UpdateActiveBuffs(isOpponent);
		} else {
			UpdateActiveBoosts(isOpponent);
		}

		Singleton<LORNETIASoundPlayer>.Instance.Play(ShowSound);
		if (ShowTweens != null) {
			ShowTweens.Play();
		}
	}

	/// <summary>
	/// Labels read the `Wrestler` field while the stats use the `wrestler` parameter; `Show` passes
	/// the same object to both. The title colour needs at least one innate card.
	/// </summary>
	public void UpdateWrestlerInfo(WrestlerItem wrestler, bool isOpponent = false) {
		SuperstarNameLabel.text = Wrestler.Form.Name;
		SuperstarNicknameLabel.text = Wrestler.Form.Title;
		SuperstarNicknameLabel.color = Wrestler.Form.InnateCards[0].GetGemColorForText();

		int blackValue = 0;
		int redValue = 0;
		int blueValue = 0;
		int greenValue = 0;
		int yellowValue = 0;
		int purpleValue = 0;

		
		// In battle, each gem's value is the damage a single gem of that colour would deal for the
		// live player state (index 1 opponent, 0 player), truncated to int. A null state returns
		// and leaves the old numbers shown.
		if (Singleton<WPGame>.HasInstance) {
			PlayerState playerState = null;
			
			// Determine which playerState object to use
			if (isOpponent) {
				playerState = Singleton<WPGame>.Instance.Players[1];
			} else {
				playerState = Singleton<WPGame>.Instance.Players[0];
			}
			
			if (playerState == null) {
				return;
			}

			blackValue = (int)PZGameBlock.CalculateDamage(playerState, GemType.Black, 1);
			redValue = (int)PZGameBlock.CalculateDamage(playerState, GemType.Red, 1);
			blueValue = (int)PZGameBlock.CalculateDamage(playerState, GemType.Blue, 1);
			greenValue = (int)PZGameBlock.CalculateDamage(playerState, GemType.Green, 1);
			yellowValue = (int)PZGameBlock.CalculateDamage(playerState, GemType.Yellow, 1);
			purpleValue = (int)PZGameBlock.CalculateDamage(playerState, GemType.Purple, 1);
		} else {
			// Outside battle, each stat plus its badge bonus is floored at 0: ATK 50 with a −60
			// badge bonus shows 0. The colour mapping is black ATK, red PWR, blue AGI, green TEC,
			// yellow RES and purple CHT.
			float bvalue = Mathf.Max(0, wrestler.ATK + CalculateStatBonus(wrestler, WrestlerStat.ATK));
			float rvalue = Mathf.Max(0, wrestler.PWR + CalculateStatBonus(wrestler, WrestlerStat.PWR));
			float bLvalue = Mathf.Max(0, wrestler.AGI + CalculateStatBonus(wrestler, WrestlerStat.AGI));
			float gvalue = Mathf.Max(0, wrestler.TEC + CalculateStatBonus(wrestler, WrestlerStat.TEC));
			float yvalue = Mathf.Max(0, wrestler.RES + CalculateStatBonus(wrestler, WrestlerStat.RES));
			float pvalue = Mathf.Max(0, wrestler.CHT + CalculateStatBonus(wrestler, WrestlerStat.CHT));
			
			// The RPS bonus comes from the wrestler's first stable and applies only with an RPS
			// advantage.
			int increaseRPS = wrestler.HasRPSAdvantage ? (int)RPSDataManager.Instance.GetRPSBonus(wrestler.Form.Stables[0].ID) : 0;

			if (isOpponent) {
				QuestLoadoutData loadout = null;
				PVEPrepScreenController prepScreen = Singleton<UIManager>.Instance.TryGetScreen<PVEPrepScreenController>();
				if (prepScreen != null) {
					QuestData qd = prepScreen.Quest;
					if (qd != null) {
						if (isOpponent) {
							// No break, so when several loadouts contain the group ID, the last
							// one wins.
							for (int i = 0; i < qd.SetLoadouts.Count; i++) {
								if (qd.SetLoadouts[i].WrestlerID.Contains(Wrestler.Form.GroupID)) {
									loadout = qd.SetLoadouts[i];
								}
							}
						}
					}
				}

				if (loadout != null) {
					// Loadout factor slots 1, 4, 5, 6, 7 and 8 scale ATK, PWR, AGI, TEC, RES and
					// CHT, rounded up. An ATK of 41 with factor 1.1 becomes ceil(45.1) = 46, while
					// slot 0 is used for health.
					bvalue = Mathf.CeilToInt(bvalue * loadout.AIStatsFactors[1]);
					bLvalue = Mathf.CeilToInt(bLvalue * loadout.AIStatsFactors[5]);
					gvalue = Mathf.CeilToInt(gvalue * loadout.AIStatsFactors[6]);
					yvalue = Mathf.CeilToInt(yvalue * loadout.AIStatsFactors[7]);
					pvalue = Mathf.CeilToInt(pvalue * loadout.AIStatsFactors[8]);
					rvalue = Mathf.CeilToInt(rvalue * loadout.AIStatsFactors[4]);
				}

				
			}
			// The boost controller applies boosts and the RPS increase to each scaled stat and
			// returns the shown integer.
			blackValue = Singleton<BoostController>.Instance.GetWrestlerDamageBoost(wrestler, bvalue, false, GemType.Black, isOpponent, increaseRPS);
			redValue = Singleton<BoostController>.Instance.GetWrestlerDamageBoost(wrestler, rvalue, false, GemType.Red, isOpponent, increaseRPS);
			blueValue = Singleton<BoostController>.Instance.GetWrestlerDamageBoost(wrestler, bLvalue, false, GemType.Blue, isOpponent, increaseRPS);
			greenValue = Singleton<BoostController>.Instance.GetWrestlerDamageBoost(wrestler, gvalue, false, GemType.Green, isOpponent, increaseRPS);
			yellowValue = Singleton<BoostController>.Instance.GetWrestlerDamageBoost(wrestler, yvalue, false, GemType.Yellow, isOpponent, increaseRPS);
			purpleValue = Singleton<BoostController>.Instance.GetWrestlerDamageBoost(wrestler, pvalue, false, GemType.Purple, isOpponent, increaseRPS);
		}
			
		GemValueAttack.text = blackValue.ToString();
		GemValuePower.text = redValue.ToString();
		GemValueAgility.text = blueValue.ToString();
		GemValueTechnique.text = greenValue.ToString();
		GemValueResilience.text = yellowValue.ToString();
		GemValueCheat.text = purpleValue.ToString();
	}

	/// <summary>
	/// Sums what each badge effect of script type `WrestlerStat` returns for the requested stat,
	/// passed in by name in the parameter dictionary. Null badges, forms and results add nothing. A
	/// non-null result must be a boxed float, since unboxing any other type throws.
	/// </summary>
	private float CalculateStatBonus(WrestlerItem wrestler, WrestlerStat stat) {
		float bonus = 0;

		Dictionary<string, object> parameter = new Dictionary<string, object>();
		parameter["WrestlerStat"] = stat;

		foreach (var badgeItem in wrestler.BadgeSet) {
			if (badgeItem == null || badgeItem.Form == null) {
				continue;
			}
			
			for (int i = 0; i < badgeItem.Form.Effects.Length; ++i) {
				BadgeData.EffectInfo tempEffect = badgeItem.Form.Effects[i];
				
				if (tempEffect.ScriptType == BadgeItem.ScriptType.WrestlerStat) {
					object result = badgeItem.CallScriptFunction(i, parameter);
					if (result != null) {
						float value = (float)result;
						bonus += value;					
					}
				}
			}
		}
		return bonus;
	}
		

	void Update() {
		if ((LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle) && Wrestler != null) {
			UpdateSuperstarHealth(isOpp);
		}
	}

	/// <summary>
	/// For an opponent in the current quest, `factorAI` comes from loadout slot 0 (last match
	/// wins); Faction Feud resets it to 1. In battle, HP is the live value; outside, it is boosted
	/// health, scaled for opponents. Max HP is always scaled.
	/// </summary>
	public void UpdateSuperstarHealth(bool isOpponent = false) {
		float factorAI = 1f;
		
		QuestData currentQuestData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
		
		if (currentQuestData != null) {
			if (isOpponent) {
				for (int i = 0; i < currentQuestData.SetLoadouts.Count; i++) {
					if (currentQuestData.SetLoadouts[i].WrestlerID.Contains(Wrestler.Form.GroupID)) {
						factorAI = currentQuestData.SetLoadouts[i].AIStatsFactors[0];
					}
				}
			}
		}

		if (Wrestler.InFactionFeud) {
			factorAI = 1f;
		}

		int hp = 0;
		if(LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() == SceneFlowManager.Scene.Battle) {
			if(isOpponent) {
				hp = (int)Singleton<WPGame>.Instance.Players[1].HP;
			} else {
				hp = (int)Singleton<WPGame>.Instance.Players[0].HP;
			}
		} else if(isOpponent) {
			hp = (int)(Singleton<BoostController>.Instance.GetWrestlerHealthBoost(Wrestler, false, isOpponent, false) * factorAI);
		} else {
			hp = (int)Singleton<BoostController>.Instance.GetWrestlerHealthBoost(Wrestler, false, isOpponent, true);
		}
		
		
		
		int maxHp = (int)(Singleton<BoostController>.Instance.GetWrestlerHealthBoost(Wrestler, true, isOpponent, false) * factorAI);
		// HP 150 of 200 fills 0.75 and reads "150 / 200"; the clamp caps overhealed values, so 250
		// of 200 fills 1.
		float percent = Mathf.Clamp01((float)hp / maxHp);
		HealthValue.text = hp.ToString() + " / " + maxHp.ToString();
		HealthBar.fillAmount = percent;
	}

	/// <summary>
	/// Boosts are listed in order: RPS, then link, then synergy. Synergy always applies for the
	/// player, but for an opponent only in PVP.
	/// </summary>
	public void UpdateActiveBoosts(bool isOpponent) {
		ActiveBoosts.Clear();
		// RPS
		if (Wrestler.HasRPSAdvantage) {
			ActiveBoosts.Add(Wrestler.RPSBoostBonus);
		}
		
		// Link
		var link = Singleton<LinkBonusController>.Instance.GetLinkBoostWithWrestler(Wrestler, isOpponent);
		if (link != null) {
			ActiveBoosts.Add(link);
		}

		// Synergy
		if (!isOpponent || Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) {
			var synergyBoosts = Singleton<BoostController>.Instance.GetBoostsForWrestler(Wrestler, isOpponent);
			
			for (int i = 0; i < synergyBoosts.Count; i++) {
				ActiveBoosts.Add(synergyBoosts[i]);
			}
		}
		UpdateBoostList();
	}

	public void UpdateActiveBuffs(bool isOpponent) {
		ActiveBuffs = null;
		if (Singleton<BoostController>.HasInstance) {
			int playerNdx = 0;
			if (isOpponent)
				playerNdx = 1;

			if (LORNETIASingleton<SceneFlowManager>.Instance.InBattleScene()) {
				// In battle, buffs come from the live player index; elsewhere, preview buffs are
				// looked up by the wrestler's group ID.
				ActiveBuffs = Singleton<BoostController>.Instance.GetCurrentBuffsInBattle(playerNdx);
			} else {
				ActiveBuffs = Singleton<BoostController>.Instance.GetPreviewBuffs(playerNdx, Wrestler.Form.SSGroup.ID);
			}

			ActiveBoosts.Clear();
			if (ActiveBuffs != null) {
				foreach (var b in ActiveBuffs) {
					Sprite sp = b.spIcon;
					if(sp == null &&
						!string.IsNullOrEmpty(b.IconName)) {
						// Falls back to loading the icon by name when the buff has no sprite.
						sp = (Sprite)LORNETIAResourceManager.Instance.LoadResource(b.IconName, typeof(Sprite));
					}

					Boost temp = null;
					// An opponent's trainer buffs use the AI-facing description.
					if (isOpponent && b.Source == BuffData.BuffSource.Trainer) {
						temp = new Boost(sp, b.DescAI, b.TrainerRarity, b.TrainerTier);
					} else {
						temp = new Boost(sp, b.Desc, b.TrainerRarity, b.TrainerTier);
					}
					
					ActiveBoosts.Add(temp);
				}
			}
		}

		UpdateBoostList();
	}

	/// <summary>
	/// Clears both lists, then picks a layout by count: 1–3 boosts go to the expandable list, more
	/// than 3 enable the scrollable parent and list, and 0 shows the placeholder. For example, 2
	/// boosts use the expandable list and 5 use the scrollable one.
	/// </summary>
	public void UpdateBoostList() {
		ResetListObject(BoostExpandableList);
		ResetListObject(BoostScrollableList);
		NoBoostsObject.SetActive(false);
		
		if (ActiveBoosts.Count > 0 && ActiveBoosts.Count <= 3) {
			BoostExpandableList.SetActive(true);
			foreach (var boost in ActiveBoosts) {
				GameObject boostTileObject = BoostExpandableList.InstantiateAsChild(BoostTileObject);
				BattleSuperstarInfoBoostTileController boostTileController = boostTileObject.GetComponent<BattleSuperstarInfoBoostTileController>();
				boostTileController.Populate(boost.Icon, boost.BoostBenefit, boost.Rarity, boost.Tier);
			}
		} else if (ActiveBoosts.Count > 3) {
			BoostScrollableParent.SetActive(true);
			BoostScrollableList.SetActive(true);
			foreach (var boost in ActiveBoosts) {
				GameObject boostTileObject = BoostScrollableList.InstantiateAsChild(BoostTileObject);
				BattleSuperstarInfoBoostTileController boostTileController = boostTileObject.GetComponent<BattleSuperstarInfoBoostTileController>();
				boostTileController.Populate(boost.Icon, boost.BoostBenefit, boost.Rarity, boost.Tier);
			}
		} else {
			NoBoostsObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Destroys previously spawned tiles and hides the container, so repeated refreshes never stack
	/// duplicate tiles.
	/// </summary>
	void ResetListObject(GameObject g)
	{
		g.transform.DestroyAllChildren();
		g.SetActive(false);
	}
	
	public void HideAndDestroy()
	{
		Singleton<LORNETIASoundPlayer>.Instance.Play(HideSound);
		
		if (HideTweens != null)
		{
			// Destruction waits for the hide tween to finish; without a hide tween the object is
			// destroyed at once.
			HideTweens.PlayWithCallback(() => { Destroy(gameObject); });
		}
		else 
		{
			Destroy(gameObject);
		}

	}

	public void HeroPortraitCloseInfo() {
		// Climbs two levels up the hierarchy and searches that object's children for the portrait;
		// it needs both a parent and a grandparent to exist.
		HeroPortraitScript h = transform.parent.transform.parent.gameObject.GetComponentInChildren<HeroPortraitScript>();

		if (h != null) {
			h.OnCloseSuperstarInfo();
		}

	}
}
