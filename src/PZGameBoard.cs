using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The puzzle grid: gridWidth x gridHeight cells, row 0 at the top, each holding at most one gem block.
/// Three or more gems in a row or column match when they share a colour bit (a rainbow gem has every
/// bit, so it joins any line); lines that share a cell form one match. The board fills itself without
/// matches and with at least one possible swap, drops gems into emptied cells and spawns new ones from
/// above, shuffles, lists the swaps that make a match with the AI's rating of each, and carries out the
/// board effects of abilities and gem modifiers. PZGame runs the turn on top of it.
/// </summary>
public class PZGameBoard : MonoBehaviour
{
	/// <summary>
	/// A copy of one block's gem: colour, modifier with its parameters, ability and owner, and the raw
	/// counter (before boosts).
	/// </summary>
	public class SavedBlockInfo
	{
		public PZGameBlock block;
		public GemType gemType;
		public GemModifier modifier;
		public object param1;
		public object param2;
		public AbilityState abilityState;
		public int ownerPlayerIndex;
		public int counter;
	}

	/// <summary>
	/// The line a match lies in.
	/// </summary>
	public enum MatchDirection
	{
		None,
		Horizontal,
		Vertical
	}

	private const int MIN_MATCH_COUNT = 3;
	private const int MAX_ARRANGE_TRIES = 100;
	private const int MAX_PICK_TRIES = 10;
	private const float OPPONENT_TURN_COLOR_SCALE = 0.6f;
	private const float CASCADE_VALUE_SCALE = 0.5f;
	private const float ABILITY_DESTROY_INTERVAL = 0.05f;
	/// <summary>
	/// A block still sliding or falling after this long is put straight into its cell.
	/// </summary>
	private const float SETTLE_TIMEOUT = 1f;

	public int gridWidth = 7;
	public int gridHeight = 7;
	public float cellWidth = 64f;
	public float cellHeight = 64f;
	public PZGameGridCell gridCellPrefab;
	public PZGameBlock gemPrefab;
	/// <summary>
	/// Drawn on the gems while the board shows the opponent's turn.
	/// </summary>
	public Material opponentGemMaterial;

	/// <summary>
	/// False while the board makes its first fill of a match; gems spawned after it use the gem mod spawn
	/// mode's rate for new gems.
	/// </summary>
	public bool doneFillBoard;

	/// <summary>
	/// True while the gem mod spawn mode converts gems (the battle waits for it).
	/// </summary>
	public bool isExecutingGemModSpawnIntervalEffect;

	/// <summary>
	/// How many blocks have been destroyed since the board was filled.
	/// </summary>
	public int destroyByMatchedCount;

	/// <summary>
	/// True while the board is moving blocks into their new cells; blocks hold still meanwhile.
	/// </summary>
	public static bool isDroppingBlocks;

	/// <summary>
	/// Whether the last search found a swap that makes a match.
	/// </summary>
	public static bool areThereAnyPotentialMatchesResult;

	private static PZGameBoard s_Instance;

	private PZGameGridCell[] m_Cells;
	private List<PZGameBlock> m_Blocks = new List<PZGameBlock>();
	private List<List<GemMatch>> m_PossibleMatchList = new List<List<GemMatch>>();
	private int m_TurnPlayerIndex;
	private int m_GemModSpawnTurnCount;
	private float m_MovingTime;

	/// <summary>
	/// The board of the battle scene, or null when there is none.
	/// </summary>
	public static PZGameBoard Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType<PZGameBoard>();
			}
			return s_Instance;
		}
	}

	/// <summary>
	/// Every block on the board.
	/// </summary>
	public List<PZGameBlock> Blocks
	{
		get { return m_Blocks; }
	}

	private void Awake()
	{
		s_Instance = this;
	}

	private void Start()
	{
		EnsureCells();
	}

	private void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
			isDroppingBlocks = false;
		}
	}

	private void Update()
	{
		if (IsDoneMovingBlocks())
		{
			m_MovingTime = 0f;
			return;
		}

		m_MovingTime += Time.deltaTime;
		if (m_MovingTime > SETTLE_TIMEOUT)
		{
			m_MovingTime = 0f;
			foreach (PZGameBlock block in m_Blocks.ToArray())
			{
				if (block != null && block.gridCell != null)
				{
					block.FinishFalling();
					block.transform.position = block.gridCell.transform.position;
					block.SavePosition();
				}
			}
		}
	}

	#region Cells

	public PZGameGridCell GetGridCell(int column, int row)
	{
		EnsureCells();
		if (column < 0 || column >= gridWidth || row < 0 || row >= gridHeight)
		{
			return null;
		}
		return m_Cells[column + row * gridWidth];
	}

	public List<PZGameGridCell> GetGridCells()
	{
		EnsureCells();
		List<PZGameGridCell> cells = new List<PZGameGridCell>();
		foreach (PZGameGridCell cell in m_Cells)
		{
			if (cell != null)
			{
				cells.Add(cell);
			}
		}
		return cells;
	}

	/// <summary>
	/// A column's x offset from the board's centre.
	/// </summary>
	public float GetBlockX(int column)
	{
		return (column - (gridWidth - 1) * 0.5f) * cellWidth;
	}

	/// <summary>
	/// A row's y offset from the board's centre (row 0 is the top).
	/// </summary>
	public float GetBlockY(int row)
	{
		return ((gridHeight - 1) * 0.5f - row) * cellHeight;
	}

	/// <summary>
	/// Called by the board camera once it is sized; the cells are laid out again.
	/// </summary>
	public void OnCameraSetupDone()
	{
		EnsureCells();
		for (int i = 0; i < m_Cells.Length; i++)
		{
			PZGameGridCell cell = m_Cells[i];
			if (cell != null)
			{
				cell.transform.localPosition = new Vector3(GetBlockX(cell.gridColumn), GetBlockY(cell.gridRow), 0f);
			}
		}
	}

	/// <summary>
	/// Called when a cell's tile is cleared; the cell is shown normally again.
	/// </summary>
	public void OnTileDestroyed(PZGameGridCell cell)
	{
		if (cell != null)
		{
			cell.SetFaded(false);
		}
	}

	/// <summary>
	/// Clears the marking left on the gems while a player was pinned: no cell stays highlighted or faded.
	/// </summary>
	public void ResetForceBreakPin()
	{
		foreach (PZGameGridCell cell in GetGridCells())
		{
			if (cell.Highlighted || cell.Faded)
			{
				cell.SetHighlighted(false);
				cell.SetFaded(false);
			}
		}
	}

	private void EnsureCells()
	{
		if (m_Cells != null && m_Cells.Length == gridWidth * gridHeight)
		{
			return;
		}

		m_Cells = new PZGameGridCell[gridWidth * gridHeight];
		for (int row = 0; row < gridHeight; row++)
		{
			for (int column = 0; column < gridWidth; column++)
			{
				PZGameGridCell cell;
				if (gridCellPrefab != null)
				{
					cell = transform.InstantiateAsChild(gridCellPrefab);
				}
				else
				{
					cell = new GameObject("GridCell").AddComponent<PZGameGridCell>();
					cell.transform.SetParent(transform, false);
				}
				cell.gameObject.SetActive(true);
				cell.gameObject.name = "GridCell_" + column + "_" + row;
				cell.gridColumn = column;
				cell.gridRow = row;
				cell.board = this;
				cell.transform.localPosition = new Vector3(GetBlockX(column), GetBlockY(row), 0f);
				m_Cells[column + row * gridWidth] = cell;
			}
		}
	}

	#endregion

	#region Blocks

	public int GetBlockCount()
	{
		int count = 0;
		foreach (PZGameGridCell cell in GetGridCells())
		{
			if (IsLive(cell))
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Counts the gems whose colour matches gemType by matchType; rainbow gems count only when
	/// includeMultiColor is set, and only gems owned by ownerPlayerIndex when it is 0 or more.
	/// </summary>
	public int GetBlockCount(GemType gemType, PZGameBlock.BlockColorMatchType matchType, bool includeMultiColor, int ownerPlayerIndex = -1)
	{
		int count = 0;
		foreach (PZGameGridCell cell in GetGridCells())
		{
			if (!IsLive(cell))
			{
				continue;
			}
			PZGameBlock block = cell.block;
			if (!includeMultiColor && PZGameBlock.CanMatchMultipleColors(block.gemType))
			{
				continue;
			}
			if (ownerPlayerIndex >= 0 && block.ownerPlayerIndex != ownerPlayerIndex)
			{
				continue;
			}
			if (PZGameBlock.DoBlockColorsMatch(block.gemType, gemType, matchType))
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// The gems carrying modifier (None: any modifier) owned by ownerPlayerIndex (below 0: any owner).
	/// </summary>
	public List<PZGameBlock> GetModifiedGems(GemModifier modifier, int ownerPlayerIndex = -1)
	{
		List<PZGameBlock> gems = new List<PZGameBlock>();
		foreach (PZGameGridCell cell in GetGridCells())
		{
			if (!IsLive(cell))
			{
				continue;
			}
			PZGameBlock block = cell.block;
			bool modifierMatches = (modifier == GemModifier.None) ? block.gemModifier != GemModifier.None : block.gemModifier == modifier;
			if (modifierMatches && (ownerPlayerIndex < 0 || block.ownerPlayerIndex == ownerPlayerIndex))
			{
				gems.Add(block);
			}
		}
		return gems;
	}

	public int GetModifiedGemCount(GemModifier modifier, int ownerPlayerIndex = -1)
	{
		return GetModifiedGems(modifier, ownerPlayerIndex).Count;
	}

	/// <summary>
	/// The colours of the submission gems on the board, each once.
	/// </summary>
	public List<GemType> GetSubmissionGemTypes()
	{
		List<GemType> types = new List<GemType>();
		foreach (PZGameBlock block in GetModifiedGems(GemModifier.Submission))
		{
			if (!types.Contains(block.gemType))
			{
				types.Add(block.gemType);
			}
		}
		return types;
	}

	/// <summary>
	/// Puts a new gem of gemType (or of the gem data gemID, when given) into the cell at world position
	/// (x, y), replacing the gem there. With fall set it drops from there into the cell.
	/// </summary>
	public PZGameBlock SpawnBlock(int column, int row, float x, float y, string gemID, GemType gemType, bool fall)
	{
		PZGameGridCell cell = GetGridCell(column, row);
		if (cell == null)
		{
			return null;
		}

		if (!string.IsNullOrEmpty(gemID))
		{
			GemData gemData = GemDataManager.Instance.GetData(gemID, true);
			if (gemData != null)
			{
				gemType = gemData.BlockColor;
			}
		}
		if (gemType == GemType.None)
		{
			gemType = ChooseRandomGemType();
		}

		if (cell.block != null)
		{
			RemoveBlockObject(cell.block);
		}

		PZGameBlock block = CreateBlock(cell, gemType, new Vector3(x, y, cell.transform.position.z));
		if (block != null && fall)
		{
			block.FallTo(cell.transform.position);
		}
		else if (block != null)
		{
			block.transform.position = cell.transform.position;
		}
		return block;
	}

	public void RemoveBlock(PZGameBlock block)
	{
		m_Blocks.Remove(block);
	}

	/// <summary>
	/// Called by a block as its object goes away.
	/// </summary>
	public void OnDestroyBlock(PZGameBlock block)
	{
		m_Blocks.Remove(block);
		if (block != null && block.gridCell != null && block.gridCell.block == block)
		{
			block.gridCell.block = null;
		}
	}

	public bool IsDoneMovingBlocks()
	{
		for (int i = 0; i < m_Blocks.Count; i++)
		{
			PZGameBlock block = m_Blocks[i];
			if (block != null && (block.IsDropping() || block.IsMoving()))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Reloads every gem's sprites (after the hardcore weapon colour changes).
	/// </summary>
	public void SetupBlockSprites()
	{
		foreach (PZGameBlock block in m_Blocks.ToArray())
		{
			if (block != null)
			{
				block.SetupBlockSprites();
			}
		}
	}

	/// <summary>
	/// Fills the board anew for the start of a match: no lines already matched and at least one swap
	/// that makes a match.
	/// </summary>
	internal void FillBoard()
	{
		EnsureCells();
		foreach (PZGameBlock block in m_Blocks.ToArray())
		{
			RemoveBlockObject(block);
		}
		m_Blocks.Clear();
		foreach (PZGameGridCell cell in m_Cells)
		{
			cell.block = null;
		}

		doneFillBoard = false;
		destroyByMatchedCount = 0;
		m_GemModSpawnTurnCount = 0;

		int count = gridWidth * gridHeight;
		GemType[] types = new GemType[count];
		bool[] movable = new bool[count];
		for (int attempt = 0; attempt < MAX_ARRANGE_TRIES; attempt++)
		{
			Array.Clear(types, 0, count);
			for (int i = 0; i < count; i++)
			{
				movable[i] = true;
				for (int pick = 0; pick < MAX_PICK_TRIES; pick++)
				{
					types[i] = ChooseRandomGemType();
					if (!FormsMatchAt(types, gridWidth, gridHeight, i, MIN_MATCH_COUNT))
					{
						break;
					}
				}
			}
			if (FindMatchGroups(types, gridWidth, gridHeight, MIN_MATCH_COUNT).Count == 0 && HasPotentialMove(types, movable, gridWidth, gridHeight, MIN_MATCH_COUNT))
			{
				break;
			}
		}

		for (int i = 0; i < count; i++)
		{
			CreateBlock(m_Cells[i], types[i], m_Cells[i].transform.position);
		}
	}

	/// <summary>
	/// Lets the gems fall into the empty cells below them and spawns new gems above the board for the
	/// cells left empty at the top of each column.
	/// </summary>
	internal void DropBlocks()
	{
		EnsureCells();
		isDroppingBlocks = true;
		for (int column = 0; column < gridWidth; column++)
		{
			int targetRow = gridHeight - 1;
			for (int row = gridHeight - 1; row >= 0; row--)
			{
				PZGameGridCell cell = GetGridCell(column, row);
				PZGameBlock block = cell.block;
				if (block == null || block.isBeingDestroyed)
				{
					continue;
				}
				if (row != targetRow)
				{
					PZGameGridCell target = GetGridCell(column, targetRow);
					block.MoveToGridCell(target);
					block.FallTo(target.transform.position);
				}
				targetRow--;
			}

			// New gems start stacked above the top cell, each as far above its cell as the column is
			// short of gems, so they fall in together.
			for (int row = targetRow; row >= 0; row--)
			{
				PZGameGridCell target = GetGridCell(column, row);
				if (target.block != null)
				{
					continue;
				}
				Vector3 start = target.transform.position + new Vector3(0f, (targetRow + 1) * cellHeight, 0f);
				PZGameBlock block = CreateBlock(target, ChooseRandomGemType(), start);
				if (block != null)
				{
					block.FallTo(target.transform.position);
				}
			}
		}
		isDroppingBlocks = false;
	}

	internal bool HasEmptyCells()
	{
		foreach (PZGameGridCell cell in GetGridCells())
		{
			if (cell.block == null)
			{
				return true;
			}
		}
		return false;
	}

	private PZGameBlock CreateBlock(PZGameGridCell cell, GemType gemType, Vector3 position)
	{
		PZGameBlock block;
		if (gemPrefab != null)
		{
			block = cell.transform.InstantiateAsChild(gemPrefab);
		}
		else
		{
			block = new GameObject("Gem").AddComponent<PZGameBlock>();
			block.imagesToColorize = new UnityEngine.UI.Image[0];
			block.transform.SetParent(cell.transform, false);
		}
		if (block == null)
		{
			return null;
		}

		block.gameObject.SetActive(true);
		block.MoveToGridCell(cell);
		block.transform.position = position;
		block.gemType = gemType;
		block.Counter = 1;
		block.SetupBlockSprites();
		m_Blocks.Add(block);
		ApplySpawnGemModifier(block);
		return block;
	}

	/// <summary>
	/// Takes a block off the board at once, without the rules of destroying a gem (a reinforced gem goes
	/// too).
	/// </summary>
	private void RemoveBlockObject(PZGameBlock block)
	{
		if (block == null)
		{
			return;
		}
		if (block.gridCell != null && block.gridCell.block == block)
		{
			block.gridCell.block = null;
		}
		m_Blocks.Remove(block);
		Destroy(block.gameObject);
	}

	private GemType ChooseRandomGemType()
	{
		GemData gemData = GemDataManager.Instance.GetData(ChooseRandomGemID(false, false), true);
		if (gemData != null && gemData.BlockColor != GemType.None)
		{
			return gemData.BlockColor;
		}
		return PZGame.GetRandomGemType();
	}

	/// <summary>
	/// Picks a gem row at random by weight (the alternate weights in an alternate gem rate match). A pin
	/// gem is a plain colour, never loot; an easy pin takes the colour most common on the board. Null
	/// when nothing can be picked.
	/// </summary>
	public static string ChooseRandomGemID(bool pinGem, bool easyPin)
	{
		List<GemData> database = GemDataManager.Instance.GetDatabase();
		if (database == null || database.Count == 0)
		{
			return null;
		}

		if (easyPin)
		{
			PZGameBoard board = Instance;
			if (board == null)
			{
				return null;
			}
			List<GemData> best = new List<GemData>();
			int bestCount = 0;
			foreach (GemData data in database)
			{
				if (!WPGame.IsColoredGem(data.BlockColor))
				{
					continue;
				}
				int count = board.GetBlockCount(data.BlockColor, PZGameBlock.BlockColorMatchType.ExactMatch, false);
				if (count > bestCount)
				{
					best.Clear();
					bestCount = count;
				}
				if (count == bestCount && count > 0)
				{
					best.Add(data);
				}
			}
			return best.Count > 0 ? best[LORNETIARandom.GetRandomIndex(best.Count)].ID : null;
		}

		AlternateGemWeightData alternate = null;
		if (Singleton<WPGame>.HasInstance && WPGame.Instance.hasAlterGemWeightMode)
		{
			alternate = WPGame.Instance.CurrentMatchAlternateGemRateData;
		}

		List<GemData> candidates = new List<GemData>();
		List<int> weights = new List<int>();
		int total = 0;
		foreach (GemData data in database)
		{
			if (data.BlockColor == GemType.None || data.BlockColor == GemType.Rainbow || (pinGem && !WPGame.IsColoredGem(data.BlockColor)))
			{
				continue;
			}
			int weight;
			if (alternate != null)
			{
				data.AlternatedWeight = alternate.GetAlternatedWeightByGemType(data.BlockColor);
				weight = data.AlternatedWeight;
			}
			else
			{
				weight = data.NormalWeight;
			}
			if (weight > 0)
			{
				candidates.Add(data);
				weights.Add(weight);
				total += weight;
			}
		}

		if (total <= 0)
		{
			return null;
		}

		int roll = LORNETIARandom.GetRandomIndex(total);
		for (int i = 0; i < candidates.Count; i++)
		{
			roll -= weights[i];
			if (roll < 0)
			{
				return candidates[i].ID;
			}
		}
		return candidates[candidates.Count - 1].ID;
	}

	#endregion

	#region Save, restore and swap

	/// <summary>
	/// A copy of every cell's gem, indexed column + row * gridWidth (null for an empty cell).
	/// </summary>
	public SavedBlockInfo[] SaveBlocks()
	{
		EnsureCells();
		SavedBlockInfo[] saved = new SavedBlockInfo[m_Cells.Length];
		for (int i = 0; i < m_Cells.Length; i++)
		{
			if (m_Cells[i] != null && m_Cells[i].block != null)
			{
				saved[i] = m_Cells[i].block.SaveBlock();
			}
		}
		return saved;
	}

	/// <summary>
	/// Puts each saved gem back into the block it was copied from.
	/// </summary>
	public void RestoreBlocks(SavedBlockInfo[] savedBlocks)
	{
		if (savedBlocks == null)
		{
			return;
		}
		foreach (SavedBlockInfo info in savedBlocks)
		{
			if (info != null && info.block != null)
			{
				CopyGem(info.block, info);
			}
		}
	}

	/// <summary>
	/// Swaps the gems (colour, modifier, owner, counter) of two cells without moving the blocks or
	/// redrawing them: the AI's way of trying a move. Doing it twice undoes it.
	/// </summary>
	public void SwapBlocks(int column1, int row1, int column2, int row2)
	{
		PZGameGridCell cell1 = GetGridCell(column1, row1);
		PZGameGridCell cell2 = GetGridCell(column2, row2);
		if (cell1 == null || cell2 == null || cell1.block == null || cell2.block == null || cell1 == cell2)
		{
			return;
		}

		SavedBlockInfo info1 = cell1.block.SaveBlock();
		SavedBlockInfo info2 = cell2.block.SaveBlock();
		CopyGem(cell1.block, info2);
		CopyGem(cell2.block, info1);
	}

	/// <summary>
	/// Swaps the blocks of two cells: each moves into the other cell, sliding there unless instant.
	/// </summary>
	public void SwapBlocks(PZGameGridCell cell1, PZGameGridCell cell2, bool instant)
	{
		if (cell1 == null || cell2 == null || cell1 == cell2)
		{
			return;
		}

		PZGameBlock block1 = cell1.block;
		PZGameBlock block2 = cell2.block;
		if (block1 != null)
		{
			block1.MoveToGridCell(cell2);
		}
		if (block2 != null)
		{
			block2.MoveToGridCell(cell1);
		}
		// The second move clears the cell the first block has just claimed, so both are set again.
		cell1.block = block2;
		cell2.block = block1;

		SlideBlockToCell(block1, cell2, instant);
		SlideBlockToCell(block2, cell1, instant);
	}

	/// <summary>
	/// In each match of the list, cells at (column1, row1) and (column2, row2) trade places, so the matches
	/// follow their gems after a swap.
	/// </summary>
	public static void SwapGridCells(List<GemMatch> matchList, int column1, int row1, int column2, int row2)
	{
		PZGameBoard board = Instance;
		if (board == null || matchList == null)
		{
			return;
		}
		PZGameGridCell cell1 = board.GetGridCell(column1, row1);
		PZGameGridCell cell2 = board.GetGridCell(column2, row2);
		foreach (GemMatch match in matchList)
		{
			if (match == null)
			{
				continue;
			}
			for (int i = 0; i < match.matches.Count; i++)
			{
				if (match.matches[i] == cell1)
				{
					match.matches[i] = cell2;
				}
				else if (match.matches[i] == cell2)
				{
					match.matches[i] = cell1;
				}
			}
		}
	}

	public static bool MatchListContainsGridCell(List<GemMatch> matchList, PZGameGridCell gridCell)
	{
		if (matchList == null || gridCell == null)
		{
			return false;
		}
		foreach (GemMatch match in matchList)
		{
			if (match != null && match.matches.Contains(gridCell))
			{
				return true;
			}
		}
		return false;
	}

	private static void CopyGem(PZGameBlock block, SavedBlockInfo info)
	{
		block.RestoreBlock(info);
		// RestoreBlock keeps the block's owner when the copy has none.
		if (block.ownerPlayerIndex != info.ownerPlayerIndex)
		{
			block.ownerPlayerIndex = info.ownerPlayerIndex;
		}
	}

	private void SlideBlockToCell(PZGameBlock block, PZGameGridCell cell, bool instant)
	{
		if (block == null)
		{
			return;
		}
		Vector3 position = cell.transform.position;
		block.MoveTo(new Vector2(position.x, position.y), instant ? -1f : PZGameBlock.DEFAULT_SPEED);
	}

	#endregion

	#region Matches

	/// <summary>
	/// The matches on the board now, gems being destroyed left out.
	/// </summary>
	internal List<GemMatch> FindMatches()
	{
		EnsureCells();
		List<GemMatch> found = new List<GemMatch>();
		foreach (List<int> group in FindMatchGroups(BuildTypeGrid(null), gridWidth, gridHeight, MIN_MATCH_COUNT))
		{
			GemMatch match = new GemMatch(false);
			foreach (int index in group)
			{
				match.Add(m_Cells[index]);
			}
			found.Add(match);
		}
		return found;
	}

	/// <summary>
	/// Whether playerIndex has a swap that makes a match (gems immobile for them cannot move).
	/// </summary>
	internal bool HasPotentialMatch(int playerIndex)
	{
		EnsureCells();
		return HasPotentialMove(BuildTypeGrid(null), BuildMovableGrid(playerIndex), gridWidth, gridHeight, MIN_MATCH_COUNT);
	}

	public List<List<GemMatch>> GetPossibleMatchList()
	{
		return m_PossibleMatchList;
	}

	public void SetPossibleMatchList(List<List<GemMatch>> possibleMatchList)
	{
		m_PossibleMatchList = possibleMatchList ?? new List<List<GemMatch>>();
	}

	/// <summary>
	/// Finds the swaps that make a match of at least minMatchCount for player (the current player when
	/// null), treating ignoredBlocks as gone. Each becomes a GemMatch of the cells it destroys with the two
	/// cells it swaps; calcPriority rates them with lookaheadLevel rounds of cascades, and sortByPriority
	/// orders the list best first, moves of equal rating sharing an inner list. Without findAll the
	/// search stops at the first move. The list is kept as the possible match list and
	/// areThereAnyPotentialMatchesResult tells whether any was found; doneCallback gets that answer.
	/// </summary>
	public IEnumerator AreThereAnyPotentialMatchesCoroutine(bool findAll, bool calcPriority, bool sortByPriority, Action<bool> doneCallback, int lookaheadLevel, bool pinned, bool inSubmission, int minMatchCount, PlayerState player, List<PZGameBlock> ignoredBlocks)
	{
		if (player == null)
		{
			player = WPGame.Instance.CurrentPlayer;
		}

		List<GemMatch> moves = FindPotentialMoves(player, ignoredBlocks, minMatchCount, findAll, calcPriority, lookaheadLevel, pinned, inSubmission);
		List<List<GemMatch>> possible = new List<List<GemMatch>>();
		if (sortByPriority)
		{
			moves.Sort(delegate (GemMatch a, GemMatch b) { return b.CachedAIPriority.CompareTo(a.CachedAIPriority); });
			foreach (GemMatch move in moves)
			{
				List<GemMatch> last = possible.Count > 0 ? possible[possible.Count - 1] : null;
				if (last != null && last[0].CachedAIPriority == move.CachedAIPriority)
				{
					last.Add(move);
				}
				else
				{
					possible.Add(new List<GemMatch> { move });
				}
			}
		}
		else
		{
			foreach (GemMatch move in moves)
			{
				possible.Add(new List<GemMatch> { move });
			}
		}

		m_PossibleMatchList = possible;
		areThereAnyPotentialMatchesResult = moves.Count > 0;
		if (doneCallback != null)
		{
			doneCallback(areThereAnyPotentialMatchesResult);
		}
		yield break;
	}

	private List<GemMatch> FindPotentialMoves(PlayerState player, List<PZGameBlock> ignoredBlocks, int minMatchCount, bool findAll, bool calcPriority, int lookaheadLevel, bool pinned, bool inSubmission)
	{
		EnsureCells();
		List<GemMatch> moves = new List<GemMatch>();
		int playerIndex = player != null ? player.Type.IntValue : 0;
		GemType[] types = BuildTypeGrid(ignoredBlocks);
		bool[] movable = BuildMovableGrid(playerIndex);
		for (int row = 0; row < gridHeight; row++)
		{
			for (int column = 0; column < gridWidth; column++)
			{
				for (int direction = 0; direction < 2; direction++)
				{
					int column2 = column + (direction == 0 ? 1 : 0);
					int row2 = row + (direction == 0 ? 0 : 1);
					if (column2 >= gridWidth || row2 >= gridHeight)
					{
						continue;
					}
					int a = column + row * gridWidth;
					int b = column2 + row2 * gridWidth;
					if (!movable[a] || !movable[b] || types[a] == types[b] || types[a] == GemType.None || types[b] == GemType.None)
					{
						continue;
					}

					Swap(types, a, b);
					List<int> cells = new List<int>();
					foreach (List<int> group in FindMatchGroups(types, gridWidth, gridHeight, minMatchCount))
					{
						if (group.Contains(a) || group.Contains(b))
						{
							cells.AddRange(group);
						}
					}
					Swap(types, a, b);
					if (cells.Count == 0)
					{
						continue;
					}

					// The gems are swapped for real (without redrawing) so the move's copies hold the
					// gems as they will stand, then swapped back.
					SwapBlocks(column, row, column2, row2);
					GemMatch move = new GemMatch(true);
					foreach (int index in cells)
					{
						move.Add(m_Cells[index]);
					}
					move.SetSwappedGridCell(0, m_Cells[a]);
					move.SetSwappedGridCell(1, m_Cells[b]);
					if (calcPriority)
					{
						move.CacheAIPriority(player, false, lookaheadLevel, pinned, inSubmission, ignoredBlocks);
					}
					SwapBlocks(column, row, column2, row2);

					moves.Add(move);
					if (!findAll)
					{
						return moves;
					}
				}
			}
		}
		return moves;
	}

	/// <summary>
	/// The AI's estimate of what the cascades after removedCells are worth to player: the cells are
	/// emptied, the gems above fall (nothing new is guessed), and every match that forms is rated at
	/// CASCADE_VALUE_SCALE of its damage per round, for lookaheadLevel rounds. The blocks those cascades
	/// would destroy are added to destroyedBlocks.
	/// </summary>
	internal float EstimateCascadeValue(PlayerState player, List<PZGameGridCell> removedCells, List<PZGameBlock> ignoredBlocks, int lookaheadLevel, List<PZGameBlock> destroyedBlocks)
	{
		EnsureCells();
		GemType[] types = BuildTypeGrid(ignoredBlocks);
		PZGameBlock[] blocks = new PZGameBlock[types.Length];
		for (int i = 0; i < types.Length; i++)
		{
			blocks[i] = types[i] != GemType.None ? m_Cells[i].block : null;
		}
		foreach (PZGameGridCell cell in removedCells)
		{
			if (cell != null)
			{
				int index = cell.gridColumn + cell.gridRow * gridWidth;
				types[index] = GemType.None;
				blocks[index] = null;
			}
		}

		float value = 0f;
		float scale = CASCADE_VALUE_SCALE;
		for (int level = 0; level < lookaheadLevel; level++)
		{
			ApplyGravity(types, blocks, gridWidth, gridHeight);
			List<List<int>> groups = FindMatchGroups(types, gridWidth, gridHeight, MIN_MATCH_COUNT);
			if (groups.Count == 0)
			{
				break;
			}
			foreach (List<int> group in groups)
			{
				int common = (int)GemType.Rainbow;
				foreach (int index in group)
				{
					common &= (int)types[index];
				}
				foreach (int index in group)
				{
					GemType colour = types[index] == GemType.Rainbow ? LowestColour(common) : types[index];
					if (colour != GemType.None && colour != GemType.Rainbow)
					{
						value += scale * PZGameBlock.CalculateDamage(player, colour, 1);
					}
					if (blocks[index] != null && destroyedBlocks != null && !destroyedBlocks.Contains(blocks[index]))
					{
						destroyedBlocks.Add(blocks[index]);
					}
					types[index] = GemType.None;
					blocks[index] = null;
				}
			}
			scale *= CASCADE_VALUE_SCALE;
		}
		return value;
	}

	private GemType[] BuildTypeGrid(List<PZGameBlock> ignoredBlocks)
	{
		GemType[] types = new GemType[m_Cells.Length];
		for (int i = 0; i < m_Cells.Length; i++)
		{
			if (IsLive(m_Cells[i]) && (ignoredBlocks == null || !ignoredBlocks.Contains(m_Cells[i].block)))
			{
				types[i] = m_Cells[i].block.gemType;
			}
		}
		return types;
	}

	private bool[] BuildMovableGrid(int playerIndex)
	{
		bool[] movable = new bool[m_Cells.Length];
		for (int i = 0; i < m_Cells.Length; i++)
		{
			movable[i] = IsLive(m_Cells[i]) && m_Cells[i].block.GetGemModifier(playerIndex) != GemModifier.Immobile;
		}
		return movable;
	}

	private static bool IsLive(PZGameGridCell cell)
	{
		return cell != null && cell.block != null && !cell.block.isBeingDestroyed;
	}

	/// <summary>
	/// The lines of at least minCount gems that share a colour bit, lines sharing a cell joined into one
	/// group; each group lists cell indices (column + row * width) line by line.
	/// </summary>
	private static List<List<int>> FindMatchGroups(GemType[] types, int width, int height, int minCount)
	{
		List<List<int>> runs = new List<List<int>>();
		for (int row = 0; row < height; row++)
		{
			FindRunsInLine(types, runs, minCount, width, row * width, 1);
		}
		for (int column = 0; column < width; column++)
		{
			FindRunsInLine(types, runs, minCount, height, column, width);
		}

		List<List<int>> groups = new List<List<int>>();
		foreach (List<int> run in runs)
		{
			List<int> merged = new List<int>();
			for (int g = 0; g < groups.Count; g++)
			{
				if (groups[g].Exists(run.Contains))
				{
					merged.AddRange(groups[g]);
					groups.RemoveAt(g);
					g--;
				}
			}
			foreach (int index in run)
			{
				if (!merged.Contains(index))
				{
					merged.Add(index);
				}
			}
			groups.Add(merged);
		}
		return groups;
	}

	/// <summary>
	/// Adds the runs of one line: from each cell, the longest stretch whose colours still share a bit,
	/// kept when it reaches minCount and goes past the last run kept.
	/// </summary>
	private static void FindRunsInLine(GemType[] types, List<List<int>> runs, int minCount, int length, int start, int step)
	{
		int lastEnd = -1;
		for (int i = 0; i < length; i++)
		{
			int colour = (int)types[start + i * step];
			if (colour == 0)
			{
				continue;
			}
			int end = i;
			for (int j = i + 1; j < length; j++)
			{
				int shared = colour & (int)types[start + j * step];
				if (shared == 0)
				{
					break;
				}
				colour = shared;
				end = j;
			}
			if (end - i + 1 >= minCount && end > lastEnd)
			{
				List<int> run = new List<int>();
				for (int k = i; k <= end; k++)
				{
					run.Add(start + k * step);
				}
				runs.Add(run);
				lastEnd = end;
			}
		}
	}

	/// <summary>
	/// Whether the gem at index is in a line of at least minCount.
	/// </summary>
	private static bool FormsMatchAt(GemType[] types, int width, int height, int index, int minCount)
	{
		List<List<int>> runs = new List<List<int>>();
		FindRunsInLine(types, runs, minCount, width, (index / width) * width, 1);
		FindRunsInLine(types, runs, minCount, height, index % width, width);
		foreach (List<int> run in runs)
		{
			if (run.Contains(index))
			{
				return true;
			}
		}
		return false;
	}

	private static bool HasPotentialMove(GemType[] types, bool[] movable, int width, int height, int minCount)
	{
		for (int row = 0; row < height; row++)
		{
			for (int column = 0; column < width; column++)
			{
				int a = column + row * width;
				for (int direction = 0; direction < 2; direction++)
				{
					int column2 = column + (direction == 0 ? 1 : 0);
					int row2 = row + (direction == 0 ? 0 : 1);
					if (column2 >= width || row2 >= height)
					{
						continue;
					}
					int b = column2 + row2 * width;
					if (!movable[a] || !movable[b] || types[a] == types[b] || types[a] == GemType.None || types[b] == GemType.None)
					{
						continue;
					}
					Swap(types, a, b);
					bool match = FormsMatchAt(types, width, height, a, minCount) || FormsMatchAt(types, width, height, b, minCount);
					Swap(types, a, b);
					if (match)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	private static void ApplyGravity(GemType[] types, PZGameBlock[] blocks, int width, int height)
	{
		for (int column = 0; column < width; column++)
		{
			int target = height - 1;
			for (int row = height - 1; row >= 0; row--)
			{
				int index = column + row * width;
				if (types[index] == GemType.None)
				{
					continue;
				}
				int targetIndex = column + target * width;
				if (targetIndex != index)
				{
					types[targetIndex] = types[index];
					blocks[targetIndex] = blocks[index];
					types[index] = GemType.None;
					blocks[index] = null;
				}
				target--;
			}
		}
	}

	private static void Swap(GemType[] types, int a, int b)
	{
		GemType t = types[a];
		types[a] = types[b];
		types[b] = t;
	}

	private static GemType LowestColour(int bits)
	{
		for (int bit = 1; bit < (int)GemType.Loot; bit <<= 1)
		{
			if ((bits & bit) != 0)
			{
				return (GemType)bit;
			}
		}
		return GemType.None;
	}

	#endregion

	#region Shuffle

	/// <summary>
	/// Rearranges the movable gems of the area starting at (column, row), width by height cells (-1: to
	/// the board's edge). avoidMatches keeps the result free of lines and ensurePotentialMatch keeps a
	/// possible swap (recolouring gems when no arrangement has one, and refreshing the possible match list
	/// for the current player); showStamps plays the stamp effect on the area first. doneCallback runs
	/// once the gems have settled.
	/// </summary>
	public IEnumerator ShuffleCoroutine(Action doneCallback, int column, int row, int width, int height, bool ensurePotentialMatch = false, bool avoidMatches = false, bool showStamps = false)
	{
		EnsureCells();
		if (width < 0)
		{
			width = gridWidth - column;
		}
		if (height < 0)
		{
			height = gridHeight - row;
		}

		PlayerState player = WPGame.Instance.CurrentPlayer;
		int playerIndex = player != null ? player.Type.IntValue : 0;
		List<PZGameGridCell> cells = new List<PZGameGridCell>();
		for (int y = Mathf.Max(0, row); y < Mathf.Min(gridHeight, row + height); y++)
		{
			for (int x = Mathf.Max(0, column); x < Mathf.Min(gridWidth, column + width); x++)
			{
				PZGameGridCell cell = GetGridCell(x, y);
				if (IsLive(cell) && cell.block.GetGemModifier(playerIndex) != GemModifier.Immobile)
				{
					cells.Add(cell);
				}
			}
		}

		if (showStamps && cells.Count > 0)
		{
			BattleHudAbilityEffectsController effects = Singleton<BattleHudAbilityEffectsController>.Instance;
			yield return effects.StartCoroutine(effects.StampEffectSequenceCo(cells, false, false, true));
			foreach (PZGameGridCell cell in cells)
			{
				if (cell.block != null)
				{
					effects.DestroyStampsOnBoard(cell.block);
				}
			}
		}

		if (cells.Count > 1)
		{
			ShuffleCells(cells, playerIndex, ensurePotentialMatch, avoidMatches);
			while (!IsDoneMovingBlocks())
			{
				yield return null;
			}
		}

		if (ensurePotentialMatch && player != null)
		{
			yield return StartCoroutine(AreThereAnyPotentialMatchesCoroutine(true, true, true, null, player.GetAILookaheadLevel(), player.pinned, player.inSubmission, MIN_MATCH_COUNT, player, null));
		}

		if (doneCallback != null)
		{
			doneCallback();
		}
	}

	/// <summary>
	/// Shuffles the whole board as an ability, then lets the battle carry on.
	/// </summary>
	public void RandomizeBlocks()
	{
		StartCoroutine(RandomizeBlocksCoroutine());
	}

	private IEnumerator RandomizeBlocksCoroutine()
	{
		yield return StartCoroutine(ShuffleCoroutine(null, 0, 0, -1, -1, true, true, false));
		PZGame.Instance.WaitAndDropBlocks();
	}

	private void ShuffleCells(List<PZGameGridCell> cells, int playerIndex, bool ensurePotentialMatch, bool avoidMatches)
	{
		PZGameBlock[] blocks = new PZGameBlock[cells.Count];
		for (int i = 0; i < cells.Count; i++)
		{
			blocks[i] = cells[i].block;
		}

		GemType[] types = BuildTypeGrid(null);
		bool[] movable = BuildMovableGrid(playerIndex);
		int[] order = new int[cells.Count];
		bool found = false;
		for (int attempt = 0; attempt < MAX_ARRANGE_TRIES && !found; attempt++)
		{
			for (int i = 0; i < order.Length; i++)
			{
				order[i] = i;
			}
			for (int i = order.Length - 1; i > 0; i--)
			{
				int j = LORNETIARandom.GetRandomIndex(i + 1);
				int t = order[i];
				order[i] = order[j];
				order[j] = t;
			}
			for (int i = 0; i < cells.Count; i++)
			{
				types[cells[i].gridColumn + cells[i].gridRow * gridWidth] = blocks[order[i]].gemType;
			}
			found = (!avoidMatches || FindMatchGroups(types, gridWidth, gridHeight, MIN_MATCH_COUNT).Count == 0)
				&& (!ensurePotentialMatch || HasPotentialMove(types, movable, gridWidth, gridHeight, MIN_MATCH_COUNT));
		}

		for (int i = 0; i < cells.Count; i++)
		{
			blocks[order[i]].MoveToGridCell(cells[i]);
		}
		for (int i = 0; i < cells.Count; i++)
		{
			cells[i].block = blocks[order[i]];
			SlideBlockToCell(blocks[order[i]], cells[i], false);
		}

		if (!found && ensurePotentialMatch)
		{
			RecolourForPotentialMatch(cells, movable, avoidMatches);
		}
	}

	/// <summary>
	/// When no arrangement of the area gives a move, the area's plain gems get new random colours until
	/// one does.
	/// </summary>
	private void RecolourForPotentialMatch(List<PZGameGridCell> cells, bool[] movable, bool avoidMatches)
	{
		GemType[] types = BuildTypeGrid(null);
		for (int attempt = 0; attempt < MAX_ARRANGE_TRIES; attempt++)
		{
			foreach (PZGameGridCell cell in cells)
			{
				if (cell.block.gemModifier == GemModifier.None && cell.block.gemType != GemType.Rainbow)
				{
					types[cell.gridColumn + cell.gridRow * gridWidth] = ChooseRandomGemType();
				}
			}
			if ((!avoidMatches || FindMatchGroups(types, gridWidth, gridHeight, MIN_MATCH_COUNT).Count == 0) && HasPotentialMove(types, movable, gridWidth, gridHeight, MIN_MATCH_COUNT))
			{
				break;
			}
		}

		foreach (PZGameGridCell cell in cells)
		{
			GemType gemType = types[cell.gridColumn + cell.gridRow * gridWidth];
			if (cell.block.gemType != gemType)
			{
				cell.block.ChangeGemType(gemType);
			}
		}
	}

	#endregion

	#region Turn colouring

	/// <summary>
	/// Turns every gem over to the colouring of playerIndex's turn.
	/// </summary>
	public void FlipGems(int playerIndex)
	{
		m_TurnPlayerIndex = playerIndex;
		foreach (PZGameGridCell cell in GetGridCells())
		{
			cell.FlipGem(playerIndex);
		}
	}

	public bool IsFlippingGems()
	{
		foreach (PZGameGridCell cell in GetGridCells())
		{
			if (cell.IsFlippingGem())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The brightness gems have in playerIndex's turn (below 0: the turn the board shows now); the user's
	/// turn shows them at full brightness.
	/// </summary>
	public float GetPlayerTurnColorScale(int playerIndex)
	{
		if (playerIndex < 0)
		{
			playerIndex = m_TurnPlayerIndex;
		}
		return playerIndex == (int)PlayerType.User ? 1f : OPPONENT_TURN_COLOR_SCALE;
	}

	#endregion

	#region Gem modifier rules

	/// <summary>
	/// Gives the cell's gem a modifier owned by ownerPlayerIndex. Returns true when the gem changed hands
	/// and the board has already played the effect for it, so the caller plays one only otherwise.
	/// </summary>
	public bool SetGemModifier(int ownerPlayerIndex, PZGameGridCell gridCell, GemModifier modifier, object param1, object param2, AbilityState abilityState)
	{
		if (!IsLive(gridCell))
		{
			return false;
		}

		PZGameBlock block = gridCell.block;
		bool ownerChanged = ownerPlayerIndex >= 0 && block.ownerPlayerIndex >= 0 && block.ownerPlayerIndex != ownerPlayerIndex && block.gemModifier != GemModifier.None;
		if (!block.SetGemModifier(modifier, param1, param2, abilityState, ownerPlayerIndex, true))
		{
			return false;
		}

		if (ownerChanged)
		{
			Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gridCell, PZGameBlock.DestroyType.None);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Gems of RandomColor take a new random colour; true when any changed, and then the board is checked
	/// for the matches that made.
	/// </summary>
	public bool ProcessRandomColorGems()
	{
		bool changed = false;
		foreach (PZGameBlock block in GetModifiedGems(GemModifier.RandomColor))
		{
			if (block.ChangeToRandomGemType())
			{
				changed = true;
				Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(block.gridCell, PZGameBlock.DestroyType.None);
			}
		}

		if (changed)
		{
			PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
		}
		return changed;
	}

	/// <summary>
	/// Adds delta to the countdown gems of the side affectedPlayer names, counted from the player whose
	/// turn it is (gems without an owner count for both); a countdown stops at 0.
	/// </summary>
	public void AddToCountdownGems(GemModifierData.AffectedPlayer affectedPlayer, int delta, bool showEffect)
	{
		PlayerState current = WPGame.Instance.CurrentPlayer;
		int currentIndex = current != null ? current.Type.IntValue : 0;
		foreach (PZGameBlock block in GetModifiedGems(GemModifier.Countdown))
		{
			bool owned = block.ownerPlayerIndex < 0 || block.ownerPlayerIndex == currentIndex;
			bool opposed = block.ownerPlayerIndex < 0 || block.ownerPlayerIndex != currentIndex;
			if ((affectedPlayer == GemModifierData.AffectedPlayer.Owner && !owned) || (affectedPlayer == GemModifierData.AffectedPlayer.Opponent && !opposed))
			{
				continue;
			}

			block.Counter = Mathf.Max(0, block.GetRawCounterCount() + delta);
			if (showEffect)
			{
				block.Bounce();
				Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(block.gridCell, PZGameBlock.DestroyType.None);
			}
		}
	}

	/// <summary>
	/// The next countdown gem that has run out for the player whose turn it is, or null.
	/// </summary>
	public PZGameBlock GetNextCountdownGem()
	{
		PlayerState current = WPGame.Instance.CurrentPlayer;
		return FindExpiredCountdownGem(current != null ? current.Type.IntValue : 0);
	}

	/// <summary>
	/// Sets off the next run-out countdown gem of the player whose countdown state this is: the modifier
	/// is cleared and its move's trigger script (named by the gem's second parameter) runs, then the board
	/// settles. False when no gem has run out.
	/// </summary>
	public bool ProcessNextCountdownGem(GameState countdownState)
	{
		int playerIndex = (countdownState == GameState.P2CountdownGems) ? (int)PlayerType.Opponent : (int)PlayerType.User;
		PZGameBlock block = FindExpiredCountdownGem(playerIndex);
		if (block == null)
		{
			return false;
		}

		string scriptName = block.gemModifierParam2 as string;
		AbilityState abilityState = block.gemModifierAbilityState;
		block.SetGemModifier(GemModifier.None, null, null, null, -1, true);
		block.Counter = 1;
		Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(block.gridCell, PZGameBlock.DestroyType.Ability);

		if (abilityState != null && !string.IsNullOrEmpty(scriptName) && TriggerScriptDataManager.Instance.ContainsKey(scriptName))
		{
			abilityState.CallScriptFunction(ScriptTriggerType.Countdown, TriggerScriptDataManager.Instance.GetData(scriptName, true), null);
		}

		PZGame.Instance.WaitAndDropBlocks();
		return true;
	}

	/// <summary>
	/// Counts down the submission gems that carry a countdown; one that reaches 0 stops being a
	/// submission gem (the submitting side's replacement modifier takes its place).
	/// </summary>
	public void ProcessCountdownSubmissionGems()
	{
		PlayerState current = WPGame.Instance.CurrentPlayer;
		foreach (PZGameBlock block in GetModifiedGems(GemModifier.Submission))
		{
			if (!(block.gemModifierParam2 is bool) || !(bool)block.gemModifierParam2)
			{
				continue;
			}

			block.Counter = Mathf.Max(0, block.GetRawCounterCount() - 1);
			if (block.GetRawCounterCount() <= 0 && current != null)
			{
				block.Counter = 1;
				block.RemoveSubmissionMod(current);
				Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(block.gridCell, PZGameBlock.DestroyType.None);
			}
		}
	}

	/// <summary>
	/// Clears the modifiers the opponent owns (when the opponent is beaten).
	/// </summary>
	public void RemoveOpponentGemModifier()
	{
		foreach (PZGameBlock block in GetModifiedGems(GemModifier.None, (int)PlayerType.Opponent))
		{
			block.SetGemModifier(GemModifier.None, null, null, null, -1, true);
			block.ownerPlayerIndex = -1;
			block.Counter = 1;
		}
	}

	/// <summary>
	/// Adds delta to the counters of the gems carrying modifier owned by playerIndex (below 0: any
	/// owner); a multiplier stays at least 1, other counters at least 0.
	/// </summary>
	public void AddToGemCounter(int playerIndex, GemModifier modifier, int delta, bool showEffect)
	{
		foreach (PZGameBlock block in GetModifiedGems(modifier, playerIndex))
		{
			int floor = block.gemModifier == GemModifier.Multiplier ? 1 : 0;
			block.Counter = Mathf.Max(floor, block.GetRawCounterCount() + delta);
			block.SetupSprite();
			if (showEffect)
			{
				block.Bounce();
				Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(block.gridCell, PZGameBlock.DestroyType.None);
			}
		}
	}

	/// <summary>
	/// Called once a turn in a gem mod spawn match: every ConvertGemInterval turns, ConvertGemCount gems
	/// (of ColorToMod, when set) are given the match's modifier.
	/// </summary>
	public void ApplyGemModSpawnInterval()
	{
		GemModSpawnData data = WPGame.Instance.CurrentMatchGemModSpawnData;
		int interval = ParseInt(data != null ? data.ConvertGemInterval : null);
		if (interval <= 0 || isExecutingGemModSpawnIntervalEffect)
		{
			return;
		}

		m_GemModSpawnTurnCount++;
		if (m_GemModSpawnTurnCount % interval == 0)
		{
			StartCoroutine(GemModSpawnIntervalCoroutine(data));
		}
	}

	private IEnumerator GemModSpawnIntervalCoroutine(GemModSpawnData data)
	{
		GemType colour = ParseGemType(data.ColorToMod);
		List<PZGameGridCell> candidates = FindCells(delegate (PZGameBlock b) { return b.gemModifier == GemModifier.None && (colour == GemType.None || b.gemType == colour); });
		List<PZGameGridCell> cells = PickRandomCells(candidates, ParseInt(data.ConvertGemCount));
		if (cells.Count == 0)
		{
			yield break;
		}

		isExecutingGemModSpawnIntervalEffect = true;
		BattleHudAbilityEffectsController effects = Singleton<BattleHudAbilityEffectsController>.Instance;
		yield return effects.StartCoroutine(effects.StampEffectSequenceCo(cells, false, false, false));
		foreach (PZGameGridCell cell in cells)
		{
			if (IsLive(cell))
			{
				SetSpawnModifier(cell.block, data);
				effects.DestroyStampsOnBoard(cell.block);
				Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(cell, PZGameBlock.DestroyType.None);
			}
		}
		isExecutingGemModSpawnIntervalEffect = false;
	}

	/// <summary>
	/// In a gem mod spawn match a new gem of the mode's colour gets the modifier at the mode's rate (the
	/// initial rate during the first fill, the new gem rate after).
	/// </summary>
	private void ApplySpawnGemModifier(PZGameBlock block)
	{
		if (!Singleton<WPGame>.HasInstance || !WPGame.Instance.hasGenModSpawnMode)
		{
			return;
		}
		GemModSpawnData data = WPGame.Instance.CurrentMatchGemModSpawnData;
		if (data == null)
		{
			return;
		}
		GemType colour = ParseGemType(data.ColorToMod);
		if (colour != GemType.None && block.gemType != colour)
		{
			return;
		}
		int percent = ParseInt(doneFillBoard ? data.NewGemModPerc : data.InitialGemModPerc);
		if (percent > 0 && LORNETIARandom.GetRandomIndex(100) < percent)
		{
			SetSpawnModifier(block, data);
		}
	}

	private static void SetSpawnModifier(PZGameBlock block, GemModSpawnData data)
	{
		GemModifier modifier = GemModifier.None;
		if (!string.IsNullOrEmpty(data.GemModifierID))
		{
			Enum.TryParse(data.GemModifierID, true, out modifier);
		}
		if (modifier == GemModifier.RandomMod)
		{
			GemModifier[] choices = { GemModifier.Multiplier, GemModifier.Immobile, GemModifier.Reinforced, GemModifier.RandomColor, GemModifier.Silenced, GemModifier.Injured, GemModifier.Strike, GemModifier.Block, GemModifier.Heal };
			modifier = choices[LORNETIARandom.GetRandomIndex(choices.Length)];
		}
		if (modifier == GemModifier.None || !block.CanReceiveGemModifier(modifier))
		{
			return;
		}

		int strength = data.GemModStrength;
		if (modifier == GemModifier.Multiplier && strength < 2)
		{
			strength = 2;
		}
		block.GemModSpawnModeSetModifier(modifier, strength);
	}

	#endregion

	#region Ability effects

	/// <summary>
	/// Recolours count random gems of fromColor (None: any colour but rainbow) to toColor.
	/// </summary>
	public void SwapRandomGems(int count, GemType toColor, ScriptTriggerType triggerType, GemType fromColor)
	{
		RecolourCells(PickRandomCells(FindRecolourCandidates(fromColor, toColor, -1), count), toColor);
		FinishEffect(triggerType);
	}

	/// <summary>
	/// Recolours every gem of fromColor to toColor.
	/// </summary>
	public void SwapGemColor(GemType fromColor, GemType toColor, ScriptTriggerType triggerType)
	{
		RecolourCells(FindRecolourCandidates(fromColor, toColor, -1), toColor);
		FinishEffect(triggerType);
	}

	/// <summary>
	/// Recolours count random gems of fromColor (None: any) to toColor, leaving alone the gems whose
	/// modifier ownerPlayerIndex owns; doneCallback runs after, and with dropBlocks the board settles.
	/// </summary>
	public void SwapColorsRandomGems(int ownerPlayerIndex, int count, GemType fromColor, GemType toColor, bool dropBlocks, Action doneCallback)
	{
		RecolourCells(PickRandomCells(FindRecolourCandidates(fromColor, toColor, ownerPlayerIndex), count), toColor);
		if (doneCallback != null)
		{
			doneCallback();
		}
		if (dropBlocks)
		{
			PZGame.Instance.WaitAndDropBlocks();
		}
	}

	/// <summary>
	/// Recolours every gem carrying modifier (None: any modifier) to toColor, or count of them at random
	/// when count is 0 or more.
	/// </summary>
	public void SwapModifiedGemColor(GemModifier modifier, GemType toColor, int count)
	{
		List<PZGameGridCell> cells = FindCells(delegate (PZGameBlock b) { return b.gemType != toColor && (modifier == GemModifier.None ? b.gemModifier != GemModifier.None : b.gemModifier == modifier); });
		RecolourCells(count >= 0 ? PickRandomCells(cells, count) : cells, toColor);
		PZGame.Instance.WaitAndDropBlocks();
	}

	/// <summary>
	/// Destroys count random gems of gemType (None: any), those the owner's destroy really removes
	/// first.
	/// </summary>
	public void DestroyRandomGems(int ownerPlayerIndex, int count, ScriptTriggerType triggerType, GemType gemType)
	{
		List<PZGameGridCell> candidates = FindCells(delegate (PZGameBlock b) { return gemType == GemType.None || b.gemType == gemType; });
		List<PZGameGridCell> removable = candidates.FindAll(delegate (PZGameGridCell c) { return c.block.WillBeDestroyed(ownerPlayerIndex); });
		List<PZGameGridCell> cells = PickRandomCells(removable, count);
		if (count > cells.Count)
		{
			cells.AddRange(PickRandomCells(candidates.FindAll(delegate (PZGameGridCell c) { return !cells.Contains(c); }), count - cells.Count));
		}
		DestroyCellsAsMatch(cells, PZGameBlock.DestroyType.Ability);
		FinishEffect(triggerType);
	}

	/// <summary>
	/// Destroys count random gems carrying modifier (None: any modifier); all of them for a negative
	/// count.
	/// </summary>
	public void DestroyModifiedGems(int count, GemModifier modifier, ScriptTriggerType triggerType)
	{
		List<PZGameGridCell> cells = FindCells(delegate (PZGameBlock b) { return modifier == GemModifier.None ? b.gemModifier != GemModifier.None : b.gemModifier == modifier; });
		DestroyCellsAsMatch(count >= 0 ? PickRandomCells(cells, count) : cells, PZGameBlock.DestroyType.Ability);
		FinishEffect(triggerType);
	}

	public void DestroyGemsInRows(int[] rows)
	{
		List<PZGameGridCell> cells = new List<PZGameGridCell>();
		foreach (int row in rows)
		{
			for (int column = 0; column < gridWidth; column++)
			{
				AddLiveCell(cells, GetGridCell(column, row));
			}
		}
		DestroyCellsAsMatch(cells, PZGameBlock.DestroyType.Ability);
		PZGame.Instance.WaitAndDropBlocks();
	}

	public void DestroyGemsInColumns(int[] columns)
	{
		List<PZGameGridCell> cells = new List<PZGameGridCell>();
		foreach (int column in columns)
		{
			for (int row = 0; row < gridHeight; row++)
			{
				AddLiveCell(cells, GetGridCell(column, row));
			}
		}
		DestroyCellsAsMatch(cells, PZGameBlock.DestroyType.Ability);
		PZGame.Instance.WaitAndDropBlocks();
	}

	/// <summary>
	/// Destroys the gems of a randomly placed xSize by ySize area.
	/// </summary>
	public void DestroyRandomArea(int xSize, int ySize, ScriptTriggerType triggerType)
	{
		xSize = Mathf.Clamp(xSize, 1, gridWidth);
		ySize = Mathf.Clamp(ySize, 1, gridHeight);
		int column = LORNETIARandom.GetRandomIndex(gridWidth - xSize + 1);
		int row = LORNETIARandom.GetRandomIndex(gridHeight - ySize + 1);
		List<PZGameGridCell> cells = new List<PZGameGridCell>();
		for (int y = row; y < row + ySize; y++)
		{
			for (int x = column; x < column + xSize; x++)
			{
				AddLiveCell(cells, GetGridCell(x, y));
			}
		}
		DestroyCellsAsMatch(cells, PZGameBlock.DestroyType.Ability);
		FinishEffect(triggerType);
	}

	/// <summary>
	/// Gives count random gems of gemType (None: any) the modifier, owned by ownerPlayerIndex, first
	/// recolouring them to newGemType when it is set. Unless replaceExisting, only gems without a
	/// modifier are picked. doneCallback runs after, and with dropBlocks the board settles.
	/// </summary>
	public void ModifyRandomGems(int ownerPlayerIndex, int count, GemModifier modifier, object param1, object param2, AbilityState abilityState, bool replaceExisting, GemType gemType, GemType newGemType, bool dropBlocks, Action doneCallback)
	{
		List<PZGameGridCell> cells = FindCells(delegate (PZGameBlock b)
		{
			return (replaceExisting || b.gemModifier == GemModifier.None)
				&& (gemType == GemType.None || b.gemType == gemType)
				&& (newGemType != GemType.None || b.CanReceiveGemModifier(modifier));
		});
		ModifyCells(ownerPlayerIndex, PickRandomCells(cells, count), modifier, param1, param2, abilityState, newGemType);
		if (doneCallback != null)
		{
			doneCallback();
		}
		if (dropBlocks)
		{
			PZGame.Instance.WaitAndDropBlocks();
		}
	}

	/// <summary>
	/// Gives count random gems carrying sourceModifier (None: gems without one) the modifier; unless
	/// replaceExisting, gems that already carry it are skipped.
	/// </summary>
	public void ModifyRandomGems(int ownerPlayerIndex, int count, GemModifier modifier, object param1, object param2, AbilityState abilityState, GemModifier sourceModifier, bool replaceExisting, bool dropBlocks, Action doneCallback)
	{
		List<PZGameGridCell> cells = FindCells(delegate (PZGameBlock b)
		{
			return b.gemModifier == sourceModifier && (replaceExisting || b.gemModifier != modifier) && b.CanReceiveGemModifier(modifier);
		});
		ModifyCells(ownerPlayerIndex, PickRandomCells(cells, count), modifier, param1, param2, abilityState, GemType.None);
		if (doneCallback != null)
		{
			doneCallback();
		}
		if (dropBlocks)
		{
			PZGame.Instance.WaitAndDropBlocks();
		}
	}

	public void ModifyAllGemsOfColor(int ownerPlayerIndex, GemType gemType, GemModifier modifier, object param1, object param2, AbilityState abilityState)
	{
		ModifyCells(ownerPlayerIndex, FindCells(delegate (PZGameBlock b) { return gemType == GemType.None || b.gemType == gemType; }), modifier, param1, param2, abilityState, GemType.None);
		PZGame.Instance.WaitAndDropBlocks();
	}

	public void ModifyAllGemsByModifier(int ownerPlayerIndex, GemModifier sourceModifier, GemModifier modifier, object param1, object param2, AbilityState abilityState)
	{
		ModifyCells(ownerPlayerIndex, FindCells(delegate (PZGameBlock b) { return b.gemModifier == sourceModifier; }), modifier, param1, param2, abilityState, GemType.None);
		PZGame.Instance.WaitAndDropBlocks();
	}

	public void ModifyGemsInRow(int ownerPlayerIndex, int row, GemModifier modifier, object param1, object param2, AbilityState abilityState)
	{
		ModifyGemsInRows(ownerPlayerIndex, row, 1, modifier, param1, param2, abilityState);
	}

	/// <summary>
	/// Gives the gems of numRows rows from startRow down the modifier.
	/// </summary>
	public void ModifyGemsInRows(int ownerPlayerIndex, int startRow, int numRows, GemModifier modifier, object param1, object param2, AbilityState abilityState)
	{
		List<PZGameGridCell> cells = new List<PZGameGridCell>();
		for (int row = startRow; row < startRow + numRows; row++)
		{
			for (int column = 0; column < gridWidth; column++)
			{
				AddLiveCell(cells, GetGridCell(column, row));
			}
		}
		ModifyCells(ownerPlayerIndex, cells, modifier, param1, param2, abilityState, GemType.None);
		PZGame.Instance.WaitAndDropBlocks();
	}

	public void ModifyGemsInColumn(int ownerPlayerIndex, int column, GemModifier modifier, object param1, object param2, AbilityState abilityState)
	{
		List<PZGameGridCell> cells = new List<PZGameGridCell>();
		for (int row = 0; row < gridHeight; row++)
		{
			AddLiveCell(cells, GetGridCell(column, row));
		}
		ModifyCells(ownerPlayerIndex, cells, modifier, param1, param2, abilityState, GemType.None);
		PZGame.Instance.WaitAndDropBlocks();
	}

	/// <summary>
	/// ownerPlayerIndex takes count random gems of gemType (None: any) that belong to the other side.
	/// </summary>
	public void StealRandomGems(int ownerPlayerIndex, int count, GemType gemType, ScriptTriggerType triggerType)
	{
		StealCells(ownerPlayerIndex, PickRandomCells(FindCells(delegate (PZGameBlock b) { return IsStealable(b, ownerPlayerIndex) && (gemType == GemType.None || b.gemType == gemType); }), count));
		FinishEffect(triggerType);
	}

	/// <summary>
	/// ownerPlayerIndex takes count random gems carrying modifier that belong to the other side.
	/// </summary>
	public void StealRandomGems(int ownerPlayerIndex, int count, GemModifier modifier, ScriptTriggerType triggerType)
	{
		StealCells(ownerPlayerIndex, PickRandomCells(FindCells(delegate (PZGameBlock b) { return IsStealable(b, ownerPlayerIndex) && b.gemModifier == modifier; }), count));
		FinishEffect(triggerType);
	}

	private static bool IsStealable(PZGameBlock block, int ownerPlayerIndex)
	{
		return block.HasOwnership() && block.ownerPlayerIndex != ownerPlayerIndex;
	}

	private void StealCells(int ownerPlayerIndex, List<PZGameGridCell> cells)
	{
		foreach (PZGameGridCell cell in cells)
		{
			cell.block.SetGemOwner(ownerPlayerIndex);
		}
	}

	private void ModifyCells(int ownerPlayerIndex, List<PZGameGridCell> cells, GemModifier modifier, object param1, object param2, AbilityState abilityState, GemType newGemType)
	{
		foreach (PZGameGridCell cell in cells)
		{
			if (!IsLive(cell))
			{
				continue;
			}
			if (newGemType != GemType.None && cell.block.gemType != newGemType)
			{
				cell.block.ChangeGemType(newGemType);
			}
			if (!SetGemModifier(ownerPlayerIndex, cell, modifier, param1, param2, abilityState))
			{
				Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(cell, PZGameBlock.DestroyType.Ability);
			}
		}
	}

	private void RecolourCells(List<PZGameGridCell> cells, GemType toColor)
	{
		foreach (PZGameGridCell cell in cells)
		{
			if (!IsLive(cell))
			{
				continue;
			}
			GemType newType = toColor != GemType.None ? toColor : PZGame.GetRandomGemType(cell.block.gemType);
			cell.block.ChangeGemType(newType);
			Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(cell, PZGameBlock.DestroyType.Ability);
		}
	}

	private List<PZGameGridCell> FindRecolourCandidates(GemType fromColor, GemType toColor, int ownerPlayerIndex)
	{
		return FindCells(delegate (PZGameBlock b)
		{
			if (b.gemType == toColor || (fromColor == GemType.None ? b.gemType == GemType.Rainbow : b.gemType != fromColor))
			{
				return false;
			}
			return ownerPlayerIndex < 0 || b.gemModifier == GemModifier.None || b.ownerPlayerIndex != ownerPlayerIndex;
		});
	}

	/// <summary>
	/// The ability's gems go as one match: added to the turn's matches, shown (damage and meter fills)
	/// and destroyed one after another.
	/// </summary>
	private void DestroyCellsAsMatch(List<PZGameGridCell> cells, PZGameBlock.DestroyType destroyType)
	{
		if (cells.Count == 0)
		{
			return;
		}

		GemMatch match = new GemMatch(false);
		foreach (PZGameGridCell cell in cells)
		{
			match.Add(cell);
		}
		WPGame.Instance.MatchList.Add(match);
		Singleton<BattleHudController>.Instance.TriggerMatchEffect(match, false, destroyType);
		for (int i = 0; i < match.matches.Count; i++)
		{
			PZGameBlock block = match.matches[i].block;
			if (block != null)
			{
				PZGame.Instance.DestroyBlock(block, match, null, destroyType, i * ABILITY_DESTROY_INTERVAL, 0f, false, i, false);
			}
		}
	}

	/// <summary>
	/// Ends an ability's board effect: the board settles and resolves what the effect left, except for a
	/// trap or countdown script, which runs inside a resolution already.
	/// </summary>
	private static void FinishEffect(ScriptTriggerType triggerType)
	{
		if (AbilityTriggerScript.ShouldChangeGameState(triggerType))
		{
			PZGame.Instance.WaitAndDropBlocks();
		}
	}

	private List<PZGameGridCell> FindCells(Predicate<PZGameBlock> filter)
	{
		List<PZGameGridCell> cells = new List<PZGameGridCell>();
		foreach (PZGameGridCell cell in GetGridCells())
		{
			if (IsLive(cell) && filter(cell.block))
			{
				cells.Add(cell);
			}
		}
		return cells;
	}

	/// <summary>
	/// Up to count cells drawn at random without repeats.
	/// </summary>
	private static List<PZGameGridCell> PickRandomCells(List<PZGameGridCell> candidates, int count)
	{
		List<PZGameGridCell> pool = new List<PZGameGridCell>(candidates);
		List<PZGameGridCell> picked = new List<PZGameGridCell>();
		while (picked.Count < count && pool.Count > 0)
		{
			int index = LORNETIARandom.GetRandomIndex(pool.Count);
			picked.Add(pool[index]);
			pool.RemoveAt(index);
		}
		return picked;
	}

	private static void AddLiveCell(List<PZGameGridCell> cells, PZGameGridCell cell)
	{
		if (IsLive(cell) && !cells.Contains(cell))
		{
			cells.Add(cell);
		}
	}

	private PZGameBlock FindExpiredCountdownGem(int playerIndex)
	{
		foreach (PZGameBlock block in GetModifiedGems(GemModifier.Countdown))
		{
			if (block.GetRawCounterCount() <= 0 && (block.ownerPlayerIndex < 0 || block.ownerPlayerIndex == playerIndex))
			{
				return block;
			}
		}
		return null;
	}

	private static int ParseInt(string text)
	{
		int value;
		return int.TryParse(text, out value) ? value : 0;
	}

	private static GemType ParseGemType(string text)
	{
		GemType gemType;
		if (!string.IsNullOrEmpty(text) && Enum.TryParse(text, true, out gemType))
		{
			return gemType;
		}
		return GemType.None;
	}

	#endregion
}
