/*
 * Plays the post-match XP reveal. Create builds a command tree that runs only when the quest XP
 * reward is positive. The tree fills the bar at the XP the player had before the reward, shows it,
 * then ticks it up to the current RankXP over about one second while a loop sound plays. If the
 * level changed, it adds the level-up tween and label update, and finally hides the bar. The
 * earlier XP is always worked out as RankXP minus the reward, so RankXP must already include the
 * reward when this runs.
 */
using System.Collections;
using Commands;
using UnityEngine;
using UnityEngine.UI;

public class PostMatchXP : PostMatchReveal
{
	[SerializeField]
	private Image xpBar = null;

	[SerializeField]
	private Text xpCount = null;

	[SerializeField]
	private Text xpGained = null;

	[SerializeField]
	private Text level = null;

	[SerializeField]
	private Sprite xpIcon = null;

	[SerializeField]
	private Transform xpIconRoot = null;

	// Tween Controllers
	[Space]
	[SerializeField]
	private UITweenController xpBarShow = null;
	[SerializeField]
	private UITweenController xpBarHide = null;
	[SerializeField]
	private UITweenController xpBarTicking = null;
	[SerializeField]
	private UITweenController levelUp = null;

	public AudioClip XPSound = null;
	public AudioClip XPLightSound = null;


	// Config
	[Space]
	[SerializeField]
	private float pauseAfterIntro = 1f;
	[SerializeField]
	private float pauseBeforeLevelUp = 1f;
	[SerializeField]
	private float pauseBeforeOutro = 1f;

	public override PostMatchRevealCommand Create(PostMatchController_r16 controller)
	{
		// All of the XP steps sit inside one ConditionalCommand. With a zero or negative reward,
		// the returned command holds nothing but that check.
		PostMatchRevealCommand command = new PostMatchRevealCommand();

		// Check for XP
		command.Add(
			new ConditionalCommand(
				() => RewardManager.mQuestRewards.XP > 0,
				new SerialCommand(
					new ActionCommand(Populate),
					new UITweenCommand(xpBarShow),
					new WaitCommand(pauseAfterIntro),
					new ParallelCommand( // Start ticking
						new UITweenCommand(xpBarTicking),
						new CoroutineCommand(
							AnimateXPBar,
							PopulateXPBar
							)
						),
					new ConditionalCommand( // Level up
						CheckForLevelUp,
						new ParallelCommand( // Animate level up
			                pauseBeforeLevelUp,
			                new UITweenCommand(levelUp),
			                new CoroutineCommand(
				                AnimateLevelUp,
				                PopulateLevelUp
			                )
		                )
					),
	                new WaitCommand(pauseBeforeOutro),
	                new UITweenCommand(xpBarHide)
                )
			)
		);

		return command;
	}

	/// <summary>
	/// Rebuilds the level state from before the reward by subtracting it from the saved total. For
	/// example, RankXP 1200 with a reward of 300 looks up level data at 900.
	/// </summary>
	private XPLevelData PrevLevelData()
	{
		int deltaXP = RewardManager.mQuestRewards.XP;
		int currXP = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP;
		int prevXP = currXP - deltaXP;
		XPLevelData prevLevelData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelDataAt(prevXP);
		return prevLevelData;
	}


	/// <summary>
	/// Sets the level label, count and bar to the pre-reward state, so the later tick animation
	/// starts from there.
	/// </summary>
	private void Populate()
	{
		XPLevelData prevLevelData = PrevLevelData();
		prevLevelData.PopulateUI(false, level, xpCount, null, xpBar);

		// For a reward of 300 this shows "+300". The same text is reused as the prize tile label
		// below.
		xpGained.text = string.Format("+{0}", RewardManager.mQuestRewards.XP);

		// The prize tile is spawned only when a root is assigned. It is placed at the root's local
		// origin.
		if (xpIconRoot != null)
		{
			var button = xpIconRoot.InstantiateAsChild(UIPrefabs.GetPrefab(PrizeButtonTileScript.PREFAB_NAME));
			button.transform.localPosition = Vector3.zero;
			PrizeButtonTileScript prizeButton = button.GetComponent<PrizeButtonTileScript>();
			prizeButton.Populate(
				xpIcon,
				xpGained.text,
				false,
				false
				);
		}

	}

	/// <summary>
	/// This compares only level numbers. A gain that crosses several levels still gives a single
	/// true, and the label jumps straight to the final level.
	/// </summary>
	private bool CheckForLevelUp()
	{
		XPLevelData prevLevelData = PrevLevelData();

		return prevLevelData.mCurrentLevel != Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel;
	}

	/// <summary>
	/// The speed is the reward divided by a one-second duration, so the fill takes about one second
	/// whatever the amount. For example, 300 XP at 60 frames per second advances 5 XP per frame.
	/// </summary>
	private IEnumerator AnimateXPBar()
	{
		yield return new WaitForSeconds(0.2f);
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(XPLightSound);
		Singleton<LORNETIASoundPlayer>.Instance.PlayLoopSound(XPSound);


		float duration = 1f;
		int deltaXP = RewardManager.mQuestRewards.XP;
		int currXP = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP;
		int prevXP = currXP - deltaXP;

		float speed = deltaXP / duration;

		float animXP = prevXP;
		float animDeltaXP = (float)deltaXP;

		// Each frame, animXP is clamped to currXP, so the loop ends exactly on the current total
		// and the bar never overshoots.
		while (animXP < currXP)
		{
			float step = Time.deltaTime * speed;
			animXP = Mathf.Min(animXP + step, currXP);
			animDeltaXP = Mathf.Max(animDeltaXP - step, 0f);

			// The position is floored because the level lookup takes whole XP. A fractional 950.7
			// shows as 950.
			XPLevelData animLevelData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelDataAt(Mathf.FloorToInt(animXP));
			animLevelData.PopulateUI(false, level, xpCount, null, xpBar);

			yield return null;
		}
		Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(XPSound);
	}

	/// <summary>
	/// Sets the same end state the animation reaches, the current RankXP, and stops the loop sound,
	/// so the bar finishes correct either way.
	/// </summary>
	private void PopulateXPBar()
	{
		int currXP = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP;
		XPLevelData levelData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelDataAt(Mathf.FloorToInt(currXP));
		levelData.PopulateUI(false, level, xpCount, null, xpBar);
		Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(XPSound);
	}

	/// <summary>
	/// Waits half a second so the label change lands within the level-up tween rather than at its
	/// start.
	/// </summary>
	private IEnumerator AnimateLevelUp()
	{
		yield return new WaitForSeconds(0.5f);
		level.text = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel.ToString();
	}

	private void PopulateLevelUp()
	{
		level.text = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData.mCurrentLevel.ToString();
	}
}
