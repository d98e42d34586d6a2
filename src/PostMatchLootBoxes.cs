/*
 * Builds the loot-box reveal as one PostMatchRevealCommand. It populates the title and box labels,
 * shows the boxes, and opens, jams or skips each box against RewardManager's loot count. It then
 * ends with a branch chosen by the controller's flowType: an animated fame tally for VS victory,
 * an animated health regain for faction-feud victory, or a plain pause otherwise. The true flags
 * passed to Add mark where one SkipToNext tap stops.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Commands;

public class PostMatchLootBoxes : PostMatchReveal {
	/// <summary>
	/// Holds the UI parts of one box. Boxes are matched to reward thresholds and looted items by
	/// array index.
	/// </summary>
	[System.Serializable]
	public class LootBox {
		public UITweenController openTween;
		public UITweenController stuckTween;
		public Text label;
		public RectTransform rewardSpawnPoints;
	}

	[SerializeField] private UITweenController lootBoxesShowTween;
	[SerializeField] private UITweenController lootBoxesHideTween;
	[SerializeField] private LootBox[] LootBoxes;
	[SerializeField] private Text lootBoxesTitle;
	
	[Header("Fame")]
	[SerializeField] private Text winStreakCount;
	[SerializeField] private Text winStreakBonus;
	[SerializeField] private Text famePointsTotal;
	
	[SerializeField] private UITweenController fameShowTween;
	[SerializeField] private UITweenController fameHideTween;
	
	[SerializeField] private Text healthRegained;
	
	[SerializeField] private UITweenController healthRegenShowTween;
	[SerializeField] private UITweenController healthRegenHideTween;
	
	[Header("Health bonus")]
	[SerializeField] private float healthRegainedDuration = 0.5f;
	
	[Header("Pauses")]
	[SerializeField] private float pauseAfterIntro = 1f;
	[SerializeField] private float pauseBetweenLootBoxOpen = 1f;
	[SerializeField] private float pauseBeforeOutro = 1f;
	
	private void Start () {
		// Starts the label empty so no stale text shows before the health animation writes it.
		healthRegained.text = string.Empty;
	}
	
	/// <summary>
	/// Builds the step list up front. Values such as the loot count are read inside lambdas that
	/// are not called during Create.
	/// </summary>
	public override PostMatchRevealCommand Create  (PostMatchController_r16 controller) {
		PostMatchRevealCommand reveal = new PostMatchRevealCommand();
		// Until the tutorial is complete, the reveal has no steps.
		if(!Singleton<TutorialController>.Instance.IsFTUEComplete()){
			return reveal;
		}
		reveal.Add(new ActionCommand(() => {
			PopulateTitle(controller);
			PopulateLootboxRewards();
		}));
		
		reveal.Add(new ParallelCommand(
			new UITweenCommand(controller.flashUpTween),
			new UITweenCommand(lootBoxesShowTween)
		));
		
		// Marked as a skip point, so the first tap ends at least the intro and this pause.
		reveal.Add(new WaitCommand(pauseAfterIntro), true);
		
		// Each box is added as its own skip point, so one tap finishes one box.
		for (int i = 0; i < LootBoxes.Length; i++) {
			LootBox lootBox = LootBoxes[i];

			// Copies i because every lambda in a C# for loop captures the same shared i. Without
			// the copy, all conditions would read the final value.
			int index = i;
			
			// Looted
			reveal.Add(new ConditionalCommand(
				() => { return index < RewardManager.GetLootCount(); },
				new SerialCommand(
					new UITweenCommand(lootBox.openTween),
					new WaitCommand(pauseBetweenLootBoxOpen)),
			
			// Stuck
			new ConditionalCommand(
				() => { return index == RewardManager.GetLootCount(); },
				new UITweenCommand(lootBox.stuckTween),
				// Not looted
				new WaitCommand(0f))), true);
			
		}

		if (controller.flowType == typeof(PostMatchVSVictoryFlow)) {
			reveal.Add(new ActionCommand(() => {
				PopulatePrevFame(controller);
			}));
			
			// Added without a skip point, so a tap that ends the fame count carries on through the
			// following pause.
			reveal.Add(new ParallelCommand(
				new UITweenCommand(fameShowTween),
				
				new CoroutineCommand(() => {
					return AnimateFameEarned(controller);
				}, () => {
					// Writes the final values that AnimateFameEarned counts up to.
					PopulateFameEarned(controller);
				}
				)), false);
			
			reveal.Add(new WaitCommand(pauseBeforeOutro), true);
			
			reveal.Add(new ParallelCommand(
				new UITweenCommand(fameHideTween),
				new UITweenCommand(controller.flashDownTween),
				new UITweenCommand(lootBoxesHideTween)), true);

		} else if (controller.flowType == typeof(PostMatchFactionFeudVictoryFlow)) { 
			// Passes false here so one tap runs on through the show tween and the count, and stops
			// after the pause.
			reveal.Add(new UITweenCommand(healthRegenShowTween), false);

			reveal.Add(new CoroutineCommand(() => {
				return AnimateHealth(controller);
				},
				() => {
				PopulateHealth(controller);
				}
				), false);

			reveal.Add(new WaitCommand(pauseBeforeOutro), true);
			reveal.Add(new ParallelCommand(
				new UITweenCommand(healthRegenHideTween),
				new UITweenCommand(controller.flashDownTween),
				new UITweenCommand(lootBoxesHideTween)), true);			
		} else {
			// No fame or health panel is used here; the boxes only wait and then hide.
			reveal.Add(new WaitCommand(pauseBeforeOutro), false);
			
			reveal.Add(new ParallelCommand(
				new UITweenCommand(controller.flashDownTween),
				new UITweenCommand(lootBoxesHideTween)), true);
		}

		return reveal;
	}

	/// <summary>
	/// Uses the same three-way flowType split as Create, so the title matches the ending that
	/// plays.
	/// </summary>
	void PopulateTitle (PostMatchController_r16 controller) {
		if (controller.flowType == typeof(PostMatchVSVictoryFlow)) {
			lootBoxesTitle.text = LORNETIALocalization.Get ("!!PM_FAME");
		} else if (controller.flowType == typeof(PostMatchFactionFeudVictoryFlow)) { 
			lootBoxesTitle.text = LORNETIALocalization.Get ("!!PM_HEALTH_BONUS");
		} else {
			lootBoxesTitle.text = LORNETIALocalization.Get ("!!PM_LOOT_BOXES");
		}
	}

	/// <summary>
	/// Labels each box as earned, or with progress toward its threshold. The loop stops at the
	/// shorter of the threshold list and the LootBoxes array.
	/// </summary>
	void PopulateLootboxRewards () {
		int lootgemcount = RewardManager.GetDestroyedLootGemCount();
		
		for (int i = 0; i < RewardManager.GetListOfRequiredGemCount().Count; i++) {
			if (LootBoxes.Length <= i) {
				break;
			}
			
			LootBox lootbox = LootBoxes[i];
			int gemscalc = RewardManager.GetListOfRequiredGemCount()[i];

			// The thresholds are cumulative gem totals, and a box counts as earned once the
			// destroyed-gem count reaches its threshold.
			if (gemscalc <= lootgemcount) {
				lootbox.label.text = LORNETIALocalization.Get("!!PM_EARNED");

				// Only spawns a prize when a looted item exists at the same index. Its spawn point
				// is faded to zero alpha so the item starts invisible.
				if (i < RewardManager.mQuestRewards.ItemLooted.Count) {
					GameObject lootitem = lootbox.rewardSpawnPoints.InstantiateAsChild(UIPrefabs.GetPrefab(PrizeButtonTileScript.PREFAB_NAME));
					lootitem.transform.localPosition = Vector3.zero;
					
					PrizeButtonTileScript lootscript = lootitem.GetComponent<PrizeButtonTileScript>();
					lootscript.Populate(RewardManager.mQuestRewards.ItemLooted[i], true, true);
					
					lootbox.rewardSpawnPoints.GetComponent<CanvasGroup>().alpha = 0f;
				}
			} else {
				// Shows progress within the band between the previous threshold and this one. For
				// example, with thresholds [5, 12, 20] and 8 gems, box 1 reads "3 / 7" and box 2
				// reads "0 / 8", because the Max clamps 8-12 to 0.
				int gemsneeded = (i != 0) ? RewardManager.GetListOfRequiredGemCount()[i-1]: 0;
				lootbox.label.text = string.Format("{0} / {1}", Mathf.Max(lootgemcount-gemsneeded, 0), gemscalc-gemsneeded);
			}
		}
	}

	void PopulatePrevFame (PostMatchController_r16 controller) {
		int winstreak = controller.pvpReward.winstreak;
		// Shows the streak as it was before this match: a reward streak of 3 displays as 2, and 0
		// stays 0. A streak at or above the configured maximum displays the MAX label.
		if (winstreak > 0) { winstreak--; }
		int maxwinstreak = PVPConfigDataManager.Instance.maxWinStreak;

		winStreakCount.text = (winstreak >= maxwinstreak) ? LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + LORNETIALocalization.Get("!!MAX") : LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + winstreak.ToString();
		// The bonus and total are cleared so AnimateFameEarned can fill them in.
		winStreakBonus.text = string.Empty;
		famePointsTotal.text = string.Empty;
	}
	
	/// <summary>
	/// Reveals the new streak after 0.5 s, the bonus after another 0.25 s, and then counts the fame
	/// total up over about one second. On a defeat the bonus shows "0".
	/// </summary>
	private IEnumerator AnimateFameEarned (PostMatchController_r16 controller) {
		int winstreak = controller.VSWinStreak;
		int maxwinstreak = controller.VSMaxWinStreak;
		int winbonus = controller.VSWinStreakBonus;
		int famesubtotal = controller.pvpReward.famepointdelta;
		
		int famesubtotalShown = 0;
		float duration = 1f;
		float speed = famesubtotal / duration;
		
		yield return new WaitForSeconds(0.5f);
		winStreakCount.text = (winstreak >= maxwinstreak) ? LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + LORNETIALocalization.Get("!!MAX") : LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + winstreak.ToString();
		yield return new WaitForSeconds(0.25f);
		winStreakBonus.text = (!controller.isVictory) ? "0" : winbonus.ToString();
		yield return new WaitForSeconds(0.5f);

		
		// CeilToInt makes every frame add at least 1 while speed and deltaTime are positive. For
		// example, 300 fame at 60 fps adds 5 per frame, so the count finishes in about 60 frames.
		// Min stops it exactly on the total, and a total of 0 or less skips the loop.
		while (famesubtotalShown < famesubtotal) {
			int step = Mathf.CeilToInt(Time.deltaTime * speed);
			
			famesubtotalShown = Mathf.Min(famesubtotalShown + step, famesubtotal);
			famePointsTotal.text = famesubtotalShown.ToString();
			
			yield return null;
		}
		
		yield return new WaitForSeconds(0.5f);
	}
	
	private void PopulateFameEarned (PostMatchController_r16 controller) {
		int winstreak = controller.VSWinStreak;
		int maxwinstreak = controller.VSMaxWinStreak;
		int winbonus = controller.VSWinStreakBonus;
		int famesubtotal = controller.pvpReward.famepointdelta;

		winStreakCount.text = (winstreak >= maxwinstreak) ? LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + LORNETIALocalization.Get("!!MAX") : LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + winstreak.ToString();
		winStreakBonus.text = (!controller.isVictory) ? "0" : winbonus.ToString();
		famePointsTotal.text = famesubtotal.ToString();
	}
	
	private IEnumerator AnimateHealth (PostMatchController_r16 controller) {
		if (controller.factionFeudPlayerHPDelta > 0) {
			// With a delta of 40 and a duration of 0.5 s, the speed is 80 per second. Floor keeps
			// the label to whole numbers until Min lands on 40.
			float speed = controller.factionFeudPlayerHPDelta / healthRegainedDuration;
			float health = 0f;
			
			while (health < controller.factionFeudPlayerHPDelta) {
				health = Mathf.Min(health + (Time.deltaTime * speed), controller.factionFeudPlayerHPDelta); 
				healthRegained.text = string.Format("+{0}", Mathf.Floor(health));
				
				yield return null;
			}
		} else {
			// A non-positive delta shows "+0" and still waits the same duration, so this step
			// takes the same time in both cases.
			healthRegained.text = "+0";
			
			yield return new WaitForSeconds(healthRegainedDuration);
		}
	}

	private void PopulateHealth (PostMatchController_r16 controller) {
		if (controller.factionFeudPlayerHPDelta > 0) {
			healthRegained.text = string.Format("+{0}", controller.factionFeudPlayerHPDelta);
		} else {
			healthRegained.text = "+0";
		}
	}

}
