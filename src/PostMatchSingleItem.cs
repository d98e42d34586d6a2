/*
 * Builds the post-match single-item reveal. It picks a builder by the controller's flow type,
 * fills a shared banner, title and prize tile under rewardRoot, then plays show, hold and hide
 * tweens. Awake registers the builders, and Create looks one up, so Create only finds a builder
 * after Awake has run. Each builder passes a Populate method to a ConditionalCommand as its
 * condition. That method fills the UI and returns false when there is nothing to show.
 */
using Commands;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PostMatchSingleItem : PostMatchReveal
{
	[SerializeField]
	private UITweenController singleItemShowTween;

	[SerializeField]
	private UITweenController singleItemHideTween;

	[SerializeField]
	private UITweenController warScoreListShowTween;

	[SerializeField]
	private UITweenController warScoreListHideTween;

	[SerializeField]
	private Transform rewardRoot;

	[SerializeField]
	private Text rewardBannerTitle;

	[SerializeField]
	private Text singleItemTitle;

	[SerializeField]
	private Sprite warScoreIcon;

	[SerializeField]
	private Sprite notorietyIcon;

	[SerializeField]
	private GameObject warScoreMetricLayoutGroup;

	[SerializeField]
	private GameObject warScoreMetricTileTemplate;

	[SerializeField]
	private float itemOnScreenDuration = 1f;

	/// <summary>
	/// Maps a flow type to the builder for its reveal. It is filled only in Awake.
	/// </summary>
	private Dictionary<Type, Func<PostMatchController_r16, PostMatchRevealCommand>> factory = new Dictionary<Type, Func<PostMatchController_r16, PostMatchRevealCommand>>();

	public override PostMatchRevealCommand Create(PostMatchController_r16 controller)
	{
		// The lookup matches the exact runtime Type, so a subclass of a registered flow falls
		// through to the fallback.
		if (this.factory.TryGetValue(controller.flowType, out Func<PostMatchController_r16, PostMatchRevealCommand> value))
		{
			return value(controller);
		}
		// Unregistered flows get an empty reveal command, so no single item is shown for them.
		return new PostMatchRevealCommand();
	}

	private void Awake()
	{
		// Road and Fight Card victories share the first-time reward builder, which checks flowType
		// itself to choose the banner text. Faction Feud victory and defeat both use the war score
		// builder.
		this.factory[typeof(PostMatchTheRoadVictoryFLow)] = ((PostMatchController_r16 controller) => this.CreateFirstTimeRewardReveal(controller));
		this.factory[typeof(PostMatchVSVictoryFlow)] = ((PostMatchController_r16 controller) => this.CreateNotorietyReveal(controller));
		this.factory[typeof(PostMatchVSDefeatFlow)] = ((PostMatchController_r16 controller) => this.CreateNotorietyDefeatReveal(controller));
		this.factory[typeof(PostMatchFightCardVictoryFlow)] = ((PostMatchController_r16 controller) => this.CreateFirstTimeRewardReveal(controller));
		this.factory[typeof(PostMatchFactionFeudVictoryFlow)] = ((PostMatchController_r16 controller) => this.CreateWarScoreReveal(controller));
		this.factory[typeof(PostMatchFactionFeudDefeatFlow)] = ((PostMatchController_r16 controller) => this.CreateWarScoreReveal(controller));
	}

	/// <summary>
	/// Flashes up and shows the item together, holds for itemOnScreenDuration seconds, then hides
	/// the item and flashes down together.
	/// </summary>
	private SerialCommand CreateRevealCommon(PostMatchController_r16 controller)
	{
		return new SerialCommand(new Command[]
		{
			new ParallelCommand(new Command[]
			{
				new UITweenCommand(controller.flashUpTween),
				new UITweenCommand(this.singleItemShowTween)
			}),
			new WaitCommand(this.itemOnScreenDuration),
			new ParallelCommand(new Command[]
			{
				new UITweenCommand(this.singleItemHideTween),
				new UITweenCommand(controller.flashDownTween)
			})
		});
	}

	private PostMatchRevealCommand CreateFirstTimeRewardReveal(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand postMatchRevealCommand = new PostMatchRevealCommand();
		// The lambda calls GetFirstTimeReward only when the condition is invoked, not when the
		// command is built. Its second argument is true only for the Fight Card flow.
		postMatchRevealCommand.Add(new ConditionalCommand(() => this.PopulateSingleItem(controller.GetFirstTimeReward(), controller.flowType == typeof(PostMatchFightCardVictoryFlow)), this.CreateRevealCommon(controller), null), false);
		return postMatchRevealCommand;
	}

	private PostMatchRevealCommand CreateNotorietyReveal(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand postMatchRevealCommand = new PostMatchRevealCommand();
		postMatchRevealCommand.Add(new ConditionalCommand(() => this.PopulateNotoriety(true, controller.pvpReward), this.CreateRevealCommon(controller), null), false);
		return postMatchRevealCommand;
	}

	private PostMatchRevealCommand CreateNotorietyDefeatReveal(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand postMatchRevealCommand = new PostMatchRevealCommand();
		// The defeat variant leaves out the controller's flash tweens and only shows, holds and
		// hides the item.
		postMatchRevealCommand.Add(new ConditionalCommand(() => this.PopulateNotoriety(false, controller.pvpReward), new SerialCommand(new Command[]
		{
			new UITweenCommand(this.singleItemShowTween),
			new WaitCommand(this.itemOnScreenDuration),
			new UITweenCommand(this.singleItemHideTween)
		}), null), false);
		return postMatchRevealCommand;
	}

	private PostMatchRevealCommand CreateWarScoreReveal(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand postMatchRevealCommand = new PostMatchRevealCommand();
		// Same shape as the common reveal, plus the war score list tweens, which run in parallel
		// with the item tweens.
		postMatchRevealCommand.Add(new ConditionalCommand(() => this.PopulateWarScore(controller.matchWarScore, controller.scoreBreakdown), new SerialCommand(new Command[]
		{
			new ParallelCommand(new Command[]
			{
				new UITweenCommand(controller.flashUpTween),
				new UITweenCommand(this.singleItemShowTween),
				new UITweenCommand(this.warScoreListShowTween)
			}),
			new WaitCommand(this.itemOnScreenDuration),
			new ParallelCommand(new Command[]
			{
				new UITweenCommand(this.warScoreListHideTween),
				new UITweenCommand(this.singleItemHideTween),
				new UITweenCommand(controller.flashDownTween)
			})
		}), null), false);
		return postMatchRevealCommand;
	}

	private bool PopulateSingleItem(RewardEntry reward, bool isFightCard = false)
	{
		// A null reward returns false, which skips the reveal and leaves the banner and tiles
		// untouched.
		if (reward == null)
		{
			return false;
		}
		singleItemTitle.text = reward.ItemRewarded.GetItemName();
		if (isFightCard)
		{
			rewardBannerTitle.text = LORNETIALocalization.Get("!!FC_REWARD");
		}
		else
		{
			rewardBannerTitle.text = LORNETIALocalization.Get("!!PM_SINGLE_ITEM_FIRST_TIME");
		}
		// Each call adds a new prize tile, and its local position is zeroed so it sits at
		// rewardRoot's origin.
		GameObject gameObject = rewardRoot.InstantiateAsChild(UIPrefabs.GetPrefab(PrizeButtonTileScript.PREFAB_NAME));
		gameObject.transform.localPosition = Vector3.zero;
		PrizeButtonTileScript component = gameObject.GetComponent<PrizeButtonTileScript>();
		component.Populate(reward, isHighlight: true, isLow: false);
		return true;
	}

	private bool PopulateNotoriety(bool isVictory, WPBattleReward pvpReward)
	{
		if (pvpReward == null)
		{
			return false;
		}
		// pvpReward is only null-checked. The displayed delta is read from
		// ICMultiplayer.lastPVPBattleReward.
		int num = ICMultiplayer.lastPVPBattleReward.rankpointdelta;
		// A zero rank change means there is nothing to reveal, so the condition fails.
		if (num == 0)
		{
			return false;
		}
		singleItemTitle.text = string.Empty;
		rewardBannerTitle.text = LORNETIALocalization.Get((!isVictory) ? "!!PM_SINGLE_ITEM_NOTORIETY_LOST" : "!!PM_SINGLE_ITEM_NOTORIETY");
		GameObject gameObject = rewardRoot.InstantiateAsChild(UIPrefabs.GetPrefab(PrizeButtonTileScript.PREFAB_NAME));
		gameObject.transform.localPosition = Vector3.zero;
		PrizeButtonTileScript component = gameObject.GetComponent<PrizeButtonTileScript>();
		// Positive deltas get an explicit plus sign: 12 becomes "+12" and -8 stays "-8". Zero
		// never reaches this line.
		component.Populate(notorietyIcon, (num >= 0) ? string.Format("+{0}", num) : string.Format("{0}", num), true, false, null);
		return true;
	}

	private bool PopulateWarScore(int? warScore, Dictionary<string, object> warScoreBreakdown)
	{
		// A missing war score skips the whole reveal, including the metric list.
		if (!warScore.HasValue)
		{
			return false;
		}
		singleItemTitle.text = string.Empty;
		rewardBannerTitle.text = LORNETIALocalization.Get("!!PM_SINGLE_ITEM_WAR_SCORE");
		GameObject gameObject = rewardRoot.InstantiateAsChild(UIPrefabs.GetPrefab(PrizeButtonTileScript.PREFAB_NAME));
		gameObject.transform.localPosition = Vector3.zero;
		PrizeButtonTileScript component = gameObject.GetComponent<PrizeButtonTileScript>();
		// The total is always shown with a leading plus, so 40 becomes "+40".
		component.Populate(warScoreIcon, $"+{warScore.Value}", true, false, null);
		FactionFeudData curFactionFeud = Singleton<FactionFeudManager>.Instance.curFactionFeud;
		// The scoring rows for the current feud's scoringID decide which metric tiles are built.
		// Each row yields at most one tile.
		List<FactionFeudScoringData> dataForScoringId = FactionFeudScoringDataManager.Instance.getDataForScoringId(curFactionFeud.scoringID);
		foreach (FactionFeudScoringData item in dataForScoringId)
		{
			// num starts at 0, so an unknown parameter, a missing breakdown key or a non-positive
			// value produces no tile.
			int num = 0;
			string text = string.Empty;
			string parameter = item.Parameter;
			switch (parameter)
			{
			case "FW_Damage":
				{
					int result;
					// The key check runs before LoadInt, and the loaded value is kept only if it
					// is positive.
					if (warScoreBreakdown.ContainsKey("damage_score") && (result = warScoreBreakdown.LoadInt("damage_score", 0)) > 0)
					{
						num = result;
					}
					// This header is formatted with the row's InValue.
					text = string.Format(LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER1"), item.InValue.ToString());
					break;
				}
			case "FW_DefeatOpponent_StarRating":
				{
					int result;
					if (warScoreBreakdown.ContainsKey("ss_defeat_score") && (result = warScoreBreakdown.LoadInt("ss_defeat_score", 0)) > 0)
					{
						num = result;
					}
					int a = 0;
					// Finds the highest rarity among the opponents. With no opponents, a stays 0.
					for (int i = 0; i < Singleton<WPGame>.Instance.OpponentPlayers.Length; i++)
					{
						int rarity = Singleton<WPGame>.Instance.OpponentPlayers[i].Wrestler.Form.Rarity;
						a = Math.Max(rarity, a);
					}
					// Only the row whose InValue equals that rarity keeps the score. For example,
					// opponents of rarity 1 and 3 give a = 3, so a row with InValue 2 gets num 0
					// and no tile.
					if (item.InValue != a)
					{
						num = 0;
					}
					// A rarity outside 1 to 3 leaves text empty.
					switch (a)
					{
					case 1:
						text = LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER2");
						break;
					case 2:
						text = LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER3");
						break;
					case 3:
						text = LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER4");
						break;
					}
					break;
				}
			case "FW_GemMatchBonus":
				{
					int result;
					// Only InValue 4 and 5 are handled. Any other value leaves num at 0, so that
					// row gets no tile.
					switch (item.InValue)
					{
					case 4:
						if (warScoreBreakdown.ContainsKey("match_4_score") && (result = warScoreBreakdown.LoadInt("match_4_score", 0)) > 0)
						{
							num = result;
						}
						text = LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER5");
						break;
					case 5:
						if (warScoreBreakdown.ContainsKey("match_5_score") && (result = warScoreBreakdown.LoadInt("match_5_score", 0)) > 0)
						{
							num = result;
						}
						text = LORNETIALocalization.Get("!!FF_BRAWL_INFO_SCORE_HEADER6");
						break;
					}
					break;
				}
			}
			if (num > 0)
			{
				// The template is cloned into the layout group, and SetActive makes the clone
				// visible whatever the template's own active state.
				GameObject gameObject2 = warScoreMetricLayoutGroup.transform.InstantiateAsChild(warScoreMetricTileTemplate);
				gameObject2.SetActive(value: true);
				WarScoreMetricTileScript component2 = gameObject2.GetComponent<WarScoreMetricTileScript>();
				component2.Populate(text, num);
			}
		}
		// Returns true whenever a war score exists, even if no metric tiles were added.
		return true;
	}
}
