using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Screen that previews moves on the front end's preview stage (WrestlerFightPreview): the
/// wrestler models and the players they stand for. While it is the top screen, the wrestlers'
/// animation states report to it instead of the fight.
/// </summary>
public class MovesPreviewController : UIScreen
{
	/// <summary>
	/// The active model of each side (user, opponent); null while a side has none.
	/// </summary>
	public WrestlerModel[] Wrestlers = new WrestlerModel[2];

	/// <summary>
	/// Every model on the stage, in the order of AllPlayers.
	/// </summary>
	public List<WrestlerModel> AllWrestlers = new List<WrestlerModel>();

	public List<PlayerState> AllPlayers = new List<PlayerState>();

	/// <summary>
	/// Sets the animation trigger on every model on the stage.
	/// </summary>
	public void ForceTriggerAllWrestlers(string trigger)
	{
		foreach (WrestlerModel wrestler in AllWrestlers)
		{
			if (wrestler != null && wrestler.animator != null)
			{
				wrestler.animator.SetTrigger(trigger);
			}
		}
	}

	/// <summary>
	/// A move's animation sequence has ended: both wrestlers turn to face front again.
	/// </summary>
	public void OnAnimSequenceCompleted()
	{
		if (Singleton<WrestlerFightPreview>.HasInstance)
		{
			Singleton<WrestlerFightPreview>.Instance.ResetWrestlerRotationsOnTurn();
		}
	}
}
