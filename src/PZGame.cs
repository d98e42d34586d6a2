using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the puzzle side of a turn on the board: takes the player's swaps (drag a gem onto a neighbour,
/// or tap two neighbours), hands an ability's cell picks to its callback, and resolves the board after a
/// swap or an ability: matches are destroyed, gems fall and new ones drop in, and the cascades that
/// follow are destroyed in turn until the board is still (Ready). It adds up the damage and healing of
/// every gem destroyed since ResetCalculations.
/// </summary>
public class PZGame : MonoBehaviour
{
	/// <summary>
	/// None: not started. Ready: the board is still. Play: swaps (or an ability's picks) are taken.
	/// SwapBlocks: a swap is playing. InvalidMove_Swapped: the swap made no match and waits for UndoSwap.
	/// SwapBack: the swap is being undone. DestroyExistingMatches: the board is resolving. Reshuffling:
	/// the board is being shuffled.
	/// </summary>
	public enum PuzzleState
	{
		None,
		Ready,
		Play,
		SwapBlocks,
		InvalidMove_Swapped,
		SwapBack,
		DestroyExistingMatches,
		Reshuffling
	}

	private const float MATCH_DESTROY_DELAY = 0.1f;
	private const float LINE_CLEAR_INTERVAL = 0.05f;
	private const float CASCADE_MULTIPLIER_STEP = 0.5f;
	private const float GEM_INFO_HOLD_TIME = 0.5f;

	private static PZGame s_Instance;

	private PuzzleState m_PuzzleState = PuzzleState.None;
	private bool m_SwapInProgress;
	private bool m_FirstMatchRound;
	private bool m_BeginGameplayPending;
	private int m_PendingDestroyCount;

	private Action<PZGameGridCell> m_SelectGridCellCallback;
	private Action m_SelectUpdateCallback;

	private PZGameGridCell m_TapSelectedCell;
	private PZGameGridCell m_PressedCell;
	private float m_PressTime;
	private bool m_GemInfoShown;
	private PZGameGridCell m_DragCell;
	private int m_DragPointerId;
	private bool m_DragUsed;

	/// <summary>
	/// The puzzle of the battle scene, or null when there is none.
	/// </summary>
	public static PZGame Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType<PZGame>();
			}
			return s_Instance;
		}
	}

	/// <summary>
	/// The two cells of the last swap; cleared when an ability starts.
	/// </summary>
	public PZGameGridCell[] SwappedGridCells { get; private set; }

	/// <summary>
	/// Damage the current player's destroyed gems deal, since ResetCalculations.
	/// </summary>
	public int TotalGemDamage { get; private set; }

	/// <summary>
	/// Healing the current player's destroyed gems give, since ResetCalculations.
	/// </summary>
	public int TotalGemHealing { get; private set; }

	/// <summary>
	/// How many rounds of cascades the last resolution had; 0 when only the first matches were
	/// destroyed.
	/// </summary>
	public int CascadeCount { get; private set; }

	private void Awake()
	{
		s_Instance = this;
		SwappedGridCells = new PZGameGridCell[2];
	}

	private void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}

	private void Update()
	{
		UpdateGemInfoHold();

		switch (m_PuzzleState)
		{
			case PuzzleState.Play:
				if (m_SelectGridCellCallback != null && m_SelectUpdateCallback != null)
				{
					m_SelectUpdateCallback();
				}
				break;

			case PuzzleState.SwapBlocks:
				UpdateSwap();
				break;

			case PuzzleState.SwapBack:
				if (PZGameBoard.Instance.IsDoneMovingBlocks())
				{
					ChangeState(PuzzleState.Play);
				}
				break;

			case PuzzleState.DestroyExistingMatches:
				UpdateResolve();
				break;
		}
	}

	#region State

	public PuzzleState GetPuzzleState()
	{
		return m_PuzzleState;
	}

	/// <summary>
	/// Moves the puzzle to state; DestroyExistingMatches makes the board resolve (a new resolution
	/// unless one is running already).
	/// </summary>
	public void SetPuzzleState(PuzzleState state)
	{
		m_BeginGameplayPending = false;
		ChangeState(state);
	}

	/// <summary>
	/// True when the board is still: nothing moving, falling or waiting to be destroyed.
	/// </summary>
	public bool IsReady()
	{
		PZGameBoard board = PZGameBoard.Instance;
		return m_PuzzleState == PuzzleState.Ready && m_PendingDestroyCount == 0 && (board == null || board.IsDoneMovingBlocks());
	}

	public bool IsDoneDestroyingBlocks()
	{
		return m_PendingDestroyCount == 0;
	}

	/// <summary>
	/// Fills the board for a new match.
	/// </summary>
	public void StartGame()
	{
		StopAllCoroutines();
		m_PendingDestroyCount = 0;
		m_BeginGameplayPending = false;
		m_SwapInProgress = false;
		SwappedGridCells[0] = null;
		SwappedGridCells[1] = null;
		CascadeCount = 0;
		ResetCalculations();
		ChangeState(PuzzleState.None);

		PZGameBoard.Instance.FillBoard();
		ChangeState(PuzzleState.Ready);

		// The fourth tutorial fight's guide begins with its board laid out.
		if (WPGame.IsInTutorialQuest(4))
		{
			Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_SetupBoard");
		}
	}

	/// <summary>
	/// Opens the board to the current player's move. A board with no possible swap is shuffled first
	/// (Reshuffling, then Play); while the board is still resolving, play starts once it is still.
	/// </summary>
	public void BeginPuzzleGameplay()
	{
		if (IsBusy(m_PuzzleState))
		{
			m_BeginGameplayPending = true;
			return;
		}
		m_BeginGameplayPending = false;

		PZGameBoard board = PZGameBoard.Instance;
		PlayerState player = WPGame.Instance.CurrentPlayer;
		int playerIndex = player != null ? player.Type.IntValue : 0;
		if (board.GetBlockCount() > 0 && !board.HasPotentialMatch(playerIndex))
		{
			Shuffle(PuzzleState.Play, -1, -1, -1, -1, true, true, false);
			return;
		}
		ChangeState(PuzzleState.Play);
	}

	/// <summary>
	/// Called as a player's turn begins: the cascade count starts again and every gem hears of the
	/// turn.
	/// </summary>
	public void OnBeginTurn()
	{
		CascadeCount = 0;
		ClearTapSelection();
		foreach (PZGameGridCell cell in PZGameBoard.Instance.GetGridCells())
		{
			cell.OnBeginTurn();
		}
	}

	public void ResetCalculations()
	{
		TotalGemDamage = 0;
		TotalGemHealing = 0;
	}

	/// <summary>
	/// The factor the last resolution's cascades weigh gem counts by: 1 plus a half per cascade round.
	/// </summary>
	public float GetCascadeMultiplier()
	{
		return 1f + CASCADE_MULTIPLIER_STEP * CascadeCount;
	}

	private void ChangeState(PuzzleState state)
	{
		PuzzleState oldState = m_PuzzleState;
		m_PuzzleState = state;

		if (state != PuzzleState.Play)
		{
			m_SelectGridCellCallback = null;
			m_SelectUpdateCallback = null;
			ClearTapSelection();
		}
		if (state == PuzzleState.SwapBlocks)
		{
			m_SwapInProgress = false;
		}
		if (state == PuzzleState.DestroyExistingMatches && oldState != PuzzleState.DestroyExistingMatches && oldState != PuzzleState.SwapBlocks)
		{
			CascadeCount = 0;
			m_FirstMatchRound = true;
		}
	}

	private static bool IsBusy(PuzzleState state)
	{
		return state == PuzzleState.SwapBlocks || state == PuzzleState.SwapBack || state == PuzzleState.DestroyExistingMatches || state == PuzzleState.Reshuffling;
	}

	#endregion

	#region Moves

	/// <summary>
	/// Plays a move the AI picked: the swap of its two cells.
	/// </summary>
	public void PlayMove(GemMatch move)
	{
		if (move == null || move.SwappedGridCells[0] == null || move.SwappedGridCells[1] == null)
		{
			return;
		}
		StartSwap(move.SwappedGridCells[0], move.SwappedGridCells[1]);
	}

	/// <summary>
	/// Swaps back the last swap after it made no match; play resumes once the gems are back.
	/// </summary>
	public void UndoSwap()
	{
		if (m_PuzzleState != PuzzleState.InvalidMove_Swapped)
		{
			return;
		}
		if (SwappedGridCells[0] == null || SwappedGridCells[1] == null)
		{
			ChangeState(PuzzleState.Play);
			return;
		}
		PZGameBoard.Instance.SwapBlocks(SwappedGridCells[0], SwappedGridCells[1], false);
		ChangeState(PuzzleState.SwapBack);
	}

	/// <summary>
	/// Shuffles the area (see PZGameBoard.ShuffleCoroutine) in the Reshuffling state, then moves to
	/// nextState (Ready for None).
	/// </summary>
	public void Shuffle(PuzzleState nextState, int column, int row, int width, int height, bool ensurePotentialMatch, bool avoidMatches, bool showStamps)
	{
		ChangeState(PuzzleState.Reshuffling);
		if (column < 0)
		{
			column = 0;
		}
		if (row < 0)
		{
			row = 0;
		}
		PZGameBoard board = PZGameBoard.Instance;
		StartCoroutine(board.ShuffleCoroutine(delegate { FinishShuffle(nextState); }, column, row, width, height, ensurePotentialMatch, avoidMatches, showStamps));
	}

	/// <summary>
	/// Refills an emptied board: new gems drop into every empty cell.
	/// </summary>
	public void Reshuffle()
	{
		PZGameBoard.Instance.DropBlocks();
	}

	private void FinishShuffle(PuzzleState nextState)
	{
		ChangeState(nextState == PuzzleState.None ? PuzzleState.Ready : nextState);
		if (m_PuzzleState == PuzzleState.Ready && m_BeginGameplayPending)
		{
			BeginPuzzleGameplay();
		}
	}

	private void StartSwap(PZGameGridCell cell1, PZGameGridCell cell2)
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		int playerIndex = player != null ? player.Type.IntValue : 0;
		if (!cell1.CanBeSwapped(playerIndex) || !cell2.CanBeSwapped(playerIndex))
		{
			cell1.Shake();
			cell2.Shake();
			return;
		}

		ClearTapSelection();
		SwappedGridCells[0] = cell1;
		SwappedGridCells[1] = cell2;
		ChangeState(PuzzleState.SwapBlocks);
		m_SwapInProgress = true;
		m_FirstMatchRound = true;
		CascadeCount = 0;
		PZGameBoard.Instance.SwapBlocks(cell1, cell2, false);
	}

	private void UpdateSwap()
	{
		PZGameBoard board = PZGameBoard.Instance;
		if (!m_SwapInProgress)
		{
			// No swap to play (the AI passed): the board just settles.
			m_FirstMatchRound = true;
			m_PuzzleState = PuzzleState.DestroyExistingMatches;
			return;
		}
		if (!board.IsDoneMovingBlocks())
		{
			return;
		}

		m_SwapInProgress = false;
		List<GemMatch> found = board.FindMatches();
		if (found.Count == 0)
		{
			ChangeState(PuzzleState.InvalidMove_Swapped);
			return;
		}

		m_FirstMatchRound = false;
		DestroyMatches(found);
		m_PuzzleState = PuzzleState.DestroyExistingMatches;
	}

	/// <summary>
	/// One step of a resolution: wait for destroys and moving gems, fill the empty cells, destroy the
	/// matches that formed (each round after the first is a cascade), and when nothing is left the
	/// board is Ready.
	/// </summary>
	private void UpdateResolve()
	{
		PZGameBoard board = PZGameBoard.Instance;
		if (m_PendingDestroyCount > 0 || !board.IsDoneMovingBlocks())
		{
			return;
		}

		if (board.HasEmptyCells())
		{
			board.DropBlocks();
			return;
		}

		List<GemMatch> found = board.FindMatches();
		if (found.Count > 0)
		{
			if (!m_FirstMatchRound)
			{
				CascadeCount++;
			}
			m_FirstMatchRound = false;
			DestroyMatches(found);
			return;
		}

		ChangeState(PuzzleState.Ready);
		if (m_BeginGameplayPending)
		{
			BeginPuzzleGameplay();
		}
	}

	/// <summary>
	/// Each match is reported to the battle (which records it and may add line clears or a rainbow
	/// gem), shown, and its gems destroyed.
	/// </summary>
	private void DestroyMatches(List<GemMatch> found)
	{
		foreach (GemMatch match in found)
		{
			WPGame.Instance.OnDestroyMatch(match, found);
			Singleton<BattleHudController>.Instance.TriggerMatchEffect(match, false, PZGameBlock.DestroyType.ColorMatch);
			for (int i = 0; i < match.matches.Count; i++)
			{
				PZGameGridCell cell = match.matches[i];
				if (cell != null && cell.block != null)
				{
					DestroyBlock(cell.block, match, null, PZGameBlock.DestroyType.ColorMatch, MATCH_DESTROY_DELAY, 0f, false, i, false);
				}
			}
		}
	}

	#endregion

	#region Destroying gems

	/// <summary>
	/// Destroys a gem of match (matchIndex its index there; below 0 it is looked up) after delay, plus
	/// shakeTime during which it shakes. Unless silent, its damage and healing count for the current
	/// player and a directional or blast gem clears its lines or surroundings. playMatchFX shows the
	/// match effect on its cell; callback runs once it is gone (or, for a reinforced gem, has lost its
	/// modifier).
	/// </summary>
	public void DestroyBlock(PZGameBlock block, GemMatch match, PZGameBlock.BlockDestroyedCallback callback, PZGameBlock.DestroyType destroyType, float delay, float shakeTime, bool playMatchFX, int matchIndex, bool silent)
	{
		if (block == null || block.isBeingDestroyed)
		{
			return;
		}

		int index = matchIndex;
		if (index < 0 && match != null && block.gridCell != null)
		{
			index = match.matches.IndexOf(block.gridCell);
		}
		if (!silent && match != null && index >= 0 && index < match.gems.Count)
		{
			PlayerState player = WPGame.Instance.CurrentPlayer;
			if (player != null)
			{
				TotalGemDamage += PZGameBlock.CalculateDamage(player, match, index);
				TotalGemHealing += PZGameBlock.CalculateHealing(player, match, index);
			}
		}

		block.isBeingDestroyed = true;
		if (shakeTime > 0f)
		{
			block.Shake();
		}

		float wait = delay + shakeTime;
		if (wait > 0f)
		{
			m_PendingDestroyCount++;
			StartCoroutine(DestroyBlockAfterDelay(block, match, callback, destroyType, wait, playMatchFX, index, silent));
		}
		else
		{
			FinishDestroyBlock(block, match, callback, destroyType, playMatchFX, index, silent);
		}
	}

	/// <summary>
	/// Clears the gems from startBlock's cell outwards in the direction (dx, dy) to the board's edge, one
	/// every LINE_CLEAR_INTERVAL after delay; they join match as gems added after it was found.
	/// </summary>
	public void ClearGems(PZGameBlock.DestroyType destroyType, PZGameBlock startBlock, int dx, int dy, bool playMatchFX, GemMatch match, float delay)
	{
		if (startBlock == null || startBlock.gridCell == null || (dx == 0 && dy == 0))
		{
			return;
		}

		PZGameBoard board = PZGameBoard.Instance;
		int step = 0;
		int column = startBlock.gridCell.gridColumn + dx;
		int row = startBlock.gridCell.gridRow + dy;
		for (PZGameGridCell cell = board.GetGridCell(column, row); cell != null; cell = board.GetGridCell(column, row))
		{
			if (cell.block != null && !cell.block.isBeingDestroyed)
			{
				int index = -1;
				if (match != null)
				{
					index = match.matches.IndexOf(cell);
					if (index < 0)
					{
						int origMatchCount = match.origMatchCount;
						match.Add(cell);
						match.origMatchCount = origMatchCount;
						index = match.matches.Count - 1;
					}
				}
				DestroyBlock(cell.block, match, null, destroyType, delay + step * LINE_CLEAR_INTERVAL, 0f, playMatchFX, index, false);
				step++;
			}
			column += dx;
			row += dy;
		}
	}

	/// <summary>
	/// Called by a block as it is destroyed; a tapped gem that goes is no longer picked.
	/// </summary>
	public void OnBlockDestroyed(PZGameBlock block, PZGameBlock.DestroyType destroyType, bool silent)
	{
		if (block != null && m_TapSelectedCell != null && block.gridCell == m_TapSelectedCell)
		{
			ClearTapSelection();
		}
	}

	/// <summary>
	/// The battle waits for the gems an ability destroyed, then the board fills and resolves.
	/// </summary>
	public void WaitAndDropBlocks()
	{
		ChangeState(PuzzleState.DestroyExistingMatches);
	}

	private IEnumerator DestroyBlockAfterDelay(PZGameBlock block, GemMatch match, PZGameBlock.BlockDestroyedCallback callback, PZGameBlock.DestroyType destroyType, float wait, bool playMatchFX, int index, bool silent)
	{
		yield return new WaitForSeconds(wait);
		m_PendingDestroyCount--;
		FinishDestroyBlock(block, match, callback, destroyType, playMatchFX, index, silent);
	}

	private void FinishDestroyBlock(PZGameBlock block, GemMatch match, PZGameBlock.BlockDestroyedCallback callback, PZGameBlock.DestroyType destroyType, bool playMatchFX, int index, bool silent)
	{
		if (block == null)
		{
			return;
		}

		PZGameGridCell cell = block.gridCell;
		if (!silent)
		{
			TriggerDirectionalGem(block);
		}
		if (playMatchFX && cell != null)
		{
			Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(cell, destroyType);
		}

		// The block's own destroy decides whether it goes: a reinforced gem only loses its modifier (and
		// turns into its respawn colour itself).
		GemType respawnGemType = block.respawnGemType;
		block.isBeingDestroyed = false;
		block.DestroyBlock(match, index, callback, destroyType, silent);

		// A gem marked to come back (as a rainbow gem from a five gem match) is replaced in its cell.
		if (respawnGemType != GemType.None && cell != null && cell.block == null)
		{
			Vector3 position = cell.transform.position;
			PZGameBoard.Instance.SpawnBlock(cell.gridColumn, cell.gridRow, position.x, position.y, null, respawnGemType, false);
		}
	}

	/// <summary>
	/// A directional gem (as it works for the current player) clears its row, column, both, or its
	/// diagonals as it is destroyed; a blast gem clears the gems around it. The cleared gems go as one
	/// match of their own.
	/// </summary>
	private void TriggerDirectionalGem(PZGameBlock block)
	{
		PZGameGridCell origin = block.gridCell;
		if (origin == null || block.directionalGemTriggered)
		{
			return;
		}

		GemModifier modifier = block.GetGemModifier();
		PZGameBlock.DestroyType destroyType = PZGameBlock.DestroyType.Directional;
		List<int[]> directions = new List<int[]>();
		switch (modifier)
		{
			case GemModifier.Directional_Horizontal:
				directions.Add(new[] { 1, 0 });
				directions.Add(new[] { -1, 0 });
				break;
			case GemModifier.Directional_Vertical:
				directions.Add(new[] { 0, 1 });
				directions.Add(new[] { 0, -1 });
				break;
			case GemModifier.Directional_Cross:
				directions.Add(new[] { 1, 0 });
				directions.Add(new[] { -1, 0 });
				directions.Add(new[] { 0, 1 });
				directions.Add(new[] { 0, -1 });
				break;
			case GemModifier.Directional_X:
				directions.Add(new[] { 1, 1 });
				directions.Add(new[] { 1, -1 });
				directions.Add(new[] { -1, 1 });
				directions.Add(new[] { -1, -1 });
				break;
			case GemModifier.Blast:
				destroyType = PZGameBlock.DestroyType.Blast;
				break;
			default:
				return;
		}
		block.directionalGemTriggered = true;

		PZGameBoard board = PZGameBoard.Instance;
		GemMatch cleared = new GemMatch(false);
		if (modifier == GemModifier.Blast)
		{
			for (int dy = -1; dy <= 1; dy++)
			{
				for (int dx = -1; dx <= 1; dx++)
				{
					AddClearedCell(cleared, board.GetGridCell(origin.gridColumn + dx, origin.gridRow + dy), origin);
				}
			}
		}
		else
		{
			foreach (int[] direction in directions)
			{
				for (int distance = 1; ; distance++)
				{
					PZGameGridCell cell = board.GetGridCell(origin.gridColumn + direction[0] * distance, origin.gridRow + direction[1] * distance);
					if (cell == null)
					{
						break;
					}
					AddClearedCell(cleared, cell, origin);
				}
			}
		}

		if (cleared.matches.Count == 0)
		{
			return;
		}
		WPGame.Instance.MatchList.Add(cleared);
		Singleton<BattleHudController>.Instance.TriggerMatchEffect(cleared, false, destroyType);
		for (int i = 0; i < cleared.matches.Count; i++)
		{
			DestroyBlock(cleared.matches[i].block, cleared, null, destroyType, (i + 1) * LINE_CLEAR_INTERVAL, 0f, false, i, false);
		}
	}

	private static void AddClearedCell(GemMatch cleared, PZGameGridCell cell, PZGameGridCell origin)
	{
		if (cell != null && cell != origin && cell.block != null && !cell.block.isBeingDestroyed)
		{
			cleared.Add(cell);
		}
	}

	#endregion

	#region Input

	/// <summary>
	/// Hands the next tapped cell to callback (an ability's pick) instead of taking swaps; updateCallback
	/// runs every frame meanwhile. A null callback ends the picking.
	/// </summary>
	public void SelectGridCell(Action<PZGameGridCell> callback, Action updateCallback)
	{
		// Picking goes on cell by cell with the same callback, which keeps the update callback.
		m_SelectUpdateCallback = updateCallback ?? (callback != null ? m_SelectUpdateCallback : null);
		m_SelectGridCellCallback = callback;
	}

	public void OnGridCellPress(PZGameGridCell cell, bool pressed, int pointerId)
	{
		if (cell == null)
		{
			return;
		}

		if (pressed)
		{
			// A new press starts a new gesture.
			m_DragCell = null;
			m_DragUsed = false;
			if (!CanAcceptSwapInput())
			{
				return;
			}
			cell.SetHeld(true);
			m_PressedCell = cell;
			m_PressTime = Time.time;
		}
		else
		{
			cell.SetHeld(false);
			m_PressedCell = null;
			if (m_GemInfoShown)
			{
				m_GemInfoShown = false;
				Singleton<BattleHudController>.Instance.HideGemInfo();
			}
		}
	}

	/// <summary>
	/// A tap picks the cell for an ability that is picking, or else selects a gem: tapping a neighbour
	/// of the selected gem swaps the two, tapping it again lets it go.
	/// </summary>
	public void OnGridCellClick(PZGameGridCell cell, int pointerId)
	{
		if (cell == null)
		{
			return;
		}

		if (m_SelectGridCellCallback != null)
		{
			if (m_PuzzleState == PuzzleState.Play)
			{
				Action<PZGameGridCell> callback = m_SelectGridCellCallback;
				m_SelectGridCellCallback = null;
				callback(cell);
			}
			return;
		}

		if (!CanAcceptSwapInput())
		{
			return;
		}

		if (m_TapSelectedCell == null)
		{
			m_TapSelectedCell = cell;
			cell.Select();
		}
		else if (m_TapSelectedCell == cell)
		{
			ClearTapSelection();
		}
		else if (AreNeighbours(m_TapSelectedCell, cell))
		{
			StartSwap(m_TapSelectedCell, cell);
		}
		else
		{
			ClearTapSelection();
			m_TapSelectedCell = cell;
			cell.Select();
		}
	}

	/// <summary>
	/// A drag starting on a cell; its first neighbour dragged over is swapped with it.
	/// </summary>
	public void OnGridCellDrag(PZGameGridCell cell, int pointerId)
	{
		if (cell == null || m_DragCell != null || m_DragUsed || !CanAcceptSwapInput())
		{
			return;
		}
		m_DragCell = cell;
		m_DragPointerId = pointerId;
		m_PressedCell = null;
	}

	public void OnGridCellDragOver(PZGameGridCell cell, PZGameGridCell hitCell, int pointerId)
	{
		if (m_DragCell == null)
		{
			OnGridCellDrag(cell, pointerId);
		}
		if (m_DragCell == null || pointerId != m_DragPointerId || hitCell == null || hitCell == m_DragCell)
		{
			return;
		}
		if (AreNeighbours(m_DragCell, hitCell) && CanAcceptSwapInput())
		{
			PZGameGridCell from = m_DragCell;
			m_DragCell = null;
			m_DragUsed = true;
			from.SetHeld(false);
			StartSwap(from, hitCell);
		}
	}

	public void OnGridCellDragEnd(PZGameGridCell cell, int pointerId)
	{
		if (cell != null)
		{
			cell.SetHeld(false);
		}
		if (pointerId == m_DragPointerId)
		{
			m_DragCell = null;
			m_DragUsed = false;
		}
	}

	/// <summary>
	/// Holding a gem still in the player's turn shows its info until it is let go.
	/// </summary>
	private void UpdateGemInfoHold()
	{
		if (m_PressedCell == null || m_GemInfoShown || Time.time - m_PressTime < GEM_INFO_HOLD_TIME)
		{
			return;
		}
		if (!CanAcceptSwapInput() || m_PressedCell.block == null)
		{
			m_PressedCell = null;
			return;
		}
		m_GemInfoShown = true;
		Singleton<BattleHudController>.Instance.ShowGemInfo(m_PressedCell);
	}

	/// <summary>
	/// Swaps are taken in Play, when no ability is picking, in the turn of a human player.
	/// </summary>
	private bool CanAcceptSwapInput()
	{
		if (m_PuzzleState != PuzzleState.Play || m_SelectGridCellCallback != null)
		{
			return false;
		}
		WPGame game = WPGame.Instance;
		GameState gameState = game.GetCurrentGameState();
		if (gameState == GameState.P1Turn)
		{
			return game.IsHuman(0);
		}
		if (gameState == GameState.P2Turn)
		{
			return game.IsHuman(1);
		}
		return false;
	}

	private void ClearTapSelection()
	{
		if (m_TapSelectedCell != null)
		{
			m_TapSelectedCell.Unselect();
			m_TapSelectedCell = null;
		}
	}

	private static bool AreNeighbours(PZGameGridCell cell1, PZGameGridCell cell2)
	{
		int dx = Mathf.Abs(cell1.gridColumn - cell2.gridColumn);
		int dy = Mathf.Abs(cell1.gridRow - cell2.gridRow);
		return dx + dy == 1;
	}

	#endregion

	#region Helpers

	/// <summary>
	/// A random plain colour (black, red, blue, green, yellow or purple) other than those excluded; None
	/// when all are excluded.
	/// </summary>
	public static GemType GetRandomGemType(params GemType[] excludedTypes)
	{
		GemType[] colours = { GemType.Black, GemType.Red, GemType.Blue, GemType.Green, GemType.Yellow, GemType.Purple };
		List<GemType> choices = new List<GemType>();
		foreach (GemType colour in colours)
		{
			if (excludedTypes == null || Array.IndexOf(excludedTypes, colour) < 0)
			{
				choices.Add(colour);
			}
		}
		return choices.Count > 0 ? choices[LORNETIARandom.GetRandomIndex(choices.Count)] : GemType.None;
	}

	/// <summary>
	/// The first T on the object or one of its parents, or null.
	/// </summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
		{
			return null;
		}
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T component = t.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	/// <summary>
	/// The box around the UI rectangles of root and everything under it, in world space (a point at
	/// root's position when there are none).
	/// </summary>
	public static Bounds GetRendererBoundsRecursive(Transform root)
	{
		Bounds bounds = new Bounds(root.position, Vector3.zero);
		bool hasBounds = false;
		Stack<Transform> pending = new Stack<Transform>();
		pending.Push(root);
		while (pending.Count > 0)
		{
			Transform t = pending.Pop();
			RectTransform rectTransform = t as RectTransform;
			if (rectTransform != null && t.gameObject.activeInHierarchy)
			{
				Rect rect = rectTransform.rect;
				Vector3 min = rectTransform.TransformPoint(new Vector3(rect.xMin, rect.yMin, 0f));
				Vector3 max = rectTransform.TransformPoint(new Vector3(rect.xMax, rect.yMax, 0f));
				if (!hasBounds)
				{
					bounds = new Bounds(min, Vector3.zero);
					hasBounds = true;
				}
				else
				{
					bounds.Encapsulate(min);
				}
				bounds.Encapsulate(max);
			}
			foreach (Transform child in t)
			{
				pending.Push(child);
			}
		}
		return bounds;
	}

	#endregion
}
