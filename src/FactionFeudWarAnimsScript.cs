/*
 * Plays a full-screen faction feud animation in one of three modes (opponent found, end of brawl,
 * end of feud), which it reads from the screen info on push. PushRoutine asks FactionFeudManager
 * for the mode's animation, tints the UI with the feud colors and calls StartAnimation.
 * StartAnimation's reset tween hands control to ResetRoots, which starts the AnimSequence
 * coroutine. AnimSequence re-checks the manager about once per frame until the mode's data is
 * present, restarting itself up to a retry cap, and then reveals the faction and member blocks.
 * Update runs a frame watchdog that closes the screen and a stall checker that restarts the
 * sequence. In end-of-feud mode a tap then runs AnimSequenceRewards, which shows the trophy and
 * rewards for the faction's rank.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FactionFeudWarAnimsScript : UIScreen
{
	public const string prefabName = "frontEnd_factionFeud_warAnims";

	/// <summary>
	/// Keys PushRoutine uses with TryGet on the ScreenInfo; the mode decides which of the two IDs
	/// matters.
	/// </summary>
	public const string infoWarAnimMode = "warAnimMode";
	public const string infoBrawlID = "brawlID";
	public const string infoFeudID = "feudID";

	#region Public Variables
	[Header("Roots")]
	public GameObject TopSpacerRoot; 
	public GameObject FactionBlockRoot;
	public GameObject MembersBlockRoot;
	public GameObject ScorePlateBlockRoot;
	public GameObject StatBlockRoot;
	public GameObject CongratsRoot;
	public GameObject WinnerBlockRoot;
	public GameObject RewardsBlockRoot;

	public GameObject TapToContinueRoot;

	[Header("")]
	public Text val_Title;
	public Text val_Title2;
	public FactionFeudFactionTileScript FactionTile;
	public FactionFeudMemberLineupTileScript FactionMemberTileTemplate;
	public GameObject line1Root;
	public GameObject line2Root;

	public Text val_BrawlPageTimerType;
	public Text val_BrawlPageTimer;
	public GameObject FactionTileTimerRoot;

	public GameObject FactionTileWarScoreRoot;
	public Text val_FactionTileWarScore;

	public Text val_TotalWarScore;

	public Image TophyArt;
	public Text val_TrophyPlace;
	public Text val_TrophyDesc;

	public GameObject RewardScrollTile;
	#endregion

	#region Private Variables
	/// <summary>
	/// True while this screen holds an InputLock. Every Lock and Unlock here checks it, so the
	/// screen neither locks twice nor unlocks a lock it did not take.
	/// </summary>
	private bool isLocked = false;

	/// <summary>
	/// Set by OnClickTap after each tap, so in end-of-feud mode the first tap starts the rewards
	/// and the next one closes; StartAnimation clears it.
	/// </summary>
	bool isTapped = false;

	string thisBrawlID = "";
	string thisFeudID = "";

	Coroutine animCo = null;

	bool requestedLeaderboardData = false;

	/// <summary>
	/// Frame counter armed by StartStallChecker and advanced in Update; once it passes
	/// StallCheckMax the sequence is restarted.
	/// </summary>
	private bool isStallChecking = false;
	private int StallCheckTicker = 0;
	private int StallCheckMax = 0;

	/// <summary>
	/// Counts not-ready retries of AnimSequence; nothing here resets it, so the cap of 100 covers
	/// the screen's whole life.
	/// </summary>
	private int AbortTicker = 0;

	/// <summary>
	/// Frames counted by Update; if it passes 200 while isErrorTicking is still true, the screen
	/// closes. AnimSequence clears isErrorTicking once the faction block tween starts.
	/// </summary>
	private int ErrorTicker = 0;
	private bool isErrorTicking = true;
	#endregion

	#region Colorizers
	[Header("Feud Colorize")]
	public GameObject[] ColorizePrimary1;
	public GameObject[] ColorizePrimary2;
	
	public GameObject[] ColorizeSecondary1;
	public GameObject[] ColorizeSecondary2;
	#endregion

	#region TWEEN CONTROLLERS
	[Header("Tween Controllers")]
	public UITweenController ResetTween;
	public UITweenController ShowFactionBlockTween;
	public UITweenController ShowFactionTileTween;
	public UITweenController HideFactionTileTween;
	public UITweenController ShowMembersBlockTween;
	public UITweenController HideMembersBlockTween;
	public UITweenController ShowScorePlateBlockTween;
	public UITweenController ShowStatBlockTween;
	public UITweenController HideStatBlockTween;
	public UITweenController ShowCongratsTween;
	public UITweenController ShowWinnerBlockTween;
	public UITweenController ShowRewardsBlockTween;
	public UITweenController ShowTapToContinueTween;
	public UITweenController HideTapToContinueTween;
	#endregion

	#region Properties
	private WarAnimModes animMode;
	#endregion

	#region Work Variables
	Coroutine timerCo = null;
	#endregion

	public enum WarAnimModes
	{
		OPPONENT_FOUND = 0,
		END_OF_BRAWL = 1,
		END_OF_FEUD = 2
	}

	/// <summary>
	/// Setting this true makes the next Update pick a random mode and replay the animation; Update
	/// clears it first, so it fires once.
	/// </summary>
	public bool testWarAnim = false;

	#region Behaviors
	public override void Setup()
	{
	}

	public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		animMode = info.TryGet<WarAnimModes>(infoWarAnimMode);
		thisBrawlID = info.TryGet<string>(infoBrawlID);
		thisFeudID = info.TryGet<string>(infoFeudID);

		yield return base.PushRoutine(info);

		base.PostPush();

		// AnimSequence later waits on FactionFeudManager for matchup or leaderboard data and
		// retries until it is present.
		if (!string.IsNullOrEmpty(thisBrawlID))
		{
			if (animMode == WarAnimModes.OPPONENT_FOUND)
			{
				Singleton<FactionFeudManager>.Instance.ShowBrawlMatchMakeAnim(thisBrawlID);
			}
			else if (animMode == WarAnimModes.END_OF_BRAWL)
			{
				Singleton<FactionFeudManager>.Instance.ShowEndBrawlAnim(thisBrawlID);
			}
		}
		else if (!string.IsNullOrEmpty(thisFeudID))
		{
			if (animMode == WarAnimModes.END_OF_FEUD)
			{
				Singleton<FactionFeudManager>.Instance.ShowFeudEndAnim(thisFeudID);
			}
		}

		if (!string.IsNullOrEmpty(thisFeudID))
		{
			if (animMode == WarAnimModes.END_OF_FEUD)
			{
				Singleton<FactionFeudManager>.Instance.ShowFeudEndAnim(thisFeudID);
			}
		}

		Singleton<PlayerInfoScript>.Instance.SaveWP(null);

		// Colors come from the current feud, or from the previous one when no feud is current.
		feudColorize();

		StartAnimation();
	}

	void StartAnimation()
	{
		// Cleared so the first tap after a start or restart is handled as a new tap by OnClickTap.
		isTapped = false;

		// The template stays hidden so only the clones made by PopulateMemberTiles appear.
		FactionMemberTileTemplate.gameObject.SetActive(false);

		// ResetRoots is the tween's callback, so hiding the blocks and starting AnimSequence
		// happen there, not here.
		ResetTween.PlayWithCallback(ResetRoots, true);
	}

	/// <summary>
	/// Replaces the running sequence with a fresh run from the top. AnimSequence calls it on itself
	/// after a not-ready check, and Update calls it when the stall checker trips.
	/// </summary>
	void ReStartAnimation()
	{
		StopAnimation();
		animCo = StartCoroutine(AnimSequence());
	}

	void StopAnimation()
	{
		if (animCo != null)
		{
			StopCoroutine(animCo);
			animCo = null;
		}
	}

	/// <summary>
	/// Hides every content block so each run starts from a blank screen, then starts a new
	/// AnimSequence in place of any running one.
	/// </summary>
	void ResetRoots()
	{
		TopSpacerRoot.SetActive(false);

		FactionBlockRoot.SetActive(false);
		MembersBlockRoot.SetActive(false);

		ScorePlateBlockRoot.SetActive(false);

		StatBlockRoot.SetActive(false);
		CongratsRoot.SetActive(false);

		WinnerBlockRoot.SetActive(false);

		RewardsBlockRoot.SetActive(false);

		TapToContinueRoot.SetActive(true);

		StopAnimation();
		animCo = StartCoroutine(AnimSequence());
	}

	IEnumerator AnimSequence()
	{
		if (!isLocked)
		{
			InputLock.Lock();
			isLocked = true;
		}

		// After more than 100 not-ready retries (about one frame each) the screen gives up and
		// closes. The input lock is released first so closing does not leave input blocked.
		if (AbortTicker > 100)
		{
			if (isLocked)
			{
				InputLock.Unlock();
				isLocked = false;
			}

			// CloseScreen does not end this coroutine, so it stops here.
			CloseScreen();
			yield break;
		}

		if (animMode == WarAnimModes.OPPONENT_FOUND)
		{
			// Ready only when the current opponent matchup exists, has a non-empty name and has at
			// least one member.
			bool dataReady = false;
			if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
			{
				if (!string.IsNullOrEmpty(Singleton<FactionFeudManager>.Instance.curOpponentMatchup.name))
				{
					if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members != null)
					{
						if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberCount() > 0)
						{
							dataReady = true;
						}
					}
				}
			}

			if (!dataReady)
			{
				// Waiting one frame before restarting gives the manager time; each retry counts
				// toward the abort cap above.
				yield return 0;
				AbortTicker++;

				// We will loop back to restart the process
				ReStartAnimation();
				yield break;
			}
		}

		if (animMode == WarAnimModes.END_OF_BRAWL)
		{
			// Both previous matchups, ours and the opponent's, must exist with non-empty names,
			// since the brawl recap shows one and then the other.
			bool dataReady = false;
			if (Singleton<FactionFeudManager>.Instance.prevAllianceMatchup != null && Singleton<FactionFeudManager>.Instance.prevOpponentMatchup != null)
			{
				if (!string.IsNullOrEmpty(Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.name) && !string.IsNullOrEmpty(Singleton<FactionFeudManager>.Instance.prevOpponentMatchup.name))
				{
					dataReady = true;
				}
			}

			if (!dataReady)
			{
				yield return 0;
				AbortTicker++;

				// We will loop back to restart the process
				ReStartAnimation();
				yield break;
			}
		}

		if (animMode == WarAnimModes.END_OF_FEUD)
		{
			bool dataReady = false;
			bool dataIsBad = false;
			if (Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard != null)
			{
				// Rank is 1-based and -1 means no rank; rank 5 needs at least 5 leaderboard
				// entries. A null leaderboard counts as not yet loaded and is retried, while a
				// missing or out-of-range rank closes the screen.
				int myFactionRank = Singleton<FactionFeudManager>.Instance.GetMyFactionRank();
				if (myFactionRank != -1)
				{
					if (Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard.Count >= myFactionRank)
					{
						dataReady = true;
					}
					else
					{
						dataIsBad = true;
					}
				}
				else
				{
					dataIsBad = true;
				}
			}

			if (dataIsBad)
			{
				if (isLocked)
				{
					InputLock.Unlock();
					isLocked = false;
				}

				CloseScreen();
				yield break;
			}
			else
			{
				if (!dataReady)
				{
					yield return 0;
					AbortTicker++;

					// We will loop back to restart the process
					ReStartAnimation();
					yield break;
				}
			}

		}


		bool autoTap = false;


		yield return new WaitForSeconds(0.15f);

		if (animMode == WarAnimModes.OPPONENT_FOUND || animMode == WarAnimModes.END_OF_BRAWL)
		{
			if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
			{
				if (animMode == WarAnimModes.OPPONENT_FOUND)
				{
					var curOppData = Singleton<FactionFeudManager>.Instance.curOpponentMatchup;

					// Opponent-found shows the matchup's own factionCount, while end-of-brawl
					// counts the members of the previous matchup instead.
					FactionTile.PopulateValues(curOppData.factionName, curOppData.factionLogo, curOppData.factionLevel, curOppData.factionCount, curOppData.factionWarScore);
				}
			}

			if (animMode == WarAnimModes.END_OF_BRAWL)
			{
				if (Singleton<FactionFeudManager>.Instance.prevOpponentMatchup != null)
				{
					var oppData = Singleton<FactionFeudManager>.Instance.prevOpponentMatchup;

					if (oppData != null)
					{
						int numMembers = oppData.GetMemberCount();
						FactionTile.PopulateValues(oppData.factionName, oppData.factionLogo, oppData.factionLevel, numMembers, oppData.factionWarScore);
					}
				}
			}

			TopSpacerRoot.SetActive(true);
			FactionBlockRoot.SetActive(true);
			MembersBlockRoot.SetActive(true);

			if (animMode == WarAnimModes.OPPONENT_FOUND)
			{
				val_Title.text = LORNETIALocalization.Get("!!FF_OPP_FOUND");
				val_Title2.text = LORNETIALocalization.Get("!!FF_OPP_FOUND");

				FactionTileTimerRoot.SetActive(true);
				FactionTileWarScoreRoot.SetActive(false);

				// The timer runs only in opponent-found mode, the one mode that shows the timer
				// root.
				StartTimer();
			}
			else
			{
				FactionTileTimerRoot.SetActive(false);
				FactionTileWarScoreRoot.SetActive(true);

				ScorePlateBlockRoot.SetActive(true);
				val_Title.text = LORNETIALocalization.Get("!!FF_BRAWL_ENDED");
				val_Title2.text = LORNETIALocalization.Get("!!FF_BRAWL_ENDED");
			}
		}
		else if (animMode == WarAnimModes.END_OF_FEUD)
		{
			int myFactionRank = Singleton<FactionFeudManager>.Instance.GetMyFactionRank();
			// Rank 3 reads index 2; the check above ensured the count is at least the rank.
			var data = Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard[myFactionRank - 1];

			FactionTile.PopulateLeaderboard(data);

			FactionTileTimerRoot.SetActive(false);
			FactionTileWarScoreRoot.SetActive(true);

			FactionBlockRoot.SetActive(true);

			// End of feud has no member block, so at the end the sequence calls OnClickTap itself
			// and goes straight to the rewards.
			autoTap = true;

			val_Title.text = LORNETIALocalization.Get("!!FF_FEUD_OVER");
			val_Title2.text = LORNETIALocalization.Get("!!FF_FEUD_OVER");
		}

		val_Title.transform.localPosition = Vector3.zero;
		val_Title2.transform.localPosition = Vector3.zero;

		// WaitForSeconds uses scaled time. If this 0.3 s wait outlasts 100 Update frames (for
		// example with the time scale at zero), Update stops the checker and restarts the
		// sequence.
		StartStallChecker(100);
		yield return new WaitForSeconds(0.3f);
		StopStallChecker();

		ShowFactionBlockTween.Play();

		// From here the Update watchdog no longer closes the screen; nothing in this class turns
		// it back on.
		isErrorTicking = false;

		if (animMode == WarAnimModes.OPPONENT_FOUND)
		{
			yield return new WaitForSeconds(0.3f);
			ShowMembersBlockTween.Play();

			if (Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
			{
				// Started as its own coroutine, so tiles keep popping in while this sequence moves
				// on.
				StartCoroutine(PopulateMemberTiles(Singleton<FactionFeudManager>.Instance.curOpponentMatchup.members, false));
			}

			yield return new WaitForSeconds(0.5f);
		}
		else if (animMode == WarAnimModes.END_OF_BRAWL)
		{
			yield return new WaitForSeconds(0.3f);
			ShowMembersBlockTween.Play();

			if (Singleton<FactionFeudManager>.Instance.prevOpponentMatchup != null)
			{
				StartCoroutine(PopulateMemberTiles(Singleton<FactionFeudManager>.Instance.prevOpponentMatchup.members, false));
			}

			yield return new WaitForSeconds(0.5f);
		}

		if (animMode == WarAnimModes.END_OF_BRAWL)
		{
			// Give time for Analysis
			yield return new WaitForSeconds(5f);

			// The opponent's tile and members are hidden, and then the tile is refilled with this
			// faction's previous matchup and shown again.
			HideFactionTileTween.Play();

			yield return new WaitForSeconds(0.3f);

			HideMembersBlockTween.Play();

			yield return new WaitForSeconds(0.3f);

			if (Singleton<FactionFeudManager>.Instance.prevAllianceMatchup != null)
			{
				var allyData = Singleton<FactionFeudManager>.Instance.prevAllianceMatchup;

				if (allyData != null)
				{
					int numMembers = allyData.GetMemberCount();
					FactionTile.PopulateValues(allyData.factionName, allyData.factionLogo, allyData.factionLevel, numMembers, allyData.factionWarScore);
				}
			}

			ShowFactionTileTween.Play();

			yield return new WaitForSeconds(0.3f);

			// Sums the war score of every non-null ally member for the score plate; scores 120 and
			// 80 plus a null entry give 200.
			int WarScoreTally = 0;

			if (Singleton<FactionFeudManager>.Instance.prevAllianceMatchup != null)
			{
				StartCoroutine(PopulateMemberTiles(Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.members, true));

				for (int i = 0; i < Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.members.Length; i++)
				{
					if (Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.members[i] != null)
					{
						WarScoreTally += Singleton<FactionFeudManager>.Instance.prevAllianceMatchup.members[i].warScore;
					}
				}
			}

			ShowMembersBlockTween.Play();
			val_TotalWarScore.text = WarScoreTally.ToString();

			yield return new WaitForSeconds(0.3f);

			ShowScorePlateBlockTween.Play();

			yield return new WaitForSeconds(0.5f);
		}

		// Input is released before the tap prompt appears so the player can tap to continue.
		if (isLocked)
		{
			InputLock.Unlock();
			isLocked = false;
		}

		if (autoTap)
		{
			OnClickTap();
		}
		else
		{
			yield return new WaitForSeconds(0.3f);
			ShowTapToContinueTween.Play();
		}
	}

	IEnumerator AnimSequenceRewards()
	{
		if (!isLocked)
		{
			InputLock.Lock();
			isLocked = true;
		}

		int myRank = Singleton<FactionFeudManager>.Instance.GetMyFactionRank();
		int myRankPrizeIndex = -1;

		Dictionary<string, string> myTrophy = new Dictionary<string, string>();

		string trophy1Art = string.Empty;
		string trophy2Art = string.Empty;
		string trophy3Art = string.Empty;

		var leaderBoardData = FactionFeudLeaderboardDataManager.Instance.GetDatabase();

		List<FactionFeudLeaderboardTierData> tiers = new List<FactionFeudLeaderboardTierData>();

		RewardEntry[] rewards = null;

		int tierIndex = 0;

		// Picks the leaderboard definition whose ID matches the current feud's leaderboard, or the
		// previous feud's when none is current. The last match wins, and index 0 is used when
		// nothing matches.
		for (int i = 0; i < leaderBoardData.Count; i++)
		{
			if (Singleton<FactionFeudManager>.Instance.curFactionFeud != null)
			{
				if (leaderBoardData[i].ID == Singleton<FactionFeudManager>.Instance.curFactionFeud.leaderboard.ID)
				{
					tierIndex = i;
				}
			}
			else
			{
				if (Singleton<FactionFeudManager>.Instance.prevFactionFeud != null)
				{
					if (leaderBoardData[i].ID == Singleton<FactionFeudManager>.Instance.prevFactionFeud.leaderboard.ID)
					{
						tierIndex = i;
					}
				}
			}
		}

		myRank = Singleton<FactionFeudManager>.Instance.GetMyFactionRank();
		myRankPrizeIndex = -1;

		// False only for an empty database, since tierIndex is at least 0; then no trophy, text or
		// rewards are set.
		if (leaderBoardData.Count >= tierIndex + 1)
		{
			tiers = leaderBoardData[tierIndex].tiers;


			// Tiers are taken as sorted by ascending minimumRank. A rank falls in tier i when
			// thisMin <= rank < next tier's min. The last tier covers its minimumRank and every
			// higher rank. With minimums 1, 2, 3, 4, 11, rank 7 matches tier 3, and rank
			// 12 matches tier 4.
			for (int i = 0; i < tiers.Count; i++)
			{
				int thisMinRank = tiers[i].minimumRank;
				int nextMinRank = tiers[i].minimumRank;

				if (i != tiers.Count - 1)
				{
					nextMinRank = tiers[i + 1].minimumRank;
				}
				else
				{
					nextMinRank = int.MaxValue;
				}

				if (myRank >= thisMinRank && myRank < nextMinRank)
				{
					myRankPrizeIndex = i;
				}
			}

			// Only the player's tier is processed, so at most one trophy entry and reward list
			// result. If no tier matched, myTrophy stays empty and rewards stays null.
			for (int i = 0; i < tiers.Count; i ++)
			{
				if (i != myRankPrizeIndex)
					continue;

				Dictionary<string, string> thisTrophy = new Dictionary<string, string>();
				thisTrophy.Add("title", leaderBoardData[tierIndex].PlaceTitle(i));

				// Only the first three tiers carry trophy art, each kept in its own variable for
				// the rank checks below.
				if (i == 0)
				{
					var trophyData = FactionFeudTrophyDataManager.Instance.GetDatabase();
					var archiveData = FactionFeudTrophyDataManager.Instance.GetData(tiers[i].trophyReward, true);

					trophy1Art = archiveData.trophyArt;
				}
				else if (i == 1)
				{
					var trophyData = FactionFeudTrophyDataManager.Instance.GetDatabase();
					var archiveData = FactionFeudTrophyDataManager.Instance.GetData(tiers[i].trophyReward, true);

					trophy2Art = archiveData.trophyArt;
				}
				else if (i == 2)
				{
					var trophyData = FactionFeudTrophyDataManager.Instance.GetDatabase();
					var archiveData = FactionFeudTrophyDataManager.Instance.GetData(tiers[i].trophyReward, true);

					trophy3Art = archiveData.trophyArt;
				}

				if (i < 3)
				{
					string boostString = FactionFeudTrophyDataManager.Instance.GetData(tiers[i].trophyReward, true).trophyBoost.ToString();

					string desc = LORNETIALocalization.Get("!!FF_TROPHY_GIVES_BOOST");
					if (!string.IsNullOrEmpty(boostString))
					{
						// Boost IDs may be separated by commas or semicolons. With IDs a;b;c the
						// base text gets a new line and then the localized names as "A, B & C!",
						// and a single ID gives just "A!".
						string[] boostArray = boostString.Split(new string[] { ",", ";" }, System.StringSplitOptions.None);

						// Boosts unlocked:
						//  Stash
						//
						//  Stash & Res XP
						for (int boostIndex = 0; boostIndex < boostArray.Length; boostIndex ++)
						{
							if (boostIndex == 0)
							{
								desc += "\n";
							}
							else if (boostIndex == boostArray.Length - 1)
							{
								desc += " & ";
							}
							else
							{
								desc += ", ";
							}

							desc += LORNETIALocalization.Get (Singleton<BoostController>.Instance.GetBoostNameByID(boostArray[boostIndex]));

							if (boostIndex == boostArray.Length - 1)
							{
								desc += "!";
							}
						}
					}

					thisTrophy.Add("info", desc);
				}

				// The reward list shown in the scroll tile comes from the matched tier only.
				rewards = tiers[i].seasonEndRewards;

				myTrophy = thisTrophy;
			}
		}

		// Art loads only when the rank is exactly 1, 2 or 3 and the tier with that index matched;
		// any other rank shows no art.
		if (TophyArt != null && !string.IsNullOrEmpty(trophy1Art) && myRank == 1)
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(trophy1Art, TophyArt, null, null, false, true);
		}

		if (TophyArt != null && !string.IsNullOrEmpty(trophy2Art) && myRank == 2)
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(trophy2Art, TophyArt, null, null, false, true);
		}

		if (TophyArt != null && !string.IsNullOrEmpty(trophy3Art) && myRank == 3)
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(trophy3Art, TophyArt, null, null, false, true);
		}

		CongratsRoot.SetActive(true);
		ShowCongratsTween.Play();

		// The trophy title and description appear only for ranks 1 to 3; other ranks go straight
		// to the rewards block.
		bool isTopRanked = myRank <= 3;
		if (isTopRanked)
		{
			if (myTrophy.ContainsKey("title"))
			{
				val_TrophyPlace.text = myTrophy["title"];
			}
			else
			{
				val_TrophyPlace.text = string.Empty;
			}

			if (myTrophy.ContainsKey("info"))
			{
				val_TrophyDesc.text = myTrophy["info"];
			}
			else
			{
				val_TrophyDesc.text = string.Empty;
			}

			yield return new WaitForSeconds(0.3f);

			WinnerBlockRoot.SetActive(true);
			ShowWinnerBlockTween.Play();
		}

		yield return new WaitForSeconds(0.3f);

		RewardsBlockRoot.SetActive(true);
		ShowRewardsBlockTween.Play();

		RewardScrollTile.SetActive(true);
		// Rewards may be null when no tier matched; the tile script receives the value as it is.
		StartCoroutine(PopulateRewardScrollTemplate(RewardScrollTile, string.Empty, rewards, true));


		if (isLocked)
		{
			InputLock.Unlock();
			isLocked = false;
		}

		yield return new WaitForSeconds(0.3f);
		ShowTapToContinueTween.Play();
	}

	IEnumerator PopulateMemberTiles(FactionFeudMember[] members, bool isAlly)
	{
		// Only active children of line1Root are destroyed, so an inactive object there survives,
		// while line2Root is cleared fully. Destroy takes effect at the end of the frame, so old
		// tiles remain until then.
		foreach (Transform child in line1Root.transform)
		{
			if (child.gameObject.activeSelf == true)
			{
				Destroy(child.gameObject);
			}
		}

		foreach (Transform child in line2Root.transform)
		{
			Destroy(child.gameObject);
		}

		List<FactionFeudMember> memberList = new List<FactionFeudMember>();
		for (int i = 0; i < members.Length; i ++)
		{
			memberList.Add(members[i]);
		}

		// Sorted highest war score first; List.Sort is not stable, so members with equal scores
		// may swap places.
		memberList.Sort(CompareWarScore);

		List<FactionFeudMemberLineupTileScript> tileScripts = new List<FactionFeudMemberLineupTileScript>();

		
		for (int i = 0; i < memberList.Count; i ++)
		{
			GameObject newTile = null;

			if (i < 2)
			{
				newTile = line1Root.InstantiateAsChild(FactionMemberTileTemplate.gameObject);
			}
			else
			{
				newTile = line2Root.InstantiateAsChild(FactionMemberTileTemplate.gameObject);
			}
			newTile.SetActive(true);
			// Waits frame by frame until the clone exposes its tile script.
			while (newTile.GetComponent<FactionFeudMemberLineupTileScript>() == null)
				yield return 0;

			newTile.GetComponent<FactionFeudMemberLineupTileScript>().Populate(memberList[i], -1, isAlly, false, false, true, true, true, false);
			// Each tile starts hidden; the next loop pops them in one at a time, 0.1 s apart, and
			// starts each tile's content swap loop.
			newTile.GetComponent<FactionFeudMemberLineupTileScript>().ResetHideTween.Play();

			tileScripts.Add(newTile.GetComponent<FactionFeudMemberLineupTileScript>());
		}

		for (int i = 0; i < tileScripts.Count; i ++)
		{
			if (tileScripts[i] != null)
			{
				if (tileScripts[i].ShowPopTween != null)
				{
					tileScripts[i].ShowPopTween.Play();
				}
				tileScripts[i].ContentSwapLoop();
			}

			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Sorts in descending order: it returns 1 when a1 scores lower, so a1 goes after a2. Null
	/// members and members with an empty ID count as 0, so a 40 goes before a null.
	/// </summary>
	public int CompareWarScore(FactionFeudMember a1, FactionFeudMember a2)
	{
		int aValue = 0;
		int bValue = 0;

		if (a1 != null && !string.IsNullOrEmpty(a1.ID))
		{
			aValue = a1.warScore;
		}

		if (a2 != null && !string.IsNullOrEmpty(a2.ID))
		{
			bValue = a2.warScore;
		}

		if (aValue < bValue)
			return 1;
		else if (aValue > bValue)
			return -1;
		else
			return 0;
	}

	/// <summary>
	/// Waits frame by frame until the tile has its trophy tile script, then fills it; trophyName is
	/// passed through unchanged.
	/// </summary>
	IEnumerator PopulateRewardScrollTemplate(GameObject tile, string trophyName, RewardEntry[] rewardArray, bool isMyRank = false)
	{
		while (tile.GetComponent<FactionFeudLeaderboardTrophyTileScript>() == null)
			yield return 0;

		tile.GetComponent<FactionFeudLeaderboardTrophyTileScript>().Populate(trophyName, rewardArray, isMyRank);
	}

	public override void Back()
	{
		OnClickClose();
	}

	public void OnClickClose()
	{
		CloseScreen();
	}

	/// <summary>
	/// The first tap in end-of-feud mode, including the automatic one from AnimSequence, starts the
	/// rewards; any other tap closes. isTapped is set in both cases, so the tap after the rewards
	/// closes the screen.
	/// </summary>
	public void OnClickTap()
	{
		if (!isTapped && animMode == WarAnimModes.END_OF_FEUD)
		{
			StartCoroutine(AnimSequenceRewards());
		}
		else
		{
			OnClickClose();
		}

		isTapped = true;
	}

	void HideCloseComplete()
	{
	}

	#endregion

	/// <summary>
	/// Stops any earlier countdown so only one coroutine updates the timer label.
	/// </summary>
	void StartTimer()
	{
		StopTimer();

		timerCo = StartCoroutine(UpdateTimerCo());
	}

	void StopTimer()
	{
		if (timerCo != null)
		{
			StopCoroutine(timerCo);
			timerCo = null;
		}
	}

	IEnumerator UpdateTimerCo()
	{
		// Refreshes once per second while a feud is current and ends when none is. The time text
		// changes only while the label is active in the hierarchy, and a time of zero or less
		// shows the season-days string for zero.
		while (Singleton<FactionFeudManager>.Instance.curFactionFeud != null)
		{
			val_BrawlPageTimerType.text = LORNETIALocalization.Get("!!FF_ATTACK_TIMER");

			double secondsTillBrawlEnd = Singleton<FactionFeudManager>.Instance.warTimeLeftInFeud;

			if (secondsTillBrawlEnd > 0)
			{
				if (val_BrawlPageTimer.gameObject.activeInHierarchy)
				{
					val_BrawlPageTimer.text = Singleton<FactionFeudManager>.Instance.warTimeLeftInFeudInString;
				}
			}
			else
			{
				val_BrawlPageTimer.text = PlayerInfoScript.BuildSeasonDaysString(0);
			}

			yield return new WaitForSeconds(1);
		}
	}

	private void StartStallChecker(int MaxTicks)
	{
		isStallChecking = true;
		StallCheckTicker = 0;
		StallCheckMax = MaxTicks;
	}

	private void StopStallChecker()
	{
		isStallChecking = false;
		StallCheckTicker = 0;
		StallCheckMax = 0;
	}

	void Update()
	{
		// Counts every frame from the screen's first Update; it is never reset here.
		ErrorTicker++;
		if (ErrorTicker > 200 && isErrorTicking)
		{
			if (isLocked)
			{
				InputLock.Unlock();
				isLocked = false;
			}

			CloseScreen();
		}

		if (isStallChecking)
		{
			StallCheckTicker++;
			if (StallCheckTicker > StallCheckMax)
			{
				StopStallChecker();

				// Restart the loop
				ReStartAnimation();
			}
		}

		if (testWarAnim)
		{
			testWarAnim = false;

			// Random.Range with ints excludes the upper bound, so it picks 0 to 3. A 3 gives
			// opponent found, a 2 gives end of brawl, and 0 or 1 give end of feud, making end of
			// feud twice as likely.
			int randomPick = Random.Range(0, 4);
			if (randomPick > 2)
			{
				animMode = WarAnimModes.OPPONENT_FOUND;
			}
			else if (randomPick > 1)
			{
				animMode = WarAnimModes.END_OF_BRAWL;
			}
			else
			{
				animMode = WarAnimModes.END_OF_FEUD;
			}


			IntroTween.Play();

			StartAnimation();
		}
	}

	private void feudColorize()
	{
		// The current feud is preferred; with neither feud present no colors change.
		if (Singleton<FactionFeudManager>.Instance.curFactionFeud != null)
		{
			feudColorizeArray(ColorizePrimary1, Singleton<FactionFeudManager>.Instance.curFactionFeud.primaryColor1);
			feudColorizeArray(ColorizePrimary2, Singleton<FactionFeudManager>.Instance.curFactionFeud.primaryColor2);
			feudColorizeArray(ColorizeSecondary1, Singleton<FactionFeudManager>.Instance.curFactionFeud.secondaryColor1);
			feudColorizeArray(ColorizeSecondary2, Singleton<FactionFeudManager>.Instance.curFactionFeud.secondaryColor2);
		}
		else if (Singleton<FactionFeudManager>.Instance.prevFactionFeud != null)
		{
			feudColorizeArray(ColorizePrimary1, Singleton<FactionFeudManager>.Instance.prevFactionFeud.primaryColor1);
			feudColorizeArray(ColorizePrimary2, Singleton<FactionFeudManager>.Instance.prevFactionFeud.primaryColor2);
			feudColorizeArray(ColorizeSecondary1, Singleton<FactionFeudManager>.Instance.prevFactionFeud.secondaryColor1);
			feudColorizeArray(ColorizeSecondary2, Singleton<FactionFeudManager>.Instance.prevFactionFeud.secondaryColor2);
		}
	}

	/// <summary>
	/// Sets the color on the object's Text and on its Image, on both if both exist; null entries
	/// are skipped.
	/// </summary>
	private void feudColorizeArray(GameObject[] array, Color newColor)
	{
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] == null)
				continue;

			if (array[i].GetComponent<Text>() != null)
			{
				array[i].GetComponent<Text>().color = newColor;
			}
			if (array[i].GetComponent<Image>() != null)
			{
				array[i].GetComponent<Image>().color = newColor;
			}
		}
	}
}
