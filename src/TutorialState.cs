using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One step of a tutorial block (a row of a block's "States" in db_Tutorial.json): a line of the
/// tutorial that the game starts at a moment of play (a turn, a screen) and the player passes. Its
/// place in the block says which step comes before it. Whether it is done is kept in the player's
/// save (WPPlayerData.FTETracker), so it holds across sessions.
/// </summary>
public class TutorialState
{
	/// <summary>
	/// The save key of a done step: this prefix and the step's ID.
	/// </summary>
	public const string SAVE_KEY_PREFIX = "TutorialState_";

	public string ID { get; private set; }

	/// <summary>
	/// The ID of the block the step belongs to.
	/// </summary>
	public string Block { get; private set; }

	/// <summary>
	/// The step's place in its block, from 0.
	/// </summary>
	public int Index { get; private set; }

	/// <summary>
	/// The scene the step is played in ("Battle", "FrontEnd"), loaded when the step starts
	/// elsewhere; None for a step played wherever it is started. The idle home starts a FrontEnd
	/// step once the step before it is done (TutorialController.StartNextFrontEndStep).
	/// </summary>
	public SceneFlowManager.Scene Scene { get; private set; }

	public TutorialState(string block, int index, Dictionary<string, object> dict)
	{
		Block = block;
		Index = index;
		ID = TFUtils.LoadString(dict, "ID", string.Empty);

		Scene = SceneFlowManager.Scene.None;
		string scene = TFUtils.LoadString(dict, "Scene", string.Empty);
		if (!string.IsNullOrEmpty(scene))
		{
			try
			{
				Scene = (SceneFlowManager.Scene)Enum.Parse(typeof(SceneFlowManager.Scene), scene, true);
			}
			catch (ArgumentException)
			{
				Debug.LogError("TutorialState: " + ID + " names no scene '" + scene + "'");
			}
		}
	}

	/// <summary>
	/// The step is done in the save (its block being done is not counted here).
	/// </summary>
	public bool Completed
	{
		get { return Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(SAVE_KEY_PREFIX + ID); }
		set { TutorialBlock.SetInSave(SAVE_KEY_PREFIX + ID, value); }
	}
}
