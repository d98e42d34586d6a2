/*
 * Builds the animated post-match summary screen for four match modes, each with a victory and a
 * defeat variant, as command sequences returned to a PostMatchController_r16. Awake fills a table
 * from flow type to builder method, and Create looks up the controller's flowType in it. Victory
 * builders first fill the reward scroller tiles and the superstar portraits in one action, then
 * run the show tweens and end with a level-up check. Defeat builders fill portraits, quotes and
 * mode data, then step through tint, health, notoriety or war-score animations, pairing each
 * animated step with a delegate that sets the same end state in one go. The victory and defeat
 * sub-panels are instantiated lazily from prefabs, so the tween starters poll each frame until the
 * matching panel script exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Commands;

public class PostMatchSummary : PostMatchReveal
{
	/// <summary>
	/// Apart from what the tooltip text says, scrollSpeed scales the auto-scroll duration in
	/// SetDefaultScrollerPositionCo: seconds = distance / 150 * scrollSpeed * 2.
	/// </summary>
	[TooltipAttribute("time to reveal a prize offscreen")]
	[SerializeField] private float scrollSpeed = 0.75f;
	/// <summary>
	/// Lower bound in seconds for the auto-scroll tween, so a short overflow still scrolls for at
	/// least this long.
	/// </summary>
	[SerializeField] private float minimumScrollDuration = 2.0f;
	
	[Header("Additional Roots")]
	[SerializeField] private GameObject VictoryPrefabRoot;
	[SerializeField] private GameObject DefeatPrefabRoot;
	
	/// <summary>
	/// Stays null until CreateSummaryVictory succeeds; the play...Co coroutines poll it every frame
	/// before they play one of its tweens.
	/// </summary>
	private PostMatchSummaryVictory victoryScript;
	private PostMatchSummaryDefeat defeatScript;
	
	[Header("Reward Scroller")]
	[SerializeField] private ScrollRect 	rewardsScrollRect;
	[SerializeField] private RectTransform 	rewardsGrid;
	[SerializeField] private GameObject 	rewardScrollerPrizeTilePrefab;
	[SerializeField] private UIToolTipController.Config rewardToolTipConfig;
	[SerializeField] private Sprite 		warScoreIcon;
	[SerializeField] private Sprite 		notorietyIcon;
	[SerializeField] private Sprite 		playerXpIcon;
	[SerializeField] private Sprite 		factionXpIcon;

	[Header("SuperStars")]
	[SerializeField] private GameObject superStarOffset;
	/// <summary>
	/// Each image sits two levels below the object that gets switched on and off. In defeat flows
	/// this row holds the user's wrestlers; in VS and feud victories it holds the opponents.
	/// </summary>
	[SerializeField] private Image[] superStarPortraits;
	/// <summary>
	/// In defeat flows this row holds the opponents; in victory flows it holds the user's wrestlers
	/// or the opponents of the next quest.
	/// </summary>
	[SerializeField] private Image[] defeatedSuperStarPortraits;

	[Header("SuperStars Wounding Module")]
	[SerializeField] private Image livingHealthBar;
	[SerializeField] private Text livingHealthLabel;
	[SerializeField] private Image defeatedHealthBar;
	[SerializeField] private Text defeatedHealthLabel;
	/// <summary>
	/// End tint for a beaten user portrait whose wrestler still has HP; superStarInjuredTint is
	/// used instead when the wrestler counts as injured.
	/// </summary>
	[SerializeField] private Color superStarDamagedTint;
	[SerializeField] private Color superStarInjuredTint;

	[Header("Pauses")]
	[SerializeField] private float pauseBeforeLevelUpPopup = 0.0f;
	
	/// <summary>
	/// Maps a flow type to the method that builds its command sequence. Awake fills it, so a call
	/// to Create before Awake finds nothing and returns an empty command.
	/// </summary>
	private Dictionary<Type, Func<PostMatchController_r16, PostMatchRevealCommand>> factory =
		new Dictionary<Type, Func<PostMatchController_r16, PostMatchRevealCommand>>();
	
	[Header("Tween Controllers - Top")]
	[SerializeField] private UITweenController summaryScrollShowTween;
	[SerializeField] private UITweenController summaryScrollHideTween;
	[SerializeField] private UITweenController summaryAutoScrollTween;
	[SerializeField] private TweenPosition summaryAutoScrollPositionTween;

	[Header("Tween Controllers - SuperStars")]
	[SerializeField] private UITweenController superstarBackgroundVictoryTween;
	[SerializeField] private UITweenController superstarBackgroundDefeatTween;
	[SerializeField] private UITweenController superstarShowOnLeftTween;
	[SerializeField] private UITweenController superstarShowOnRightTween;
	[SerializeField] private UITweenController superstarDefeatSequencePt1Tween;
	[SerializeField] private UITweenController superstarDefeatSequencePt2Tween;
	[SerializeField] private UITweenController superstarPlayerDefeatSequencePt1Tween;
	[SerializeField] private UITweenController superstarPlayerDefeatSequencePt2Tween;
	[SerializeField] private UITweenController superstarPlayerDefeatTurnRedTween;

	[Header("Tween Controllers - SuperStars Wounding Module")]
	[SerializeField] private UITweenController woundingModuleShowLeftTween;
	[SerializeField] private UITweenController woundingModuleShowRightTween;
	[SerializeField] private UITweenController woundingModuleInjuredLeftTween;
	[SerializeField] private UITweenController woundingModuleInjuredRightTween;

	/// <summary>
	/// Pauses between the two halves of the VS and feud victory sequences.
	/// </summary>
	[SerializeField] private float pauseAfterVictorySequencePt1 = 0.5f;
	[SerializeField] private float pauseAfterVictorySequencePt2 = 1.0f;

	/// <summary>
	/// Pauses between the two halves of the defeat sequences.
	/// </summary>
	[SerializeField] private float pauseAfterDefeatSequencePt1 = 0.5f;
	[SerializeField] private float pauseAfterDefeatSequencePt2 = 1.0f;

	/// <summary>
	/// Length of the HP drain in AnimateHealth; the fight-card and feud defeat flows also wait this
	/// long after starting it.
	/// </summary>
	[SerializeField] private float animateHealthDuration = 0.5f;
	[SerializeField] private float pauseAfterAnimateHealth = 0.5f;
	[SerializeField] private float animateDefeatWrestlerTintDuration = 0.3f;
	[SerializeField] private float pauseAfterAnimateDefeatWrestlerTint = 0.3f;

	/// <summary>
	/// Set by PopulateFactionFeudDefeat and read later by AnimateDefeatWarScore and
	/// PopulateDefeatWarScore, so the populate step must run first. postMatchWarScore keeps its old
	/// value when neither the alliance matchup nor the pending matchup exists.
	/// </summary>
	private int preMatchWarScore;
	private int postMatchWarScore;

	/// <summary>
	/// Registers a builder for each of the eight flow types; a type that is not registered here
	/// gets an empty command from Create.
	/// </summary>
	private void Awake()
	{
		factory[typeof(PostMatchTheRoadVictoryFLow)] = CreateTheRoadVictorySummary;
		factory[typeof(PostMatchTheRoadDefeatFlow)]	 = CreateTheRoadDefeatSummary;
		factory[typeof(PostMatchVSVictoryFlow)]		 = CreateVSVictorySummary;
		factory[typeof(PostMatchVSDefeatFlow)]		 = CreateVSDefeatSummary;
		factory[typeof(PostMatchFightCardVictoryFlow)]	= CreateFightCardVictorySummary;
		factory[typeof(PostMatchFightCardDefeatFlow)]	= CreateFightCardDefeatSummary;
		factory[typeof(PostMatchFactionFeudVictoryFlow)] = CreateFactionFeudVictorySummary;
		factory[typeof(PostMatchFactionFeudDefeatFlow)] = CreateFactionFeudDefeatSummary;
	}
	
	public override PostMatchRevealCommand Create (PostMatchController_r16 controller)
	{
		// flowType is a Type, so the lookup needs an exact match: a subclass of a registered flow
		// is not found and falls through to the empty command.
		if (this.factory.TryGetValue(controller.flowType, out var create))
			return create(controller);
		else
			return new PostMatchRevealCommand();
	}
	
	/// <summary>
	/// Finds the quest after currQuest on its league map, or returns null. It locates the NODE-type
	/// map node whose qid is the current quest, then tries NextQuestNode1 and then NextQuestNode2,
	/// taking the first target on the same path type. If neither fits, a boss quest links to the
	/// "Q1" node of the league named by UnlockLeagueID, and a node off the ADVENTURE path climbs
	/// back through its parents until it reaches an ADVENTURE node. A quest with no League returns
	/// null at once.
	/// </summary>
	private QuestData GetNextQuest(QuestData currQuest)
	{
		if (currQuest.League == null)
		{
			return null;
		}
		QuestData nextQuest = null;
		string currID = null;
		MapNodeClass currentMapNode = null;
		// If several nodes carry this quest's ID, dictionary order decides which one wins. currID
		// keeps the node's key so the parent search below can start from it.
		foreach(System.Collections.Generic.KeyValuePair<string, MapNodeClass> node in currQuest.League.MapTemplateData.MapNodesAssignDict)
		{
			if ( node.Value.NodeType == MapNodeClass.MapNodeType.NODE && node.Value.qid == currQuest.ID )
			{
				currID = node.Key;
				currentMapNode = node.Value;
				break;
			}
		}
		
		if (currentMapNode != null )
		{
			MapNodeClass nextMapNode = null;
			for ( int i = 0; i < 2; ++i )
			{
				// i == 0 checks the first child and i == 1 the second; because of the break, a
				// later match never replaces an earlier one, and a child on a different path type
				// is passed over.
				string nextNodeKey = (i == 0)? currentMapNode.NextQuestNode1 : currentMapNode.NextQuestNode2;
				if (string.IsNullOrEmpty(nextNodeKey))  // empty nextnode is actually an edge
					continue;
				if (currQuest.League.MapTemplateData.MapNodesAssignDict.TryGetValue(nextNodeKey, out nextMapNode))
				{
					if ( currentMapNode.PathType == nextMapNode.PathType )  // need to be the same line
					{
						nextQuest = nextMapNode.Quest;
						break;
					}
				}
			}
		}
		
		// No next Quest not in an actual path. => Must be this Leagues Oasis
		if( nextQuest == null )
		{
			// last quest check
			if ( currQuest.IsBoss )  //last quest, link up with next league
			{
				// For a boss quest, the next quest is the one whose ID matches the qid of the next
				// league's "Q1" node. A missing league or a missing node leaves nextQuest null.
				LeagueData nextLeagueData = LeagueDataManager.Instance.GetData(currQuest.UnlockLeagueID);
				if ( nextLeagueData != null)
				{
					currentMapNode = null;
					if ( nextLeagueData.MapTemplateData.MapNodesAssignDict.TryGetValue("Q1", out currentMapNode))  // next league Q1,  first if for feeder from invitational with a different map file
					{
						// Find returns null when no quest in the next league's list has that ID.
						nextQuest = nextLeagueData.Quests.Find(q => q.ID == currentMapNode.qid);
					}
				}
			}
			else if ( currentMapNode != null && currentMapNode.PathType != MapNodeClass.MapPathType.ADVENTURE )   // final quests or quests not on a path 
			{
				
				// Each pass finds one parent of currID (a node that lists it as either child),
				// moves currID up to that parent and remembers the parent's other child. It stops
				// at the first ADVENTURE parent or when no parent exists. Example: off-path C with
				// off-path parent B and ADVENTURE grandparent A gives A's quest, or the quest of
				// A's other child when that child is on the ADVENTURE path.
				for ( ; ; )  //searches for last quest of this leagues adventure chain
				{
					currentMapNode = null;
					string otherNextChildId = null;
					foreach(System.Collections.Generic.KeyValuePair<string, MapNodeClass> node in currQuest.League.MapTemplateData.MapNodesAssignDict)
					{
						if ( node.Value.NextQuestNode1 == currID)
						{
							otherNextChildId = node.Value.NextQuestNode2;
							currID = node.Key;
							currentMapNode = node.Value;
							break;
						}
						else if ( node.Value.NextQuestNode2 == currID)
						{
							otherNextChildId = node.Value.NextQuestNode1;
							currID = node.Key;
							currentMapNode = node.Value;
							break;
						}
					}
					
					if ( currentMapNode != null )
					{
						// A parent that is not on the ADVENTURE path lets the loop go on climbing
						// from it.
						if ( currentMapNode.PathType == MapNodeClass.MapPathType.ADVENTURE )
						{
							nextQuest = currentMapNode.Quest;
							
							MapNodeClass otherChildOfNode = null;
							if ( !string.IsNullOrEmpty(otherNextChildId) && currQuest.League.MapTemplateData.MapNodesAssignDict.TryGetValue(otherNextChildId, out otherChildOfNode) && otherChildOfNode.PathType == MapNodeClass.MapPathType.ADVENTURE )
							{
								nextQuest = otherChildOfNode.Quest; // other Q is adventure, we chose it instead
							}

							break;
						}
					}
					else
					{
						// Reaching a node with no parent ends the search, and nextQuest stays
						// null.
						break;  // did not find an appropriate mapnode, abort
					}
				}
			}
		}		
		return nextQuest;
	}
	
	/// <summary>
	/// Hides each portrait by switching off the object two levels above its image.
	/// </summary>
	private void DeactivateSuperstarPortraits(Image[] portraits)
	{
		foreach(Image portrait in portraits)
		{
			portrait.transform.parent.transform.parent.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Shows slot index and starts an on-demand load of the wrestler's large portrait texture into
	/// it; callback runs from the loader's completion handler. An index past the end of the array
	/// does nothing, and in that case callback is never invoked.
	/// </summary>
	private void ActivateAndSetSuperstarPortrait(Image[] portraits, int index, WrestlerItem wrestler, Action callback = null)
	{
		if(index < portraits.Length)
		{	portraits[index].transform.parent.transform.parent.gameObject.SetActive(true);
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(wrestler.PortraitTextureBig, portraits[index], null, (textureName, texture, callbackParam) =>
			{
				if(callback != null)
					callback();
			}, false);
		}
	}
	
	/// <summary>
	/// Fills the defeat layout after hiding both rows: the user's wrestlers go into
	/// superStarPortraits and the opponents into defeatedSuperStarPortraits. load counts the
	/// requests still waiting for their texture callback. Each increment is matched by a decrement
	/// in the callback, and the coroutine yields one frame at a time until the count is back to
	/// zero, so the next command starts with the portraits loaded.
	/// </summary>
	private IEnumerator PopulateDefeatSuperstars()
	{
		DeactivateSuperstarPortraits(superStarPortraits);
		DeactivateSuperstarPortraits(defeatedSuperStarPortraits);

		int load = 0;
		
		for(int i = 0; i < WPGame.Instance.UserPlayers.Length; i++)
		{
			load ++;
			ActivateAndSetSuperstarPortrait(superStarPortraits, i, WPGame.Instance.UserPlayers[i].Wrestler, ()=>
			{ 
				load --;
			});
		}
		
		for(int i = 0; i < WPGame.Instance.OpponentPlayers.Length; i++)
		{
			load ++;
			ActivateAndSetSuperstarPortrait(defeatedSuperStarPortraits, i, WPGame.Instance.OpponentPlayers[i].Wrestler, ()=>
			{
				load --;
			});
		}
		while(load > 0)
			yield return null;
	}

	/// <summary>
	/// Drains the bar from MaxHP to HP, or to 0 when isInjured is set, at a constant rate over
	/// animateHealthDuration seconds. It then plays InjuredLabelTween if the end value is below 1.
	/// Example: MaxHP 200, HP 50 and a duration of 0.5 give a speed of -300 per second, about 5 HP
	/// per frame at 60 fps, and the label shows the value rounded up.
	/// </summary>
	private IEnumerator AnimateHealth(Image healthBar, Text healthLabel, PlayerState wrestler, bool isInjured = false, UITweenController InjuredLabelTween = null)
	{
		int startHP = (int)wrestler.MaxHP;
		int endHP = (int)wrestler.HP;
		if(isInjured)
		{	endHP = 0;
		}
		float animateHP = startHP;
		// For a draining bar the speed is negative, so Math.Max below clamps the value at endHP
		// and the equality test can end the loop. When HP equals MaxHP the speed is zero, the
		// first pass already matches, and the loop ends after one frame.
		float speed = ((float)endHP - (float)startHP) / animateHealthDuration;
		bool isAnimating = true;
		while(isAnimating)
		{	healthBar.fillAmount = (animateHP / (float)startHP);
			healthLabel.text = string.Format("{0} / {1}", (int)Mathf.Ceil(animateHP), startHP);
			if(animateHP == endHP)
			{	isAnimating = false;
			}
			else
			{	animateHP = Math.Max(animateHP + (Time.deltaTime * speed), (float)endHP);
			}
			yield return null;
		}	
		if (endHP < 1 && InjuredLabelTween != null )
		{
			InjuredLabelTween.Play();
		}
	}
	
	/// <summary>
	/// A player counts as injured when its HP, truncated to an int, is 0 or less, or when its
	/// WrestlerItem reports IsInjured. Without a WrestlerItem only HP decides.
	/// IsUserWrestlerInjured, by contrast, checks HP alone.
	/// </summary>
	bool isInjured(PlayerState wrestler)
	{	
		bool isInjured = false;
		if(wrestler.Wrestler != null)
		{	isInjured = wrestler.Wrestler.IsInjured();
		}
		if ((int)wrestler.HP > 0 && !isInjured)
		{	return false;
		}
		return true;
	}

	/// <summary>
	/// Writes the bar and the label at once, without animating. Injury forces the shown HP to 0,
	/// but showMatchStartHP then replaces it with MatchStartHP, so the start-of-match view ignores
	/// injury. Example: MaxHP 200 and MatchStartHP 150 show "150 / 200" with a fill of 0.75.
	/// </summary>
	private void SetHealth(Image healthBar, Text healthLabel, PlayerState wrestler, bool showMatchStartHP = false)
	{
		int maxHP = (int)wrestler.MaxHP;
		int hp = (int)wrestler.HP;
		
		if(isInjured(wrestler))
		{	hp = 0;
		}
		
		if ( showMatchStartHP )
		{
		  hp = (int)wrestler.MatchStartHP;
		}
		healthBar.fillAmount = ((float)hp / (float)maxHP);
		healthLabel.text = string.Format("{0} / {1}", hp, maxHP);
	}

	/// <summary>
	/// Fades the portrait from its current colour to the damaged or the injured tint over
	/// animateDefeatWrestlerTintDuration. Clamping the elapsed time makes the last frame land
	/// exactly on the target. A duration of zero or less skips the loop and leaves the colour
	/// unchanged; SetDefeatWrestlerTint sets the same end colour in one step.
	/// </summary>
	private IEnumerator AnimateDefeatWrestlerTint(Image portrait, bool isInjured = false)
	{
		Color originalColor = portrait.color;
		float timeElapsed = 0.0f;
		while(timeElapsed < animateDefeatWrestlerTintDuration)
		{
			timeElapsed = Mathf.Min(timeElapsed + Time.deltaTime, animateDefeatWrestlerTintDuration);
			portrait.color = Color.Lerp(originalColor, (isInjured == false) ? superStarDamagedTint : superStarInjuredTint, timeElapsed / animateDefeatWrestlerTintDuration);
			yield return null;
		}
	}

	private void SetDefeatWrestlerTint(Image portrait, bool isInjured = false)
	{
		portrait.color = (isInjured == false) ? superStarDamagedTint : superStarInjuredTint;
	}

	/// <summary>
	/// An index past the user list counts as not injured, so a second portrait with no second user
	/// player gets the damaged tint. Only HP is checked here.
	/// </summary>
	private bool IsUserWrestlerInjured(int index)
	{
		if(WPGame.Instance.UserPlayers.Length <= index)
		{	return false;
		}
		return (int)WPGame.Instance.UserPlayers[index].HP <= 0;
	}

	/// <summary>
	/// Road victory: one action fills the reward tiles and portraits and starts the auto-scroll.
	/// Next the scroller, the panel and the background show together; the left portrait row and the
	/// road tween are added only when IsFTUEComplete returns true. The level-up check runs after
	/// pauseBeforeLevelUpPopup.
	/// </summary>
	private PostMatchRevealCommand CreateTheRoadVictorySummary(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		result.Add(new ActionCommand(()=>
		{
			PopulateSingleItem(controller);
			PopulateLootBoxes(controller);
			PopulatePlayerXP(controller);
			PopulateFactionXP(controller);
			PopulateTheRoadSuperstars(controller);
			SetDefaultScrollerPosition();
		}));
		
		result.Add(new ParallelCommand(new UITweenCommand(summaryScrollShowTween), new UITweenCommand(controller.victoryReShowTween), new UITweenCommand(superstarBackgroundVictoryTween), new ConditionalCommand(() => { return Singleton<TutorialController>.Instance.IsFTUEComplete(); } ,
		                               new ParallelCommand(new UITweenCommand(superstarShowOnLeftTween), new ActionCommand(()=>{ playSummaryRoadShowTween(); } )))));
		result.Add(new ActionCommand(pauseBeforeLevelUpPopup, ()=>{TryShowLevelUpPopup();}), false);
		return result;
	}
	
	private void playSummaryRoadShowTween()
	{
		StartCoroutine(playSummaryRoadShowTweenCo());
	}
	
	/// <summary>
	/// Polls a frame at a time because victoryScript is created inside the populate action; the
	/// tween plays as soon as the panel exists. The other play...Co coroutines follow the same
	/// pattern.
	/// </summary>
	private IEnumerator playSummaryRoadShowTweenCo()
	{
		while (victoryScript == null)
			yield return 0;
		victoryScript.summaryRoadShowTween.Play();
	}
	
	/// <summary>
	/// Instantiates the victory panel prefab under VictoryPrefabRoot on the first call; later calls
	/// reuse it. If instantiation returns null, victoryScript stays null and any polling coroutine
	/// keeps waiting.
	/// </summary>
	private void CreateSummaryVictory()
	{
		if ( victoryScript == null)
		{
			GameObject prefab = UIPrefabs.GetPrefab("battle_postmatch_summary_victory");
			
			GameObject instance = VictoryPrefabRoot.InstantiateAsChild(prefab);
			
			if (instance != null)
			{
				victoryScript = instance.GetComponent<PostMatchSummaryVictory>();
			}
		}
	}
	
	private void CreateSummaryDefeat()
	{
		if ( defeatScript == null)
		{
			GameObject prefab = UIPrefabs.GetPrefab("battle_postmatch_summary_defeat");
			
			GameObject instance = DefeatPrefabRoot.InstantiateAsChild(prefab);
			
			if (instance != null)
			{
				defeatScript = instance.GetComponent<PostMatchSummaryDefeat>();
			}
		}
	}
	
	/// <summary>
	/// Fills the victory panel's next-up area for the road mode with the portraits, names, taglines
	/// and intro line of the quest after the current active one. When there is no next quest, it
	/// shows the completion-dialogue wrestler set in MiscParams and its localized line instead.
	/// </summary>
	private void PopulateTheRoadSuperstars(PostMatchController_r16 controller)
	{
		CreateSummaryVictory();
		DeactivateSuperstarPortraits(defeatedSuperStarPortraits);
		// All name and tagline labels are hidden first, so slots beyond the next quest's loadouts
		// stay hidden.
		for(int i = 0; i < victoryScript.roadVictoryNames.Length; i++)
		{
			victoryScript.roadVictoryNames[i].gameObject.SetActive(false);
		}
		for(int i = 0; i < victoryScript.roadVictoryTaglines.Length; i++)
		{
			victoryScript.roadVictoryTaglines[i].gameObject.SetActive(false);
		}
		
		QuestData nextQuest = GetNextQuest(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest);
		if(nextQuest == null)
		{
			WrestlerItem facelessEmployee = new WrestlerItem(MiscParams.PostMatchPVECompletionDialogueWrestlerID, 0);
			SSGroupData data = SSGroupDataManager.Instance.GetData(facelessEmployee.Form.SSGroup.ID);
			ActivateAndSetSuperstarPortrait(defeatedSuperStarPortraits, 0, facelessEmployee);
			victoryScript.roadVictorySpeechBubble.text = LORNETIALocalization.Get(MiscParams.PostMatchPVECompletionDialogueLocID);
		}
		else
		{
			int nextQuestNotorietyTotal = 0;
			
			// Exactly one of the two spacers ends up active: the outer one for two or more
			// loadouts, the inner one for a single loadout.
			victoryScript.twoWrestlerSpacer.SetActive(nextQuest.SetLoadouts.Count > 1);
			victoryScript.twoWrestlerInnerSpacer.SetActive(nextQuest.SetLoadouts.Count < 2);
			for(int i = 0; i < nextQuest.SetLoadouts.Count; i++)
			{
				// A null loadout is skipped, but its index still advances, so its portrait and
				// labels stay hidden.
				if(nextQuest.SetLoadouts[i] == null)
				{
					continue;
				}
				WrestlerItem ghunt = PVEPrepScreenController.BuildOpponentWrestler(nextQuest.SetLoadouts[i]);
				nextQuestNotorietyTotal += ghunt.Talent;
				ActivateAndSetSuperstarPortrait(defeatedSuperStarPortraits, i, ghunt);
				
				if(i < victoryScript.roadVictoryNames.Length)
				{
					victoryScript.roadVictoryNames[i].gameObject.SetActive(true);
					// Names after the first get an "& " prefix: two opponents read "A" and then "&
					// B", both at size 30, while a lone opponent gets size 40.
					victoryScript.roadVictoryNames[i].text = ((i <= 0) ? string.Empty : "& ") + ghunt.Form.Name;
					victoryScript.roadVictoryNames[i].fontSize = (nextQuest.SetLoadouts.Count <= 1) ? 40 : 30;
				}
				if(i < victoryScript.roadVictoryTaglines.Length)
				{
					victoryScript.roadVictoryTaglines[i].gameObject.SetActive(true);
					victoryScript.roadVictoryTaglines[i].text = ghunt.Form.Title;
					// The tagline colour comes from the gem colour of the first innate card.
					victoryScript.roadVictoryTaglines[i].color = ghunt.Form.InnateCards[0].GetGemColorForText();
					victoryScript.roadVictoryTaglines[i].fontSize = (nextQuest.SetLoadouts.Count <= 0) ? 30 : 20;
				}	
				
				if ( i == 0 ) // just populate the dialogue for  the 1 one, since it is not shown in doubles
				{
					//Just Populate the intro for the first
					SSGroupData ghuntSG = SSGroupDataManager.Instance.GetData(ghunt.Form.SSGroup.ID);
					victoryScript.roadVictorySpeechBubble.text = ghuntSG.dialogueIntro;	
				}
			}
		}
	}
	
	/// <summary>
	/// Road defeat: portraits load in parallel with the quote. The next step shows the defeat panel
	/// and background, starts the quote tip after 0.2 seconds, and runs the first player-defeat
	/// tween followed by pauseAfterDefeatSequencePt1. Both user portraits are then tinted in
	/// parallel with the second tween; each CoroutineCommand pairs the fade with a delegate that
	/// sets the final tint at once.
	/// </summary>
	private PostMatchRevealCommand CreateTheRoadDefeatSummary(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		result.Add(new ParallelCommand(new CoroutineCommand(PopulateDefeatSuperstars), new ActionCommand(()=>{ PopulateDefeatQuote(); } )), false);
		result.Add(new ParallelCommand(new UITweenCommand(controller.defeatReShowTween), new UITweenCommand(superstarBackgroundDefeatTween), new ActionCommand(()=>{playShowDefeatTip(0.2f);}), new SerialCommand(new UITweenCommand(0.4f, superstarPlayerDefeatSequencePt1Tween), new WaitCommand(pauseAfterDefeatSequencePt1))), true);
		result.Add(new ParallelCommand(new CoroutineCommand(() => 
		{
			// superStarPortraits[1] is tinted even with one user player; IsUserWrestlerInjured(1)
			// then returns false and the damaged tint is used.
			return AnimateDefeatWrestlerTint(superStarPortraits[0], IsUserWrestlerInjured(0));
		}, () => 
		{
			SetDefeatWrestlerTint(superStarPortraits[0], IsUserWrestlerInjured(0));
		}), 
		new CoroutineCommand(() => 
		{
			return AnimateDefeatWrestlerTint(superStarPortraits[1], IsUserWrestlerInjured(1));
		}, () => 
		{
			SetDefeatWrestlerTint(superStarPortraits[1], IsUserWrestlerInjured(1));
		}), new UITweenCommand(superstarPlayerDefeatSequencePt2Tween)), false);
		result.Add(new WaitCommand(pauseAfterDefeatSequencePt2), true);
		return result;
	}
	
	private void playShowDefeatTip(float waitTime)
	{
		StartCoroutine(playShowDefeatTipCo(waitTime));
	}
	
	/// <summary>
	/// Waits waitTime first and then polls for the defeat panel, which PopulateDefeatQuote creates.
	/// </summary>
	private IEnumerator playShowDefeatTipCo(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		while (defeatScript == null)
			yield return 0;
		defeatScript.quoteTip.ShowTween.Play();
	}
	
	// Arena Summary Victory Command
	private PostMatchRevealCommand CreateVSVictorySummary(PostMatchController_r16 controller)
	{
		// Adds the win-streak bonus tile between the loot boxes and player XP. After the shared
		// show step, the opponent info panel shows and waits pauseAfterVictorySequencePt1. It then
		// hides alongside the second tween and waits pauseAfterVictorySequencePt2, and the
		// next-info panel shows before the level-up check.
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		result.Add(new ActionCommand(()=>
		{
			PopulateSingleItem(controller);
			PopulateLootBoxes(controller);	
			PopulateWinStreakBonus(controller);
			PopulatePlayerXP(controller);
			PopulateFactionXP(controller);
			PopulateVSSuperstars(controller);
			PopulateVSPlayerSuperstars(controller);
			SetDefaultScrollerPosition();
		}));
		result.Add(new ParallelCommand(new UITweenCommand(summaryScrollShowTween), new UITweenCommand(controller.victoryReShowTween), new UITweenCommand(superstarBackgroundVictoryTween), new UITweenCommand(superstarDefeatSequencePt1Tween), new ActionCommand(()=>{ playSummaryVSOppInfoShowTween();})), false);
		result.Add(new WaitCommand(pauseAfterVictorySequencePt1), true);
		result.Add(new ParallelCommand(new UITweenCommand(superstarDefeatSequencePt2Tween), new ActionCommand(()=>{ playSummaryVSOppInfoHideTween();})), false);
		result.Add(new WaitCommand(pauseAfterVictorySequencePt2), true);
		result.Add(new ActionCommand(()=>{ playSummaryVSNextInfoShowTween();}), false );
		result.Add(new ActionCommand(pauseBeforeLevelUpPopup, ()=>{TryShowLevelUpPopup();}), false);
		return result;
	}
	
	private void playSummaryVSOppInfoShowTween()
	{
		StartCoroutine(playSummaryVSOppInfoShowTweenCo());
	}
	
	private IEnumerator playSummaryVSOppInfoShowTweenCo()
	{
		while (victoryScript == null)
			yield return 0;
		victoryScript.summaryVSOppInfoShowTween.Play();
	}
	
	private void playSummaryVSOppInfoHideTween()
	{
		StartCoroutine(playSummaryVSOppInfoHideTweenCo());
	}
	
	private IEnumerator playSummaryVSOppInfoHideTweenCo()
	{
		while (victoryScript == null)
			yield return 0;
		victoryScript.summaryVSOppInfoHideTween.Play();
	}
	
	private void playSummaryVSNextInfoShowTween()
	{
		StartCoroutine(playSummaryVSNextInfoShowTweenCo());
	}
	
	private IEnumerator playSummaryVSNextInfoShowTweenCo()
	{
		while (victoryScript == null)
			yield return 0;
		victoryScript.summaryVSNextInfoShowTween.Play();
	}
	
	/// <summary>
	/// Puts the selected PVP opponent's wrestlers into superStarPortraits and the opponent's name
	/// and elo into the victory panel. With no selected opponent the row is only hidden, and the
	/// labels keep their text.
	/// </summary>
	private void PopulateVSSuperstars(PostMatchController_r16 controller)
	{
		CreateSummaryVictory();
		
		WPOpponentData selectedOpponent = Singleton<PVPHubController>.Instance.SelectedOpponent;
		PopulateSuperstarPortraitsFromVSOpponents(selectedOpponent, superStarPortraits);

		if ( selectedOpponent != null)
		{
			victoryScript.vsVictorySSOppName.text = selectedOpponent.playerName;
			victoryScript.vsVictorySSOppNoteriety.text = selectedOpponent.elo.ToString();
			
		}
	}
	
	/// <summary>
	/// In this layout the user's wrestlers go into defeatedSuperStarPortraits.
	/// </summary>
	private void PopulateVSPlayerSuperstars(PostMatchController_r16 controller)
	{
		CreateSummaryVictory();
		DeactivateSuperstarPortraits(defeatedSuperStarPortraits);					
		
		for(int i = 0; i < WPGame.Instance.UserPlayers.Length; i++)
		{
			ActivateAndSetSuperstarPortrait(defeatedSuperStarPortraits, i, WPGame.Instance.UserPlayers[i].Wrestler);
		}
		
		// we previously mod against the list of opponents completed,  then we swithed to controller.VSWinStreak,  but had a rounding bug
		int winStreak = controller.VSWinStreak;
        int maxWinStreak = controller.VSMaxWinStreak;
		// A streak at or above the maximum shows the localized max text: streak 10 with a maximum
		// of 10 shows it, while streak 9 shows "9".
		victoryScript.vsVictorySSWinStreak.text =  winStreak >= maxWinStreak ? LORNETIALocalization.Get("!!MAX") : winStreak.ToString();
		
		// Notoriety shows the rank points from the last PVP battle reward; fame comes from the
		// controller's pvpReward.
		victoryScript.vsVictorySSNoteriety.text = ICMultiplayer.lastPVPBattleReward.rankpoint.ToString();
		victoryScript.vsVictorySSFame.text =  controller.pvpReward.famepoint.ToString();
	}
	
	/// <summary>
	/// The slot index follows the opponent's wrestlerData index, so a null entry or an ID that
	/// WrestlerDataManager does not know leaves that slot hidden instead of shifting later
	/// wrestlers left.
	/// </summary>
	private void PopulateSuperstarPortraitsFromVSOpponents(WPOpponentData opponent, Image[] ssPortraits)
	{
		DeactivateSuperstarPortraits(ssPortraits);
		if(opponent != null && opponent.wrestlerData != null)
		{
			for(int i = 0; i < opponent.wrestlerData.Length; i++)
			{	if(opponent.wrestlerData[i] == null)
				{	continue;
				}
				WrestlerData wrestlerData = WrestlerDataManager.Instance.GetData(opponent.wrestlerData[i].ID);
				if(wrestlerData != null)
				{	
					WrestlerItem item = new WrestlerItem(opponent.wrestlerData[i], 0);
					ActivateAndSetSuperstarPortrait(ssPortraits, i, item);
				}
			}
		}
	}
	
	/// <summary>
	/// After the same defeat steps as the road mode, this shows the VS defeat panel and counts
	/// notoriety toward its post-battle value; the paired PopulateDefeatNotoriety writes that final
	/// value directly.
	/// </summary>
	private PostMatchRevealCommand CreateVSDefeatSummary(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		result.Add(new ParallelCommand(new CoroutineCommand(PopulateDefeatSuperstars), new ActionCommand(()=> { PopulateVSDefeat(controller);PopulateDefeatQuote();})), false);
		result.Add(new ParallelCommand(new UITweenCommand(controller.defeatReShowTween), new UITweenCommand(superstarBackgroundDefeatTween), new ActionCommand(()=>{playShowDefeatTip(0.2f);}), new SerialCommand(new UITweenCommand(0.4f, superstarPlayerDefeatSequencePt1Tween), new WaitCommand(pauseAfterDefeatSequencePt1))), true);
		result.Add(new ParallelCommand(new CoroutineCommand(() => 
		{
			return AnimateDefeatWrestlerTint(superStarPortraits[0], IsUserWrestlerInjured(0));
		}, () => 
		{
			SetDefeatWrestlerTint(superStarPortraits[0], IsUserWrestlerInjured(0));
		}), 
		new CoroutineCommand(() => 
		{
			return AnimateDefeatWrestlerTint(superStarPortraits[1], IsUserWrestlerInjured(1));
		}, () => 
		{
			SetDefeatWrestlerTint(superStarPortraits[1], IsUserWrestlerInjured(1));
		}), new UITweenCommand(superstarPlayerDefeatSequencePt2Tween)), false);
		result.Add(new WaitCommand(pauseAfterDefeatSequencePt2), true);
		result.Add(new ActionCommand(()=>{ playDefeatVSShowTween();}), false );
		result.Add(new CoroutineCommand(AnimateDefeatNotoriety,(PopulateDefeatNotoriety)), false);

		return result;
	}
	
	private void playDefeatVSShowTween()
	{
		StartCoroutine(playDefeatVSShowTweenCo());
	}
	
	private IEnumerator playDefeatVSShowTweenCo()
	{
		while (defeatScript == null )
			yield return 0;
		defeatScript.defeatVSShowTween.Play();
	}
	
	/// <summary>
	/// Shows the rank-point delta and the pre-battle value rankpoint - rankpointdelta; with
	/// rankpoint 980 and delta -20 the label starts at 1000.
	/// </summary>
	private void PopulateVSDefeat(PostMatchController_r16 controller)
	{
		CreateSummaryDefeat();
		WPOpponentData selectedOpponent = Singleton<PVPHubController>.Instance.SelectedOpponent;
		defeatScript.vsDefeatOppName.text = (selectedOpponent != null) ? selectedOpponent.playerName : string.Empty;
		
		defeatScript.vsDefeatNotorietyLoss.text = ICMultiplayer.lastPVPBattleReward.rankpointdelta.ToString();
		defeatScript.vsDefeatNotoriety.text =  (ICMultiplayer.lastPVPBattleReward.rankpoint - ICMultiplayer.lastPVPBattleReward.rankpointdelta).ToString();

	}
	
	/// <summary>
	/// Counts from the pre-battle value down to rankpoint over one second at rankpointdelta per
	/// second, showing values rounded up. With rankpoint 980 and delta -20 it runs from 1000 down
	/// to 980. A delta of zero or more puts the start at or below rankpoint, so the loop never
	/// runs.
	/// </summary>
	private IEnumerator AnimateDefeatNotoriety()
	{
		float animateNotorierty = (ICMultiplayer.lastPVPBattleReward.rankpoint- ICMultiplayer.lastPVPBattleReward.rankpointdelta);
		float duration = 1.0f;
		float speed = (ICMultiplayer.lastPVPBattleReward.rankpointdelta) / duration;
		while(animateNotorierty > ICMultiplayer.lastPVPBattleReward.rankpoint)
		{
			animateNotorierty = Mathf.Max(animateNotorierty + (Time.deltaTime * speed), ICMultiplayer.lastPVPBattleReward.rankpoint );
			defeatScript.vsDefeatNotoriety.text =  Mathf.Ceil(animateNotorierty).ToString();
			yield return null;
		}
	}
	
	private void PopulateDefeatNotoriety()
	{
		CreateSummaryDefeat();
		defeatScript.vsDefeatNotoriety.text = ICMultiplayer.lastPVPBattleReward.rankpoint.ToString();
	}

	/// <summary>
	/// Same shape as the road victory, except that the left row and the blitz tween are added only
	/// when GetNextQuest finds a quest after the current active one.
	/// </summary>
	private PostMatchRevealCommand CreateFightCardVictorySummary(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		result.Add(new ActionCommand(()=>
		{
			PopulateSingleItem(controller);
			PopulateLootBoxes(controller);
			PopulatePlayerXP(controller);
			PopulateFactionXP(controller);
			PopulateFightCardSuperstars(controller);
			SetDefaultScrollerPosition();
		}));
		
		result.Add(new ParallelCommand(new UITweenCommand(summaryScrollShowTween), new UITweenCommand(controller.victoryReShowTween), new UITweenCommand(superstarBackgroundVictoryTween), new ConditionalCommand(() => { return GetNextQuest(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest) != null; } ,
		                               new ParallelCommand(new UITweenCommand(superstarShowOnLeftTween), new ActionCommand(()=>{ playSummaryBlitzShowTween(); } )))));
		result.Add(new ActionCommand(pauseBeforeLevelUpPopup, ()=>{TryShowLevelUpPopup();}), false);
		return result;
	}
	
	private void playSummaryBlitzShowTween()
	{
		StartCoroutine(playSummaryBlitzShowTweenCo());
	}
	
	private IEnumerator playSummaryBlitzShowTweenCo()
	{
		while (victoryScript == null)
			yield return 0;
		victoryScript.summaryBlitzShowTween.Play();
	}
	
	/// <summary>
	/// Shows the next fight-card opponent and its reward, using only the first non-null opponent.
	/// It returns early, with the defeated row already hidden, when there is no next quest, no
	/// fight card or opponent list for that quest, or no non-null opponent.
	/// </summary>
	private void PopulateFightCardSuperstars(PostMatchController_r16 controller)
	{
		CreateSummaryVictory();
		DeactivateSuperstarPortraits(defeatedSuperStarPortraits);
		
		QuestData nextQuest = GetNextQuest(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest);
		
		if (nextQuest == null)
			return;
		
		int questindex = 0;
		
		List<WrestlerItem> Opponents = null;
		
		
		FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(nextQuest.League.ID);
		if ( fightCard != null && fightCard.Opponents != null && fightCard.Opponents.ContainsKey(nextQuest.ID))
		{
			Opponents = fightCard.Opponents[nextQuest.ID];
		}
		
		if (Opponents == null)
			return;
		
		WrestlerItem currentWrestler = null;
		foreach (WrestlerItem ghunt in Opponents)
		{
			if (ghunt != null)
			{
				currentWrestler = ghunt;
				break;
			}

		}
		
		if (currentWrestler == null)
			return;
		
		victoryScript.blitzVictoryNextUpName.text = currentWrestler.Form.Name;
		victoryScript.blitzVictoryNextUpTagline.text = currentWrestler.Form.Title;
		victoryScript.blitzVictoryNextUpTagline.color = currentWrestler.Form.InnateCards[0].GetGemColorForText();
		ActivateAndSetSuperstarPortrait(defeatedSuperStarPortraits, 0, currentWrestler);
		
		

		
		//Populate Next Game fight Number and Reward
		for (int i = 0 ; i < nextQuest.League.Quests.Count; i++)
		{
			// The reward tier's item list is indexed by the quest's position in the league's quest
			// list: the third quest reads Items[2].
			if (nextQuest.League.Quests[i].ID == nextQuest.ID)
			{
				string fighttext = nextQuest.LevelNo;
				// An empty LevelNo hides the fight-number label rather than showing the match
				// prefix on its own.
				if (!string.IsNullOrEmpty(fighttext))
				{
					victoryScript.blitzVictoryNextFightNumber.text = LORNETIALocalization.Get("!!MATCH").ToUpper()+ " " + fighttext;
				}
				else
				{
					victoryScript.blitzVictoryNextFightNumber.gameObject.SetActive(false);
				}
				

				RewardEntry tieredItem = new RewardEntry(fightCard.GetRewardTier().Items[i].stringID, null, null, -1);
				if (tieredItem != null)
				{
					victoryScript.blitzVictoryNextReward.text = tieredItem.DisplayName;
					// Each call adds another prize tile under nextBlitzPrizeSpawnPoint and centres
					// it there.
					GameObject prizeItemCopy = UnityExtensions.InstantiateAsChild(victoryScript.nextBlitzPrizeSpawnPoint, UIPrefabs.GetPrefab(PrizeButtonTileScript.PREFAB_NAME));
					prizeItemCopy.transform.localPosition = Vector3.zero;
				                		
					PrizeButtonTileScript fightCardPrize = prizeItemCopy.GetComponent<PrizeButtonTileScript>();
					fightCardPrize.Populate(tieredItem, false, false);
				}
			
				break;
			}
		}
		

	}
	
	/// <summary>
	/// The fight-card defeat adds the wounding module. The right bar first shows Players[0] at
	/// match-start HP, then drains from MaxHP to its end HP (0 if injured) and plays the injured
	/// tween when it ends below 1. After waits of animateHealthDuration and
	/// pauseAfterAnimateHealth, portrait 0 is tinted by the same injury test and Players[1]'s bar
	/// is set. The left module then shows before the blitz defeat panel.
	/// </summary>
	private PostMatchRevealCommand CreateFightCardDefeatSummary(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		result.Add(new ParallelCommand(new CoroutineCommand(PopulateDefeatSuperstars), new ActionCommand(()=>{ PopulateFightCardDefeat(controller); PopulateDefeatQuote();} )), false);
		result.Add(new ParallelCommand(new UITweenCommand(controller.defeatReShowTween), new UITweenCommand(superstarBackgroundDefeatTween), new ActionCommand(()=>{playShowDefeatTip(0.2f);}), new UITweenCommand(0.4f, superstarPlayerDefeatSequencePt1Tween), new ActionCommand(()=>
		{
			SetHealth(defeatedHealthBar, defeatedHealthLabel, WPGame.Instance.Players[0], true);
		})), true);  // last showmatchstart param = true,  to show match start health
		result.Add(new SerialCommand(new UITweenCommand(0.4f, woundingModuleShowRightTween), new WaitCommand(pauseAfterDefeatSequencePt1)), false);
		
		// should this be only health with buff?,   thought divergence between ai and player.   ai only detects passives.  I think thats fair,  and if player deselect a passive to increase health,  they deserve what they get.
		result.Add(new CoroutineCommand (()=>
		{
			return AnimateHealth(defeatedHealthBar, defeatedHealthLabel, WPGame.Instance.Players[0], isInjured(WPGame.Instance.Players[0]), woundingModuleInjuredRightTween);
		},()=>
		{
			SetHealth(defeatedHealthBar, defeatedHealthLabel, WPGame.Instance.Players[0]);
		}), false);
		
		result.Add(new WaitCommand(animateHealthDuration), false);
		result.Add(new WaitCommand(pauseAfterAnimateHealth), true);
		result.Add(new CoroutineCommand(()=>
		{
			return AnimateDefeatWrestlerTint(superStarPortraits[0], isInjured(WPGame.Instance.Players[0]));
		},()=>{
			SetDefeatWrestlerTint(superStarPortraits[0], isInjured(WPGame.Instance.Players[0]));
		}), false);
		result.Add(new ActionCommand(()=>
		{
			SetHealth(livingHealthBar, livingHealthLabel, WPGame.Instance.Players[1]);
		}), false);
		result.Add(new ParallelCommand(new UITweenCommand(superstarPlayerDefeatSequencePt2Tween), new UITweenCommand(woundingModuleShowLeftTween)), false);
		result.Add(new WaitCommand(pauseAfterDefeatSequencePt2), true);
		result.Add(new ActionCommand(()=>{ playDefeatBlitzShowTween(); } ), false);
		return result;
	}
	
	private void playDefeatBlitzShowTween()
	{
		StartCoroutine(playDefeatBlitzShowTweenCo());
	}
	
	private IEnumerator playDefeatBlitzShowTweenCo()
	{
		while (defeatScript == null)
			yield return 0;
		defeatScript.defeatBlitzShowTween.Play();
	}
	
	/// <summary>
	/// Uses the current active quest, the one just played, and the fight card of its league to show
	/// that match's reward, chosen by the quest's index in the league's quest list as in the
	/// victory flow.
	/// </summary>
	private void PopulateFightCardDefeat(PostMatchController_r16 controller)
	{
		CreateSummaryDefeat();
		
		QuestData nextQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
		FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(nextQuest.League.ID);
		
		RewardEntry tieredItem = null;
		for (int i = 0 ; i < nextQuest.League.Quests.Count; i++)
		{
			if (nextQuest.League.Quests[i].ID == nextQuest.ID)
			{
				tieredItem = new RewardEntry(fightCard.GetRewardTier().Items[i].stringID, null, null, -1);
				break;
			}
		}
		
		if (tieredItem != null)
		{
			defeatScript.blitzDefeatRewardName.text = tieredItem.DisplayName;
			GameObject prizeItemCopy = UnityExtensions.InstantiateAsChild(defeatScript.blitzDefeatRewardSpawnPoint, UIPrefabs.GetPrefab(PrizeButtonTileScript.PREFAB_NAME));
			prizeItemCopy.transform.localPosition = Vector3.zero;
			                		
			PrizeButtonTileScript fightCardPrize = prizeItemCopy.GetComponent<PrizeButtonTileScript>();
			fightCardPrize.Populate(tieredItem, false, false);
		}
		
		WrestlerItem currentWrestler = WPGame.Instance.OpponentPlayers[0].Wrestler;
		
		int fullHP = 0;
		int preMatchHP = 0;
		BoostController.Instance.GetWrestlerHealthWithTrainerBuffR15(currentWrestler, out preMatchHP, out fullHP, false);

	}
	
	
	
	
	
	/// <summary>
	/// Same sequence as the VS victory, but with the feud opponent and ally panels in place of the
	/// opponent and next-info panels, and without a win-streak tile.
	/// </summary>
	private PostMatchRevealCommand CreateFactionFeudVictorySummary(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		result.Add(new ActionCommand(()=>
		{
			PopulateSingleItem(controller);
			PopulateLootBoxes(controller);
			PopulatePlayerXP(controller);
			PopulateFactionXP(controller);
			PopulateFactionFeudSuperstars(controller);
			SetDefaultScrollerPosition();
		}));
		
		result.Add(new ParallelCommand(new UITweenCommand(summaryScrollShowTween), new UITweenCommand(controller.victoryReShowTween), new UITweenCommand(superstarBackgroundVictoryTween), new UITweenCommand(superstarDefeatSequencePt1Tween), new ActionCommand(()=>{ playSummaryFeudOppInfoShowTween();})), false);
		result.Add(new WaitCommand(pauseAfterVictorySequencePt1), true);
		result.Add(new ParallelCommand(new UITweenCommand(superstarDefeatSequencePt2Tween), new ActionCommand(()=>{ playSummaryFeudOppInfoHideTween();})), false);
		result.Add(new WaitCommand(pauseAfterVictorySequencePt2), true);
		result.Add(new ActionCommand(()=>{ playSummaryFeudAllyInfoShowTween();}), false );
		result.Add(new ActionCommand(pauseBeforeLevelUpPopup, ()=>{TryShowLevelUpPopup();}), false);
		return result;
	}
	
	private void playSummaryFeudOppInfoShowTween()
	{
		StartCoroutine(playSummaryFeudOppInfoShowTweenCo());
	}
	
	private IEnumerator playSummaryFeudOppInfoShowTweenCo()
	{
		while (victoryScript == null)
			yield return 0;
		victoryScript.summaryFeudOppInfoShowTween.Play();
	}
	
	private void playSummaryFeudOppInfoHideTween()
	{
		StartCoroutine(playSummaryFeudOppInfoHideTweenCo());
	}
	
	private IEnumerator playSummaryFeudOppInfoHideTweenCo()
	{
		while (victoryScript == null)
			yield return 0;
		victoryScript.summaryFeudOppInfoHideTween.Play();
	}
	
	private void playSummaryFeudAllyInfoShowTween()
	{
		StartCoroutine(playSummaryFeudAllyInfoShowTweenCo());
	}
	
	private IEnumerator playSummaryFeudAllyInfoShowTweenCo()
	{
		while (victoryScript == null)
			yield return 0;
		victoryScript.summaryFeudAllyInfoShowTween.Play();
	}
	
	/// <summary>
	/// Name and logo come from the current opponent matchup, falling back to the previous one; a
	/// missing or empty logo leaves the sprite as it was. The ally war score prefers the current
	/// alliance matchup, then the pending total warScoreFaction, and otherwise keeps its text. The
	/// opponent's wrestler goes into superStarPortraits[0] and the user's into
	/// defeatedSuperStarPortraits[0].
	/// </summary>
	private void PopulateFactionFeudSuperstars(PostMatchController_r16 controller)
	{
		
		CreateSummaryVictory();
		DeactivateSuperstarPortraits(superStarPortraits);		
		DeactivateSuperstarPortraits(defeatedSuperStarPortraits);
		
		string feudFaction = string.Empty;
		string feudFactionLogo = string.Empty;
		FactionFeudMatchup feudMatchup = Singleton<FactionFeudManager>.Instance.curOpponentMatchup;
		if(feudMatchup == null)
			feudMatchup = Singleton<FactionFeudManager>.Instance.prevOpponentMatchup;
		if(feudMatchup == null)
		{	feudFaction = string.Empty;
			feudFactionLogo = string.Empty;
		}
		else
		{	feudFaction = feudMatchup.factionName;
			feudFactionLogo = feudMatchup.factionLogo;
		}
		
		WrestlerItem wrestler = WPGame.Instance.UserPlayers[0].Wrestler;
		WrestlerItem wrestlerOpp = WPGame.Instance.OpponentPlayers[0].Wrestler;
		
		victoryScript.feudAllyName.text = Singleton<AllianceManager>.Instance.PlayerAlliance.Name;	
		victoryScript.feudAllyFactionLogo.overrideSprite = AllianceLogoDataManager.Instance.GetSelfSprite();
		
		victoryScript.feudOppName.text = feudFaction;	
		if ( !string.IsNullOrEmpty(feudFactionLogo) )
		{
		victoryScript.feudOppFactionLogo.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(feudFactionLogo);	
		}
		
		if ( Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null )
		{
			victoryScript.feudAllyWarScore.text = Singleton<FactionFeudManager>.Instance.curAllianceMatchup.factionWarScore.ToString();
		}
		else if ( Singleton<FactionFeudManager>.Instance.curPendingMatchup != null )
		{
			victoryScript.feudAllyWarScore.text = Singleton<FactionFeudManager>.Instance.warScoreFaction.ToString();
		}
		
		if ( Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null )
		{
			victoryScript.feudOppWarScore.text = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.factionWarScore.ToString();
		}
		else if ( Singleton<FactionFeudManager>.Instance.prevOpponentMatchup != null )
		{
			victoryScript.feudOppWarScore.text = Singleton<FactionFeudManager>.Instance.prevOpponentMatchup.factionWarScore.ToString();
		}
		else
		{
			victoryScript.feudOppWarScore.text = string.Empty;
		}
		
		ActivateAndSetSuperstarPortrait(superStarPortraits, 0, WPGame.Instance.OpponentPlayers[0].Wrestler);
		ActivateAndSetSuperstarPortrait(defeatedSuperStarPortraits, 0, WPGame.Instance.UserPlayers[0].Wrestler);
	}
	
	/// <summary>
	/// Runs the same wounding-module steps as the fight-card defeat, then tests matchWarScore &gt;
	/// 0. When true, it shows the feud panel and counts the war score up after 1.8 seconds.
	/// Otherwise it shows the no-score panel with the faction's stored score; a null matchWarScore
	/// makes the comparison false.
	/// </summary>
	private PostMatchRevealCommand CreateFactionFeudDefeatSummary(PostMatchController_r16 controller)
	{
		PostMatchRevealCommand result = new PostMatchRevealCommand();
		
		result.Add(new ParallelCommand(new CoroutineCommand(PopulateDefeatSuperstars), new ActionCommand(()=>{ PopulateFactionFeudDefeat(controller); PopulateDefeatQuote();} )), false);
		result.Add(new ParallelCommand(new UITweenCommand(controller.defeatReShowTween), new UITweenCommand(superstarBackgroundDefeatTween), new ActionCommand(()=>{playShowDefeatTip(0.2f);}), new UITweenCommand(0.4f, superstarPlayerDefeatSequencePt1Tween), new ActionCommand(()=>
		{
			SetHealth(defeatedHealthBar, defeatedHealthLabel, WPGame.Instance.Players[0],true);
		})), true);  // last showmatchstart param = true,  to show match start health
		result.Add(new SerialCommand(new UITweenCommand(0.4f, woundingModuleShowRightTween), new WaitCommand(pauseAfterDefeatSequencePt1)), false);
		
		result.Add(new CoroutineCommand (()=>
		{
			return AnimateHealth(defeatedHealthBar, defeatedHealthLabel, WPGame.Instance.Players[0], isInjured(WPGame.Instance.Players[0]), woundingModuleInjuredRightTween);
		},()=>
		{
			SetHealth(defeatedHealthBar, defeatedHealthLabel, WPGame.Instance.Players[0]);
		}), false);

		result.Add(new WaitCommand(animateHealthDuration), false);
		result.Add(new WaitCommand(pauseAfterAnimateHealth), true);
		result.Add(new CoroutineCommand(()=>
		{
			return AnimateDefeatWrestlerTint(superStarPortraits[0], isInjured(WPGame.Instance.Players[0]));
		},()=>{
			SetDefeatWrestlerTint(superStarPortraits[0], isInjured(WPGame.Instance.Players[0]));
		}), false);
		result.Add(new ActionCommand(()=>
		{
			SetHealth(livingHealthBar, livingHealthLabel, WPGame.Instance.Players[1]);
		}), false);
		result.Add(new ParallelCommand(new UITweenCommand(superstarPlayerDefeatSequencePt2Tween), new UITweenCommand(woundingModuleShowLeftTween)), false);
		result.Add(new WaitCommand(pauseAfterDefeatSequencePt2), true);
		result.Add( new ConditionalCommand(() => {return controller.matchWarScore > 0;},
		                                   new ParallelCommand(
			                               new ActionCommand(()=>{ playDefeatFeudShowTween();}),
			                               new CoroutineCommand(() => {return AnimateDefeatWarScore(controller, 1.8f);},
			                                   ()=>{ PopulateDefeatWarScore(controller); }
			                                   )
		                                   ),
		                                   new ParallelCommand(
			                               new ActionCommand(()=>{ playDefeatFeudShowNoWarScoreTween();}),
			                               new ActionCommand(()=>{ PopulateDefeatFactionWarScore(); })
			                        )), false);
		
		
		return result;
	}
	
	private void playDefeatFeudShowTween()
	{
		StartCoroutine(playDefeatFeudShowTweenCo());
	}
	
	private IEnumerator playDefeatFeudShowTweenCo()
	{
		while( defeatScript == null )
			yield return 0;
		defeatScript.defeatFeudShowTween.Play();
	}
	
	private void playDefeatFeudShowNoWarScoreTween()
	{
		StartCoroutine(playDefeatFeudShowNoWarScoreTweenCo());
	}
	
	private IEnumerator playDefeatFeudShowNoWarScoreTweenCo()
	{
		while( defeatScript == null )
			yield return 0;
		defeatScript.defeatFeudShowNoWarScoreTween.Play();
	}
	
	/// <summary>
	/// Fills the feud defeat panel and works out the war-score values used later. Example: a
	/// post-match score of 1250 and matchWarScore 50 give preMatchWarScore 1200, which is shown
	/// first, and a delta label "+50". A null matchWarScore counts as 0 in the subtraction and
	/// formats as "+" alone.
	/// </summary>
	private void PopulateFactionFeudDefeat(PostMatchController_r16 controller)
	{
		
		CreateSummaryDefeat();
		defeatScript.feudAllyNameDefeat.text = Singleton<AllianceManager>.Instance.PlayerAlliance.Name;	
		defeatScript.feudAllyFactionLogoDefeat.overrideSprite = AllianceLogoDataManager.Instance.GetSelfSprite();
		
		//get the current feud matchup opponent info
		//Just grab the first one for now, its the only one you'll ever have
		
		FactionFeudMatchup opponentMatchup = Singleton<FactionFeudManager>.Instance.curOpponentMatchup;
		
		string opponentName = string.Empty;
		string opponentLogo = string.Empty;
		
		if (opponentMatchup != null)
		{
			opponentName = opponentMatchup.factionName;
			opponentLogo = opponentMatchup.factionLogo;
		}
		
		defeatScript.feudOppNameDefeat.text = opponentName;
		if ( !string.IsNullOrEmpty(opponentLogo) )
		{
		defeatScript.feudOppFactionLogoDefeat.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(opponentLogo);	
		}
		
		if ( Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null )
		{
			defeatScript.feudOppDefeatWarScore.text = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.factionWarScore.ToString();
		}
		
		
		// get pre match score and set it
		if( Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null )
		{
			 // When neither matchup exists, postMatchWarScore keeps its previous value.
			 postMatchWarScore = Singleton<FactionFeudManager>.Instance.curAllianceMatchup.factionWarScore;
		}
		else if ( Singleton<FactionFeudManager>.Instance.curPendingMatchup != null )
		{
			 postMatchWarScore = Singleton<FactionFeudManager>.Instance.warScoreFaction;
		}
		
		preMatchWarScore = postMatchWarScore - (controller.matchWarScore == null ? 0 : (int)controller.matchWarScore);
		defeatScript.feudDefeatWarScore.text = preMatchWarScore.ToString();
		defeatScript.feudDefeatWarScoreDelta.text = string.Format("+{0}", controller.matchWarScore);
		
		int fullHP = (int)WPGame.Instance.OpponentPlayers[0].HP;
		int preMatchHP = (int)WPGame.Instance.OpponentPlayers[0].MaxHP;
	}
	
	/// <summary>
	/// Waits startingDelay, then counts from preMatchWarScore up to postMatchWarScore in about 0.5
	/// seconds, showing values rounded down; going from 1200 to 1250 gives a speed of 100 per
	/// second. It reads the fields that PopulateFactionFeudDefeat set in the first step.
	/// </summary>
	private IEnumerator AnimateDefeatWarScore(PostMatchController_r16 controller, float startingDelay = 0.0f)
	{
		yield return new WaitForSeconds(startingDelay);
		float animateWarScore = preMatchWarScore;
		float duration = 0.5f;
		float speed = (controller.matchWarScore == null? 0 : (int)controller.matchWarScore) / duration;
		while(animateWarScore < postMatchWarScore)
		{
			animateWarScore = Mathf.Min(animateWarScore + (Time.deltaTime * speed), postMatchWarScore );
			defeatScript.feudDefeatWarScore.text =  Mathf.Floor(animateWarScore).ToString();
			yield return null;
		}
	}
	
	private void PopulateDefeatWarScore(PostMatchController_r16 controller)
	{
		CreateSummaryDefeat();
		// The skip path writes the post-match total the animation ends on.
		defeatScript.feudDefeatWarScore.text = postMatchWarScore.ToString();
	}
	
	/// <summary>
	/// Used when no war score was earned: shows the current alliance matchup's score, else the
	/// previous one's, and otherwise leaves the label as it was.
	/// </summary>
	private void PopulateDefeatFactionWarScore()
	{
		CreateSummaryDefeat();
		
		if ( Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null)
		{
			defeatScript.feudDefeatWarScore.text = Singleton<FactionFeudManager>.Instance.curAllianceMatchup.factionWarScore.ToString();
		}
		else if (Singleton<FactionFeudManager>.Instance.prevAllianceMatchup != null )
		{
			defeatScript.feudDefeatWarScore.text = Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.factionWarScore.ToString();
		}
	}
	
	
	
	
	/// <summary>
	/// Adds a new active tile under rewardsGrid on each call; tiles appear in call order, so the
	/// order of the populate calls in the victory builders sets the order in the scroller.
	/// </summary>
	private PostMatchRewardScrollerTile InstantiateRewardScrollerPrizeTile()
	{
		GameObject item = rewardsGrid.InstantiateAsChild(rewardScrollerPrizeTilePrefab);
		item.SetActive(true);
		PostMatchRewardScrollerTile i = item.GetComponent<PostMatchRewardScrollerTile>();
		return i;
	}

	/// <summary>
	/// Adds at most one headline tile, chosen by flow type: the first-time reward for road and
	/// fight-card wins, the notoriety delta for VS when a pvpReward exists, and the war score for
	/// feud wins when matchWarScore has a value. Other flow types add nothing.
	/// </summary>
	private void PopulateSingleItem(PostMatchController_r16 controller)
	{
		if (controller.flowType == typeof(PostMatchTheRoadVictoryFLow))
		{
			RewardEntry firstTimeReward = controller.GetFirstTimeReward();
			if (firstTimeReward != null)
			{
				InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None
					, LORNETIALocalization.Get("!!PM_SUMMARY_FIRST_TIME")
					, firstTimeReward, true, false);
			}
		}
		else if (controller.flowType == typeof(PostMatchFightCardVictoryFlow))
		{
			RewardEntry firstTimeReward = controller.GetFirstTimeReward();
			if (firstTimeReward != null)
			{
				InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None
					, LORNETIALocalization.Get("!!FC_REWARD")
					, firstTimeReward, true, false);
			}
		}
		else if (controller.flowType == typeof(PostMatchVSVictoryFlow))
		{
			if (controller.pvpReward != null)
				InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None
					, LORNETIALocalization.Get("!!PM_SUMMARY_NOTORIETY")
					, notorietyIcon
					, string.Format("+{0}", ICMultiplayer.lastPVPBattleReward.rankpointdelta)
					, true, false, null);
				
		}
		else if (controller.flowType == typeof(PostMatchFactionFeudVictoryFlow))
		{
			if (controller.matchWarScore != null)
				InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None
					, LORNETIALocalization.Get("!!PM_SUMMARY_WAR_SCORE")
					, warScoreIcon
					, string.Format("+{0}", controller.matchWarScore)
					,true, false, null);
		}
	}
	
	/// <summary>
	/// Adds one crate tile for each gem-count breakpoint reached, in order, and stops at the first
	/// one missed. Example: breakpoints 3, 6 and 9 with 7 gems destroyed give crates 1 and 2, both
	/// pink; from the third crate on they are blue. A breakpoint with no looted item at its index
	/// gets no tile.
	/// </summary>
	private void PopulateLootBoxes(PostMatchController_r16 controller)
	{
		// first time reward will be given out in the posted list
		int gemCountDestroyed = RewardManager.GetDestroyedLootGemCount();

		for (int i = 0; i < RewardManager.GetListOfRequiredGemCount().Count; ++i)
		{
			if (RewardManager.mQuestRewards.ItemLooted.Count <= i)
				continue;

			int breakpoint = RewardManager.GetListOfRequiredGemCount()[i];

			if (gemCountDestroyed < breakpoint)
				break;

			PostMatchRewardScrollerTile.LootCrateType crateType = (i < 2) ? PostMatchRewardScrollerTile.LootCrateType.Pink : PostMatchRewardScrollerTile.LootCrateType.Blue;
			RewardEntry rewardItemType = RewardManager.mQuestRewards.ItemLooted[i];

			// The "<index>" placeholder in the label becomes the 1-based crate number.
			InstantiateRewardScrollerPrizeTile().Populate(crateType
				, LORNETIALocalization.Get("!!PM_SUMMARY_LOOT_BOX").Replace("<index>", (i + 1).ToString())
				, rewardItemType, true, true);
		}
	}

	private void PopulateWinStreakBonus(PostMatchController_r16 controller)
	{
		if (controller.VSWinStreakBonus > 0)
		{
			// Wraps the bonus in a "PVPFamePoint" reward entry so the tile is built like any other
			// reward tile.
			RewardEntry rewardItemType = new RewardEntry("PVPFamePoint", controller.VSWinStreakBonus, 0, -1);
			InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None, LORNETIALocalization.Get("!!PM_SUMMARY_WIN_STREAK"), rewardItemType, true, false);
		}
	}
	
	private void PopulatePlayerXP(PostMatchController_r16 controller)
	{
		if (RewardManager.mQuestRewards.XP > 0)
		{
			InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None
				, LORNETIALocalization.Get("!!PM_SUMMARY_PLAYER_XP")
				, playerXpIcon
				, string.Format("+{0}", RewardManager.mQuestRewards.XP)
				,true, false, (e)=>{
					Singleton<UIToolTipController>.Instance.Show(e, rewardToolTipConfig
					, LORNETIALocalization.Get("!!PM_SUMMARY_TOOLTIP_XP")
					);
				});
		}
	}
	
	private void PopulateFactionXP(PostMatchController_r16 controller)
	{
		// Shown only when the player's alliance has a real name and some faction XP was earned.
		if (Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName() && Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.EarnedFactionXP > 0)
		{
			InstantiateRewardScrollerPrizeTile().Populate(PostMatchRewardScrollerTile.LootCrateType.None
				, LORNETIALocalization.Get("!!PM_SUMMARY_FACTION_XP")
				, factionXpIcon
				, string.Format("+{0}", Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.EarnedFactionXP)
				,true, false, (e)=>{
					Singleton<UIToolTipController>.Instance.Show(e, rewardToolTipConfig
					, LORNETIALocalization.Get("!!PM_SUMMARY_TOOLTIP_FXP")
					);
				});
		}
	}
	
	private void SetDefaultScrollerPosition()
	{
		StartCoroutine(SetDefaultScrollerPositionCo());
	}
	
	/// <summary>
	/// Waits for the end of the frame so layout has sized the content after the new tiles. When the
	/// content is wider than the view, the grid starts at contentWidth/2 and the tween moves it to
	/// scrollRectWidth - contentWidth/2. Example with scrollSpeed 0.75: content 1200 and view 800
	/// run from 600 to 200, a distance of 400, for 400/150*1.5 = 4 seconds. Content of 900 gives a
	/// distance of 100, which works out to 1 second and is raised to minimumScrollDuration. Content
	/// that fits does not scroll.
	/// </summary>
	private IEnumerator SetDefaultScrollerPositionCo()
	{
		yield return new WaitForEndOfFrame();
		float scrollRectWidth = rewardsScrollRect.GetComponent<RectTransform>().GetWidth();
		float contentWidth = rewardsScrollRect.content.GetComponent<RectTransform>().GetWidth();
		if (contentWidth > scrollRectWidth)
		{
			rewardsGrid.transform.localPosition = new Vector3(contentWidth / 2.0f, 0.0f, 0.0f);
			summaryAutoScrollPositionTween.from = new Vector3(contentWidth / 2.0f, -100.0f, 0.0f);
			summaryAutoScrollPositionTween.to = new Vector3(scrollRectWidth - (contentWidth / 2.0f), -100.0f, 0.0f);
			// This is the distance between the start and end x positions; the outer Abs keeps the
			// duration positive.
			float difference = Mathf.Abs(Mathf.Abs((contentWidth / 2.0f)) - Mathf.Abs(scrollRectWidth - (contentWidth / 2.0f)));
			summaryAutoScrollPositionTween.duration = Mathf.Max(((difference / 150.0f) * (scrollSpeed * 2.0f)), minimumScrollDuration);
			summaryAutoScrollTween.Play();
		}
	}
	
	/// <summary>
	/// XP before the reward is the current RankXP minus the reward, for example 1050 - 100 = 950.
	/// The levels at 950 and at the current XP go to CheckForLevelUp, and then any pending rank-up
	/// notice of that type is shown. Nothing happens without quest rewards or with zero XP.
	/// </summary>
	private void TryShowLevelUpPopup()
	{
		if (RewardManager.mQuestRewards != null && RewardManager.mQuestRewards.XP > 0)
		{
			int xpBeforeReward = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP - RewardManager.mQuestRewards.XP;
			XPLevelData firstData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelDataAt(xpBeforeReward);
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForLevelUp(firstData.mCurrentLevel, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel);
			GameNoticeManager.ShowNoticeIfSameType(typeof(RankupRewardNoticeNode));
		}
	}

	/// <summary>
	/// Creates the defeat panel if needed, shows the quote tip and fills it with the victory line
	/// and name of Players[1]'s superstar group; an unknown group leaves the previous text in
	/// place.
	/// </summary>
	private void PopulateDefeatQuote()
	{
		CreateSummaryDefeat();
		defeatScript.quoteTip.gameObject.SetActive(true);
		SSGroupData data = SSGroupDataManager.Instance.GetData(WPGame.Instance.Players[1].Wrestler.Form.GroupID);
		if(data != null)
		{
			defeatScript.quoteTip.Val_Prompt.text = data.dialogueVictory;
			defeatScript.quoteTip.Val_Prompt2.text = data.Name;			
		}
	}
}
