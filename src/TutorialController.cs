using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the tutorial: which step is being played (GameStateData.ActiveTutorialState, one at a
/// time) and which steps and blocks are done (kept in the player's save through TutorialState and
/// TutorialBlock). The game starts steps at moments of play and passes them; a step that is the
/// last of its block completes the block, and the save is sent to the server then. The first-time
/// tutorial (FTUE) is done with its last block, Backstage4.
/// </summary>
public class TutorialController : Singleton<TutorialController>
{
	/// <summary>
	/// The last block of the first-time tutorial.
	/// </summary>
	public const string FTUE_LAST_BLOCK = "Backstage4";

	/// <summary>
	/// The wrestler models loaded ahead of a tutorial fight, kept until the next clear.
	/// </summary>
	private List<Object> mPreloadWrestlerModels = new List<Object>();

	public void ClearPreloadWrestlerModelList()
	{
		mPreloadWrestlerModels.Clear();
	}

	/// <summary>
	/// Loads the models of the block's actors, one a frame, so its fight starts without a wait.
	/// </summary>
	public IEnumerator PreloadTutorialActorsForBlockCoroutine(string blockID)
	{
		TutorialBlock block = TutorialDataManager.Instance.GetBlock(blockID);
		if (block == null)
		{
			yield break;
		}
		foreach (string actor in block.Actors)
		{
			Object model = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(actor.Trim());
			if (model != null)
			{
				mPreloadWrestlerModels.Add(model);
			}
			yield return null;
		}
	}

	/// <summary>
	/// The guide shown over any scene while a step is played: the step's text and a button that
	/// passes it (OnClickGuideNext).
	/// </summary>
	public GameObject GuidePanel;
	public Text GuideText;

	protected override void Awake()
	{
		base.Awake();
		KeepOnlyFirst();
	}

	/// <summary>
	/// Shows the step being played in the guide (its text is the string "!!" and the step's ID in
	/// capitals); a match holds while one is shown, once its board is out.
	/// </summary>
	private void Update()
	{
		TutorialState active = GetActiveState();
		if (GuidePanel != null && GuidePanel.activeSelf != (active != null))
		{
			GuidePanel.SetActive(active != null);
		}
		if (active != null && GuideText != null)
		{
			GuideText.text = LORNETIALocalization.Get("!!" + active.ID.ToUpperInvariant());
		}
		if (Singleton<WPGame>.HasInstance)
		{
			// A match being set up plays its entrance on; it holds once its board is out.
			Singleton<WPGame>.Instance.tutorialPause = active != null && PZGame.Instance != null && PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.None;
		}
	}

	/// <summary>
	/// The guide's button: the step being played is passed; the next one starts at its own moment.
	/// </summary>
	public void OnClickGuideNext()
	{
		AdvanceTutorialState(false);
	}

	/// <summary>
	/// The step being played, or null when no tutorial is running.
	/// </summary>
	public static TutorialState GetActiveState()
	{
		if (!Singleton<PlayerInfoScript>.HasInstance)
		{
			return null;
		}
		return Singleton<PlayerInfoScript>.Instance.StateData.ActiveTutorialState;
	}

	public bool IsFTUEComplete()
	{
		return IsBlockComplete(FTUE_LAST_BLOCK);
	}

	/// <summary>
	/// Whether the save has the block done (also for a block the table does not have).
	/// </summary>
	public bool IsBlockComplete(string blockID)
	{
		return TutorialBlock.IsCompletedInSave(blockID);
	}

	/// <summary>
	/// Whether the step being played belongs to this block.
	/// </summary>
	public bool IsBlockActive(string blockID)
	{
		TutorialState active = GetActiveState();
		return active != null && active.Block == blockID;
	}

	public bool IsAnyTutorialActive()
	{
		return GetActiveState() != null;
	}

	/// <summary>
	/// Whether the step is done, or its block is. False for a step the table does not have.
	/// </summary>
	public bool IsTutorialComplete(string stateID)
	{
		TutorialState state = TutorialDataManager.Instance.GetState(stateID);
		if (state == null)
		{
			return false;
		}
		return state.Completed || IsBlockComplete(state.Block);
	}

	/// <summary>
	/// Whether this step is being played and is not done yet.
	/// </summary>
	public bool IsStateActiveAndNotPassed(string stateID)
	{
		TutorialState active = GetActiveState();
		return active != null && active.ID == stateID && !IsTutorialComplete(stateID);
	}

	/// <summary>
	/// Plays the block from its first step: the steps done in an earlier try are cleared, since the
	/// block starts over. Does nothing for a block that is done, unknown or has no steps.
	/// </summary>
	public void StartTutorialBlock(string blockID)
	{
		TutorialBlock block = TutorialDataManager.Instance.GetBlock(blockID);
		if (block == null || block.States.Count == 0)
		{
			Debug.LogWarning("TutorialController: no steps for block '" + blockID + "'");
			return;
		}
		if (block.Completed)
		{
			return;
		}

		foreach (TutorialState state in block.States)
		{
			state.Completed = false;
		}
		Begin(block.States[0]);
	}

	/// <summary>
	/// Plays the first step, in table order, that is played on the front end (its Scene) and follows
	/// a done step (or, first in its block, a done After block), when it is not done itself.
	/// </summary>
	public void StartNextFrontEndStep()
	{
		foreach (TutorialBlock block in TutorialDataManager.Instance.GetDatabase())
		{
			if (block.Completed)
			{
				continue;
			}
			foreach (TutorialState state in block.States)
			{
				if (state.Scene == SceneFlowManager.Scene.FrontEnd && !state.Completed && IsPrevStateComplete(state))
				{
					Begin(state);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Plays the step, whatever comes before it, unless it is done.
	/// </summary>
	public void StartTutorial(string stateID)
	{
		TutorialState state = TutorialDataManager.Instance.GetState(stateID);
		if (state == null)
		{
			Debug.LogWarning("TutorialController: no step '" + stateID + "'");
			return;
		}
		if (IsTutorialComplete(stateID))
		{
			return;
		}
		Begin(state);
	}

	/// <summary>
	/// Plays the step if the one before it is done, it is not done itself and no step is being
	/// played. Before a block's first step comes the block named in its After (a block with none
	/// is only started by name).
	/// </summary>
	public void StartTutorialIfPrevStateComplete(string stateID)
	{
		TutorialState state = TutorialDataManager.Instance.GetState(stateID);
		if (state == null || IsAnyTutorialActive() || IsTutorialComplete(stateID))
		{
			return;
		}
		if (IsPrevStateComplete(state))
		{
			Begin(state);
		}
	}

	/// <summary>
	/// Passes the step being played; with startNext the next step of its block is played at once,
	/// otherwise it waits for its own start.
	/// </summary>
	public void AdvanceTutorialState(bool startNext)
	{
		TutorialState active = GetActiveState();
		if (active == null)
		{
			return;
		}
		PassCurrentState();

		if (startNext)
		{
			TutorialState next = GetNextState(active);
			if (next != null && !IsTutorialComplete(next.ID))
			{
				Begin(next);
			}
		}
	}

	/// <summary>
	/// Jumps to the step: the steps before it in its block are done, and it is played in place of
	/// any step being played. Does nothing when it is done.
	/// </summary>
	public void AdvanceToState(string stateID)
	{
		TutorialState state = TutorialDataManager.Instance.GetState(stateID);
		if (state == null || IsTutorialComplete(stateID))
		{
			return;
		}
		CompletePrevTutorialsInBlock(stateID);
		Begin(state);
	}

	/// <summary>
	/// Marks the step done; it stays the step being played until it is passed.
	/// </summary>
	public void CompleteTutorial(string stateID)
	{
		TutorialState state = TutorialDataManager.Instance.GetState(stateID);
		if (state != null)
		{
			Complete(state);
		}
	}

	/// <summary>
	/// Marks done every step before this one in its block (not the step itself); a step being
	/// played among them is passed.
	/// </summary>
	public void CompletePrevTutorialsInBlock(string stateID)
	{
		TutorialState state = TutorialDataManager.Instance.GetState(stateID);
		if (state == null)
		{
			return;
		}
		TutorialBlock block = TutorialDataManager.Instance.GetBlock(state.Block);
		TutorialState active = GetActiveState();
		for (int i = 0; i < state.Index; i++)
		{
			TutorialState prev = block.States[i];
			if (!IsTutorialComplete(prev.ID))
			{
				Complete(prev);
			}
			if (active == prev)
			{
				SetActiveState(null);
			}
		}
	}

	/// <summary>
	/// Ends the step being played, marking it done.
	/// </summary>
	public void PassCurrentState()
	{
		TutorialState active = GetActiveState();
		if (active == null)
		{
			return;
		}
		if (!IsTutorialComplete(active.ID))
		{
			Complete(active);
		}
		SetActiveState(null);
	}

	private bool IsPrevStateComplete(TutorialState state)
	{
		TutorialBlock block = TutorialDataManager.Instance.GetBlock(state.Block);
		if (state.Index > 0)
		{
			return IsTutorialComplete(block.States[state.Index - 1].ID);
		}
		return !string.IsNullOrEmpty(block.After) && IsBlockComplete(block.After);
	}

	private TutorialState GetNextState(TutorialState state)
	{
		TutorialBlock block = TutorialDataManager.Instance.GetBlock(state.Block);
		int next = state.Index + 1;
		return next < block.States.Count ? block.States[next] : null;
	}

	/// <summary>
	/// Marks the step done (nothing when its block is done); the last step of a block completes the
	/// block, whose step marks are then dropped from the save, and the save is sent. The first-time
	/// tutorial's last step is its end message: once it is done the save records it
	/// ("TutorialEndMessage"), and a start goes to the front end (ConnectScreenController).
	/// Backstage1_2 done reloads the game, whose start leads on to Fight2.
	/// </summary>
	private void Complete(TutorialState state)
	{
		TutorialBlock block = TutorialDataManager.Instance.GetBlock(state.Block);
		if (block.Completed)
		{
			return;
		}
		if (state.Index < block.States.Count - 1)
		{
			state.Completed = true;
			return;
		}

		foreach (TutorialState blockState in block.States)
		{
			blockState.Completed = false;
		}
		block.Completed = true;
		if (block.ID == FTUE_LAST_BLOCK)
		{
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience("TutorialEndMessage");
		}
		Debug.Log("TutorialController: block " + block.ID + " complete");
		if (block.ID == "Backstage1_2")
		{
			// Fight2 is set up by the start's own resume after Backstage1_2 (ConnectScreenController):
			// once the save holds the block, the game reloads into it.
			Singleton<PlayerInfoScript>.Instance.SaveWP(SessionManager.Instance.theSession.ReloadGame);
			return;
		}
		Singleton<PlayerInfoScript>.Instance.SaveWP();
	}

	/// <summary>
	/// Makes the step the one being played, loading its scene when it is played elsewhere.
	/// </summary>
	private void Begin(TutorialState state)
	{
		SetActiveState(state);
		Debug.Log("TutorialController: step " + state.ID);

		SceneFlowManager sceneFlow = LORNETIASingleton<SceneFlowManager>.Instance;
		if (state.Scene == SceneFlowManager.Scene.None || sceneFlow.GetCurrentScene() == state.Scene)
		{
			return;
		}
		switch (state.Scene)
		{
			case SceneFlowManager.Scene.Battle:
				sceneFlow.LoadBattleScene(false);
				break;
			case SceneFlowManager.Scene.FrontEnd:
				sceneFlow.LoadFrontEndScene();
				break;
		}
	}

	private static void SetActiveState(TutorialState state)
	{
		Singleton<PlayerInfoScript>.Instance.StateData.ActiveTutorialState = state;
	}
}
