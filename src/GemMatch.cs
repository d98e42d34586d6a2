using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cells destroyed together: a line (or joined lines) of matching gems the board found, a swap the AI may
/// play (with the two cells it swaps), or cells an ability picked. Each gem's colour, modifier, owner and
/// multiplier are copied when its cell is added, so damage, healing and meter fills can still be worked
/// out once the blocks are gone. Index i of the gem accessors is the i-th added cell.
/// </summary>
public class GemMatch
{
	/// <summary>
	/// What a gem was when its cell joined the match.
	/// </summary>
	public class GemInfo
	{
		public PZGameBlock block;
		public GemType gemType;
		public GemModifier gemModifier;
		public GemModifierData gemModifierData;
		public object param1;
		public object param2;
		public AbilityState abilityState;
		public int ownerPlayerIndex;
		public int multiplier;
		public int instanceID;
	}

	// AI weights, on the same scale as damage so a match's rating compares with an ability's.
	private const float PIN_GEM_VALUE = 100f;
	private const float FILL_VALUE = 5f;
	private const float LOOT_VALUE = 10f;
	private const float FOUR_MATCH_VALUE = 50f;
	private const float FIVE_MATCH_VALUE = 150f;

	/// <summary>
	/// The cells, in the order they were added.
	/// </summary>
	public List<PZGameGridCell> matches = new List<PZGameGridCell>();

	/// <summary>
	/// One copy per cell in matches.
	/// </summary>
	public List<GemInfo> gems = new List<GemInfo>();

	/// <summary>
	/// The blocks the AI rating expects this move to destroy, cascades included.
	/// </summary>
	public List<PZGameBlock> destroyedGems = new List<PZGameBlock>();

	/// <summary>
	/// How many cells the match had when found; cells added later (line clears) come after them.
	/// </summary>
	public int origMatchCount;

	/// <summary>
	/// The cascade round the match was destroyed in; 0 for the matches a swap makes directly.
	/// </summary>
	public int cascadeLevel;

	private bool m_IsPotentialMatch;

	/// <summary>
	/// isPotentialMatch marks a swap not yet played: its SwappedGridCells are the move, and its gems are
	/// copied as they would stand after the swap.
	/// </summary>
	public GemMatch(bool isPotentialMatch)
	{
		m_IsPotentialMatch = isPotentialMatch;
		SwappedGridCells = new PZGameGridCell[2];
	}

	/// <summary>
	/// The two cells the move swaps (null for matches no swap made).
	/// </summary>
	public PZGameGridCell[] SwappedGridCells { get; private set; }

	/// <summary>
	/// The rating from the last CacheAIPriority; higher is a better move for the AI.
	/// </summary>
	public int CachedAIPriority { get; private set; }

	public void SetSwappedGridCell(int index, PZGameGridCell gridCell)
	{
		SwappedGridCells[index] = gridCell;
	}

	/// <summary>
	/// Adds the cell and a copy of its gem; each cell counts once.
	/// </summary>
	public void Add(PZGameGridCell gridCell)
	{
		if (gridCell == null || matches.Contains(gridCell))
		{
			return;
		}

		GemInfo info = new GemInfo();
		PZGameBlock block = gridCell.block;
		info.block = block;
		info.ownerPlayerIndex = -1;
		info.multiplier = 1;
		if (block != null)
		{
			info.gemType = block.gemType;
			info.gemModifier = block.gemModifier;
			info.gemModifierData = block.GetGemModifierData();
			info.param1 = block.gemModifierParam1;
			info.param2 = block.gemModifierParam2;
			info.abilityState = block.gemModifierAbilityState;
			info.ownerPlayerIndex = block.ownerPlayerIndex;
			info.instanceID = block.GetInstanceID();
			if (WPGame.Instance.CurrentPlayer != null)
			{
				info.multiplier = block.GetMultiplier();
			}
		}

		matches.Add(gridCell);
		gems.Add(info);
		origMatchCount++;
	}

	public GemType GetGemType(int index)
	{
		return gems[index].gemType;
	}

	public int GetMultiplier(int index)
	{
		return gems[index].multiplier;
	}

	public int GetBlockInstanceID(int index)
	{
		return gems[index].instanceID;
	}

	/// <summary>
	/// The gem's modifier as it works on targetPlayerIndex (None when it works only on the other side); a
	/// negative index gives the modifier whoever it works on.
	/// </summary>
	public GemModifier GetGemModifier(int index, int targetPlayerIndex)
	{
		GemInfo info = gems[index];
		if (targetPlayerIndex < 0 || info.gemModifierData == null || info.gemModifierData.AffectsPlayer(targetPlayerIndex, info.ownerPlayerIndex))
		{
			return info.gemModifier;
		}
		return GemModifier.None;
	}

	public GemModifier GetGemModifier(int index, PlayerType targetPlayer)
	{
		return GetGemModifier(index, targetPlayer.IntValue);
	}

	public object GetGemModifierParam1(int index, int targetPlayerIndex)
	{
		return GetGemModifier(index, targetPlayerIndex) != GemModifier.None ? gems[index].param1 : null;
	}

	public object GetGemModifierParam2(int index, int targetPlayerIndex)
	{
		return GetGemModifier(index, targetPlayerIndex) != GemModifier.None ? gems[index].param2 : null;
	}

	public AbilityState GetGemModifierAbilityState(int index, int targetPlayerIndex)
	{
		return GetGemModifier(index, targetPlayerIndex) != GemModifier.None ? gems[index].abilityState : null;
	}

	/// <summary>
	/// The distinct gem colours, in the order they first appear.
	/// </summary>
	public List<GemType> GetUniqueGemTypes()
	{
		List<GemType> types = new List<GemType>();
		for (int i = 0; i < gems.Count; i++)
		{
			if (!types.Contains(gems[i].gemType))
			{
				types.Add(gems[i].gemType);
			}
		}
		return types;
	}

	/// <summary>
	/// The indices of the gems that count as gemType: those sharing a colour bit with it, so a rainbow gem
	/// counts for every colour. Asking for Rainbow gives the rainbow gems only.
	/// </summary>
	public List<int> GetGemIndices(GemType gemType)
	{
		List<int> indices = new List<int>();
		for (int i = 0; i < gems.Count; i++)
		{
			if (IsGemOfType(i, gemType))
			{
				indices.Add(i);
			}
		}
		return indices;
	}

	public bool ContainsGemType(GemType gemType)
	{
		for (int i = 0; i < gems.Count; i++)
		{
			if (gems[i].gemType == gemType)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts the gems of a colour (None: any colour) with a modifier as it works on targetPlayerIndex
	/// (None: any modifier or none).
	/// </summary>
	public int GetGemCount(GemType gemType, GemModifier gemModifier, int targetPlayerIndex)
	{
		int count = 0;
		for (int i = 0; i < gems.Count; i++)
		{
			if (gemType != GemType.None && !IsGemOfType(i, gemType))
			{
				continue;
			}
			if (gemModifier != GemModifier.None && GetGemModifier(i, targetPlayerIndex) != gemModifier)
			{
				continue;
			}
			count++;
		}
		return count;
	}

	/// <summary>
	/// The damage the player deals by destroying every gem of the match.
	/// </summary>
	public int CalculateDamage(PlayerState player)
	{
		int damage = 0;
		for (int i = 0; i < gems.Count; i++)
		{
			damage += PZGameBlock.CalculateDamage(player, this, i);
		}
		return damage;
	}

	/// <summary>
	/// The charge the current player's moves of gemType get from the match.
	/// </summary>
	public int CalcAbilityFillAmount(GemType gemType)
	{
		int amount = 0;
		List<int> indices = GetGemIndices(gemType);
		for (int i = 0; i < indices.Count; i++)
		{
			amount += CalcAbilityFillAmount(indices[i], gemType);
		}
		return amount;
	}

	/// <summary>
	/// The charge one gem gives moves of gemType: its multiplier, or 0 when it is not of that colour or its
	/// modifier (as it works on the current player) keeps it from charging.
	/// </summary>
	public int CalcAbilityFillAmount(int index, GemType gemType)
	{
		if (gemType == GemType.None || gemType == GemType.Rainbow || !IsGemOfType(index, gemType))
		{
			return 0;
		}

		PlayerState player = WPGame.Instance.CurrentPlayer;
		GemModifier modifier = GetGemModifier(index, player != null ? player.Type.IntValue : -1);
		if (!PZGameBlock.CanChargeAbility(modifier, null))
		{
			return 0;
		}
		return gems[index].multiplier;
	}

	/// <summary>
	/// How many notches the match moves the pin meter towards pinning targetPlayerIndex: one per gem times
	/// its multiplier, scaled like the meter itself when the target has no health left.
	/// </summary>
	public int CalcPinMeterNotchMovementCount(int targetPlayerIndex)
	{
		int count = 0;
		for (int i = 0; i < gems.Count; i++)
		{
			if (PZGameBlock.CanBreakPin(gems[i].gemModifier))
			{
				count += gems[i].multiplier;
			}
		}

		PlayerState target = (targetPlayerIndex >= 0 && targetPlayerIndex < WPGame.Instance.Players.Length) ? WPGame.Instance.Players[targetPlayerIndex] : null;
		if (target != null && target.HP == 0)
		{
			count *= MiscParams.PinBarMovementMultiplierNoHealth;
		}
		return count;
	}

	/// <summary>
	/// Rates the match for the current player and keeps the rating in CachedAIPriority. simulateSwap plays
	/// a potential match's swap on the board while rating and undoes it after; lookaheadLevel rounds of
	/// cascades are estimated; blocks in ignoredBlocks count as already gone.
	/// </summary>
	public void CacheAIPriority(bool simulateSwap, int lookaheadLevel, bool pinned, bool inSubmission, List<PZGameBlock> ignoredBlocks = null)
	{
		CacheAIPriority(WPGame.Instance.CurrentPlayer, simulateSwap, lookaheadLevel, pinned, inSubmission, ignoredBlocks);
	}

	/// <summary>
	/// As above for a given player: damage dealt, plus pin or submission gems broken while pinned or in
	/// submission, otherwise meter charge and loot, plus a bonus for four and five gem matches and the
	/// estimated cascades.
	/// </summary>
	internal void CacheAIPriority(PlayerState player, bool simulateSwap, int lookaheadLevel, bool pinned, bool inSubmission, List<PZGameBlock> ignoredBlocks)
	{
		PZGameBoard board = PZGameBoard.Instance;
		bool swapped = false;
		if (simulateSwap && m_IsPotentialMatch && board != null && SwappedGridCells[0] != null && SwappedGridCells[1] != null)
		{
			board.SwapBlocks(SwappedGridCells[0].gridColumn, SwappedGridCells[0].gridRow, SwappedGridCells[1].gridColumn, SwappedGridCells[1].gridRow);
			swapped = true;
		}

		destroyedGems.Clear();
		float score = 0f;
		int playerIndex = player != null ? player.Type.IntValue : -1;
		for (int i = 0; i < gems.Count; i++)
		{
			GemInfo info = gems[i];
			if (info.block != null)
			{
				destroyedGems.Add(info.block);
			}
			if (player == null)
			{
				continue;
			}

			score += PZGameBlock.CalculateDamage(player, this, i);

			GemModifier modifier = GetGemModifier(i, playerIndex);
			bool pinColour = PZGameBlock.DoBlockColorsMatch(info.gemType, player.pinnedGemType, PZGameBlock.BlockColorMatchType.MatchAny);
			if (pinned)
			{
				if (pinColour && PZGameBlock.CanBreakPin(modifier))
				{
					score += PIN_GEM_VALUE * info.multiplier;
				}
			}
			else if (inSubmission)
			{
				if (pinColour && PZGameBlock.CanBreakSubmission(modifier))
				{
					score += PIN_GEM_VALUE;
				}
			}
			else
			{
				score += CalcAbilityFillAmount(i, info.gemType) * FILL_VALUE;
				if (info.gemType == GemType.Loot)
				{
					score += LOOT_VALUE * info.multiplier;
				}
			}
		}

		if (origMatchCount >= 5)
		{
			score += FIVE_MATCH_VALUE;
		}
		else if (origMatchCount == 4)
		{
			score += FOUR_MATCH_VALUE;
		}

		if (lookaheadLevel > 0 && board != null && player != null)
		{
			score += board.EstimateCascadeValue(player, matches, ignoredBlocks, lookaheadLevel, destroyedGems);
		}

		if (swapped)
		{
			board.SwapBlocks(SwappedGridCells[0].gridColumn, SwappedGridCells[0].gridRow, SwappedGridCells[1].gridColumn, SwappedGridCells[1].gridRow);
		}

		CachedAIPriority = Mathf.RoundToInt(score);
	}

	/// <summary>
	/// What block's modifier is worth to player (negative when it works against them). param1 and param2,
	/// when both are ints, value the modifier at those parameters instead of the gem's counter.
	/// </summary>
	public int CalcGemModifierPriority(PlayerState player, PZGameBlock block, object param1, object param2, bool pinned, bool inSubmission)
	{
		if (player == null || block == null)
		{
			return 0;
		}

		int playerIndex = player.Type.IntValue;
		GemModifier modifier = block.GetGemModifier(playerIndex);
		if (modifier == GemModifier.None)
		{
			return 0;
		}

		int amount = block.Counter;
		if (param1 is int && param2 is int)
		{
			float levelGrowth = (block.gemModifierAbilityState != null && block.gemModifierAbilityState.Item != null) ? block.gemModifierAbilityState.Item.LevelGrowth : 0f;
			amount = (int)((int)param1 + ((int)param2 - (int)param1) * levelGrowth);
		}

		bool owned = block.ownerPlayerIndex < 0 || block.ownerPlayerIndex == playerIndex;
		float gemValue = PZGameBlock.CalculateDamage(player, block.gemType, 1);
		float value = 0f;
		switch (modifier)
		{
			case GemModifier.Multiplier:
				value = (amount - 1) * gemValue;
				break;
			case GemModifier.Heal:
			case GemModifier.HealthSteal:
			case GemModifier.Charge:
				value = amount;
				break;
			case GemModifier.Strike:
			case GemModifier.Block:
				value = owned ? amount : -amount;
				break;
			case GemModifier.Countdown:
			case GemModifier.Trap:
				value = owned ? gemValue : -gemValue;
				break;
			case GemModifier.Directional_Horizontal:
			case GemModifier.Directional_Vertical:
			case GemModifier.Directional_Cross:
			case GemModifier.Directional_X:
			case GemModifier.Blast:
				value = 2f * gemValue;
				break;
			case GemModifier.Immobile:
				value = -0.5f * gemValue;
				break;
			case GemModifier.Reinforced:
			case GemModifier.Silenced:
			case GemModifier.Injured:
				value = -gemValue;
				break;
			case GemModifier.Submission:
				value = inSubmission ? PIN_GEM_VALUE : -gemValue;
				break;
		}

		// While pinned only what helps break the pin matters, so other modifiers count for half.
		if (pinned && !PZGameBlock.DoBlockColorsMatch(block.gemType, player.pinnedGemType, PZGameBlock.BlockColorMatchType.MatchAny))
		{
			value *= 0.5f;
		}
		return Mathf.RoundToInt(value);
	}

	private bool IsGemOfType(int index, GemType gemType)
	{
		GemType gt = gems[index].gemType;
		if (gemType == GemType.Rainbow)
		{
			return gt == GemType.Rainbow;
		}
		return gt == gemType || PZGameBlock.DoBlockColorsMatch(gt, gemType, PZGameBlock.BlockColorMatchType.MatchAny);
	}
}
