/*
 * Builds and drives one player's ability tray in the battle HUD. Populate rebuilds one fill tile
 * per ability from the game's player ability set and keeps the tiles in TileScripts.
 * ShowNonDefensiveAbilities then indexes those tiles by ability position. The click handler opens
 * the ability popup only when a series of game, turn, input and tutorial checks all pass.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class AbilityTrayScript : MonoBehaviour
{
	/// <summary>
	/// Static, so this one flag gates clicks on every tray; each Awake resets it to false.
	/// </summary>
	public static bool abilityPopupDisabled;

	public GameObject FillTilePrefab;

	public PlayerType player;

	public GridLayoutGroup TileGrid;

	public Transform[] AbilitySlots;

	public List<AbilityFillTileScript> TileScripts = new List<AbilityFillTileScript>();

	private void Awake()
	{
		AbilityTrayScript.abilityPopupDisabled = false;
		this.FillTilePrefab = (LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(this.FillTilePrefab, false) as GameObject);
	}

	private void Start()
	{
	}

	/// <summary>
	/// Destroys the tiles from any earlier call before rebuilding, so repeated calls don't stack
	/// tiles. A null ability ends the rebuild, so abilities after it get no tile and TileScripts
	/// stays shorter than the set.
	/// </summary>
	public void Populate(PlayerType p)
	{
		this.player = p;
		foreach (AbilityFillTileScript script in this.TileScripts)
		{
			if (script != null)
			{
				UnityEngine.Object.Destroy(script.gameObject);
			}
		}
		this.TileScripts.Clear();
		List<AbilityState> abilitySet = Singleton<WPGame>.Instance.Players[(int)this.player].AbilitySet;
		for (int i = 0; i < abilitySet.Count; i++)
		{
			if (abilitySet[i] == null)
			{
				return;
			}
			// Slot i receives tile i, so AbilitySlots needs at least as many entries as there are
			// leading non-null abilities.
			GameObject gameObject = AbilitySlots[i].InstantiateAsChild(this.FillTilePrefab);
			AbilityFillTileScript component = gameObject.GetComponent<AbilityFillTileScript>();
			component.Init(abilitySet[i], i, this.player.IntValue, false, false);
			this.TileScripts.Add(component);
		}
	}

	private void Update()
	{
	}

	public void ShowNonDefensiveAbilities(bool show)
	{
		List<AbilityState> abilitySet = Singleton<WPGame>.Instance.Players[(int)this.player].AbilitySet;
		// Indexes TileScripts by ability index, covering only the entries Populate filled a tile
		// for.
		for (int i = 0; i < abilitySet.Count && i < this.TileScripts.Count; i++)
		{
			AbilityState abilityState = abilitySet[i];
			if (abilityState != null && abilityState.Item != null && abilityState.Item.Form != null && abilityState.Item.Form.Defensive)
			{
				this.TileScripts[i].gameObject.SetActive(true);
			}
			else
			{
				this.TileScripts[i].gameObject.SetActive(show);
			}
		}
	}

	/// <summary>
	/// The parameter shadows the player field and is what goes into the popup. Input is accepted
	/// only while the puzzle is in Play and it is a human player's turn: P1Turn with player 0
	/// human, or P2Turn with player 1 human.
	/// </summary>
	public void OnAbilityButtonClicked(int player)
	{
		if (AbilityTrayScript.abilityPopupDisabled)
		{
			return;
		}
		WPGame instance = Singleton<WPGame>.Instance;
		if (PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
		{
			return;
		}
		if (!instance.IsHuman(0) || instance.GetCurrentGameState() != GameState.P1Turn)
		{
			if (!instance.IsHuman(1) || instance.GetCurrentGameState() != GameState.P2Turn)
			{
				return;
			}
		}
		if (!instance.CanAcceptUserInput(true, true, false))
		{
			return;
		}
		IgnoreButtonInput ignoreButtonInput = null;
		// During a tutorial, a locked IgnoreButtonInput component on this object swallows the
		// click.
		if (Singleton<TutorialController>.Instance.IsAnyTutorialActive())
		{
			IgnoreButtonInput x = base.gameObject.GetComponent(typeof(IgnoreButtonInput)) as IgnoreButtonInput;
			ignoreButtonInput = x;
			if (x != null && ignoreButtonInput.Lock)
			{
				return;
			}
		}
		UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
		screenInfo.Add("playerType", (PlayerType)player);
		Singleton<UIManager>.Instance.QueuePush("battle_ability_popup", screenInfo);
		Singleton<BattleHudController>.Instance.HideGemInfo();
	}
}
