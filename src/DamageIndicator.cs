/*
 * Shows one floating damage number: its absolute value, red when damage is zero or more and green
 * when it is negative, played through one of the player's tween controllers. A static per-player
 * list shared by all indicators records which controllers are still playing; new indicators pick
 * controllers in turn from its count, and the list is cleared once every entry has finished. Each
 * indicator destroys itself when its tween ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DamageIndicator : MonoBehaviour
{
	private class CallbackParam
	{
		public int idx;
		public int playerIndex;

		public CallbackParam(int i, int pi) { idx = i; playerIndex = pi; }
	}

	/// <summary>
	/// Indexed by player 0 or 1; each entry is the controller index in use, or -1 once its tween is
	/// done.
	/// </summary>
	private static List<int>[] playingList = new List<int>[2] 
		{
			new List<int>(),
			new List<int>()
		};

	public Text damageLabel;

	public UITweenController[] tweenControllers_P1;
	public UITweenController[] tweenControllers_P2;
	
	public void Setup(int playerIndex, int damage)
	{

		var red = Color.red;
		var green = Color.green;

		if (damageLabel != null)
		{
			damageLabel.text = Mathf.Abs(damage).ToString(); 
			damageLabel.color = damage >= 0 ? red : green;
		}

		var controllers = playerIndex == 0 ? tweenControllers_P1 : (playerIndex == 1 ? tweenControllers_P2 : null);
		if (controllers != null)
		{
			// For example, with 3 controllers and 4 entries still in the list, controller 1 is
			// used and this indicator's entry sits at position 4.
			int idx = GetTweenIndex(playerIndex);
			if (idx >= 0 && idx < controllers.Length && controllers[idx] != null)
			{
				int offset = idx;

				playingList[playerIndex].Add(idx);
				idx = playingList[playerIndex].Count - 1;

				controllers[offset].PlayWithCallbackAndParam(TweenDoneCallback, new CallbackParam(idx, playerIndex));
				
			}
	
		}



	}

	private void TweenDoneCallback(System.Object param)
	{
		CallbackParam par = (CallbackParam)param;
		int playerIndex = par.playerIndex;

		int idx = par.idx;
		if (idx >= 0 && idx < playingList[playerIndex].Count)
		{
			playingList[playerIndex][idx] = -1;
		}
    
		bool done = true;
		for (int i = 0; i < playingList[playerIndex].Count; i++)
		{
			if (playingList[playerIndex][i] >= 0)
			{
				done = false;
				break;
			}
		}

		if (done)
		{
			// Cleared only when every entry is -1, so the positions held by pending callbacks stay
			// valid.
			playingList[playerIndex].Clear();
		}


		Destroy(gameObject);
	}

	int GetTweenIndex(int playerIndex)
	{
		var controllers = playerIndex == 0 ? tweenControllers_P1 : (playerIndex == 1 ? tweenControllers_P2 : null);
		// Round-robin over the controllers; playerIndex must be 0 or 1.
		return playingList[playerIndex].Count % controllers.Length;
	}
}
