/*
 * Holds scene references for one feud history row: roots for the current, past, victory and defeat
 * states, a countdown label, and a tile for each of the two factions.
 */
using UnityEngine;
using UnityEngine.UI;

public class FactionFeudHistoryTileScript : MonoBehaviour 
{
	private bool						mIsMyself = false;
	
	public GameObject				CurrentRoot;
	public GameObject				PastRoot;
	public GameObject               VictoryRoot;
	public GameObject               DefeatRoot;
	
	public Text						val_CurrentFeudTimeRemaining;
	public FactionFeudFactionTileScript playerFactionTile;
	public FactionFeudFactionTileScript opponentFactionTile;
}
