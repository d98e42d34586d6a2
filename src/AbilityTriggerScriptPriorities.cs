/*
 * Turns each ability effect into one integer score that the AI can rank, one static scorer per
 * effect type, most of them reading the effect's settings from a string-keyed dictionary. Many
 * scorers try the effect on the live board: they save a block, set a modifier or colour on it,
 * score it through GemMatch, and restore it, so the board must end exactly as it started.
 * Candidate columns, rows, cells or areas are collected as SortItems, sorted highest first by
 * CompareSortItems, and the top few scores are summed. Several scorers also add the cached
 * priority of the first possible match on the board. The constants set fixed tiers that lift some
 * effects far above ordinary board scores.
 */
using System.Collections.Generic;
using UnityEngine;

public class AbilityTriggerScriptPriorities
{
	/// <summary>
	/// Lowest fixed tier, 10,000,000. Many scorers add a small amount on top of it, so effects in
	/// the same tier are ordered by that amount.
	/// </summary>
	public const int BASE_PRIORITY = 10000000;
	/// <summary>
	/// Pin tier, 30,000,000. It sits above the submission tier, and the bleed scorer adds one more
	/// base step to reach 40,000,000.
	/// </summary>
	public const int PIN_PRIORITY = 30000000;
	/// <summary>
	/// Submission tier, 20,000,000, between the base tier and the pin tier.
	/// </summary>
	public const int SUBMISSION_PRIORITY = 20000000;

	/// <summary>
	/// One candidate for ranking. priority is the sort key, and param records which column, row,
	/// cell or area position produced it.
	/// </summary>
	private class SortItem
	{
		public int priority;
		public object param;
	}

    /// <summary>
    /// Orders scores from high to low. For 5 against 3 it returns -1, so 5 sorts first and the
    /// summing loops that follow take the highest scores. List.Sort is not stable, so candidates
    /// with equal priority may come out in any order.
    /// </summary>
    private static int CompareSortItems(SortItem i1, SortItem i2)
    {
        int v1 = i1.priority;
        int v2 = i2.priority;
        if (v1 > v2)
        {
            return -1;
        }
        else if (v1 < v2)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

	/// <summary>
	/// Returns 0 once the opponent's HP is at or below zero. Otherwise it returns PIN_PRIORITY +
	/// 10,000,000 = 40,000,000, the highest fixed score in this class.
	/// </summary>
	public static int CalcPriorityForChanceToCauseBleed(Dictionary<string, object> values)
	{
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		if (opponent.HP <= 0)
			return 0;
		return PIN_PRIORITY + 10000000;
	}
	
	/// <summary>
	/// Scores destroying the best val1 columns. Each column is scored as one match, and the top
	/// val1 column scores are added up.
	/// </summary>
	public static int CalcPriorityForChooseColumnAndDestroy(Dictionary<string, object> values)
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		// The count is read from val1 only when both TriggerMinVal1 and TriggerMaxVal1 hold boxed
		// ints; otherwise it falls back to 1. A missing key throws, and a null value throws when
		// GetType is called on it.
		int val1=((values["TriggerMinVal1"].GetType()!=typeof(int)) || (values["TriggerMaxVal1"].GetType()!=typeof(int)))? 1 : (int)values["val1"];
		// With DevTrainer_Active the count goes through BoostController. This path needs
		// AbilityState and Secondly in the dictionary, and AbilityState must be a non-null
		// AbilityState.
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		// Builds one GemMatch per column from every occupied cell, top to bottom. Empty cells and
		// cells without a block are left out.
		for (int i=0; i<board.gridWidth; i++) {
			GemMatch match = new GemMatch(false);
			for (int j=0; j<board.gridHeight; j++) {
				PZGameGridCell gc = board.GetGridCell(i, j);
				if (gc != null && gc.block != null) {
					match.Add(gc);
				}
			}
			// The column is scored with the current player's lookahead level and the player's
			// pinned and submission flags. The result is read back through CachedAIPriority.
			match.CacheAIPriority(false, player.GetAILookaheadLevel(), player.pinned, player.inSubmission);
			var item = new SortItem ();
			item.priority = match.CachedAIPriority;
			item.param = i;
			sortedIndices.Add (item);
		}
		// After the descending sort, index 0 holds the highest column score.
		sortedIndices.Sort (CompareSortItems);

		// Adds up the first val1 scores. With column scores 50, 30 and 10 and val1 = 2 the result
		// is 80. If val1 is larger than the number of columns, every column counts; if val1 is
		// zero or negative, the result is 0.
		int val = 0;
		for (int i=0; i < val1; i++) {
			if(i>=sortedIndices.Count) break;
			val+=sortedIndices[i].priority;
		}
		
		return val;
	}


	/// <summary>
	/// Scores giving a modifier to the best val1 columns. Each column is modified in full, scored
	/// cell by cell, and restored before the next column is tried.
	/// </summary>
	public static int CalcPriorityForChooseColumnAndModify(Dictionary<string, object> values)		// values: "val1"-number of column, "val2"-bool CountMatchOnly, TriggerMinVal2"- GemModifier
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		// Same rule as the destroy scorers: the count comes from val1 only when both
		// TriggerMinVal1 and TriggerMaxVal1 are boxed ints, and is 1 otherwise.
		int val1=((values["TriggerMinVal1"].GetType()!=typeof(int)) || (values["TriggerMaxVal1"].GetType()!=typeof(int)))? 1 : (int)values["val1"];
		GemModifier mod = (GemModifier)values["TriggerMinVal2"];
		object param1 = values ["TriggerMinVal3"];
		object param2 = values ["TriggerMaxVal3"];
		AbilityState mab=(values["AbilityState"] as AbilityState);
		// The line-count boost uses the modifier being applied. This path needs mab to be
		// non-null.
		if(UIManager.Instance.DevTrainer_Active)
		{
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemLineCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,mab.Item.Form.CType,mod);
		}

		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		// Three passes per column: save and modify every block, then score every block, then
		// restore every block. Because all modifying happens first, each cell is scored while the
		// whole column already carries the modifier.
		for (int i=0; i<board.gridWidth; i++) {
			// The saved states are indexed by row, so the restore pass puts each block's state
			// back in the same cell.
			PZGameBoard.SavedBlockInfo[] blocks = new PZGameBoard.SavedBlockInfo[board.gridHeight];
			for (int j=0; j < board.gridHeight; j++) {
				PZGameGridCell gc = board.GetGridCell(i, j);
				if (gc != null && gc.block != null) {
					blocks[j] = gc.block.SaveBlock();
					gc.block.SetGemModifier(mod, param1, param2, mab, player.Type.IntValue);
				}
			}
			// Sums the single-cell modifier scores of the column. Each score is the better of the
			// player's gain and the opponent's negated gain, as worked out in
			// CalcGemModifierPriority.
			int val2 = 0;
			for (int j=0; j < board.gridHeight; j++) {
				PZGameGridCell gc = board.GetGridCell(i, j);
				if (gc != null && gc.block != null) {
					val2+=CalcGemModifierPriority(player, opponent, gc, player.pinned, player.inSubmission);
				}
			}
			// The board must be restored before the next column, or later columns and the caller
			// would see modifiers that were never really applied.
			for (int j=0; j < board.gridHeight; j++) {
				PZGameGridCell gc = board.GetGridCell(i, j);
				if (gc != null && gc.block != null) {
					gc.block.RestoreBlock(blocks[j]);
				}
			}
			var item = new SortItem();
			item.priority = val2;
			item.param = i;
			sortedIndices.Add (item);
		}
		// Sorts the column totals from high to low so the summing loop takes the best ones.
		sortedIndices.Sort (CompareSortItems);

		// Adds up the top val1 column totals, stopping early when there are fewer columns than
		// val1.
		int val = 0;
		for (int i=0; i < val1; i++) {
			if(i>=sortedIndices.Count) break;
			val+=sortedIndices[i].priority;
		}

		// Adds the cached priority of the first entry of the first list from GetPossibleMatchList.
		// Every level is checked for null or empty first, and nothing is added when no possible
		// match exists.
		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		if (m != null) {
			val += m.CachedAIPriority;
		}
		
		return val;
	}


	/// <summary>
	/// Reads the gem count from val1, which must be a boxed int, and scores destroying that many of
	/// the highest-scoring gems of any kind.
	/// </summary>
	public static int CalcPriorityForChooseGemsAndDestroy(Dictionary<string, object> values)		// values: "val1"-number of gems, "val2"-bool CountMatchOnly
	{
		int val1 = (int)values ["val1"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		// false lets unmodified gems count too; the other filters keep their defaults, so any
		// modifier and any colour pass.
		return _CalcPriorityForChooseGemsAndDestroy (val1, false);
	}


	/// <summary>
	/// Reads the count and modifier settings from the dictionary and scores modifying that many
	/// gems. Unlike most scorers here, it applies no DevTrainer boost.
	/// </summary>
	public static int CalcPriorityForChooseGemsAndModify(Dictionary<string, object> values)		// values: "val1"-number of gems, "val2"-bool CounfMatchOnly, "TriggerMinVal2"-GemModifier
	{
		int val1 = (int)values ["val1"];
		// The modifier comes from TriggerMinVal2 and its two settings from TriggerMinVal3 and
		// TriggerMaxVal3; AbilityState may be null here.
		return _CalcPriorityForChooseGemsAndModify (val1, (GemModifier)values ["TriggerMinVal2"], values ["TriggerMinVal3"], values ["TriggerMaxVal3"], (values["AbilityState"] as AbilityState));
	}

	/// <summary>
	/// Scores each eligible cell on its own: it saves the block, gives it the modifier, scores it,
	/// and restores it at once. The top count scores are then summed, and the first possible
	/// match's priority is added.
	/// </summary>
	public static int _CalcPriorityForChooseGemsAndModify(int count, GemModifier gemModifier, object gemModifierParam1, object gemModifierParam2, AbilityState gemModifierAbilityState, bool specifiedColorOnly=false, GemType specifiedColor=GemType.None)
	{
		List<GemMatch> matches = new List<GemMatch>();
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		for (int i=0; i<board.gridWidth; i++) {
			for(int j=0;j<board.gridHeight;j++)
			{
				var gc = board.GetGridCell(i, j);
				if(gc!=null && gc.block!=null)
				{
					// With specifiedColorOnly false every occupied cell is a candidate; otherwise
					// only blocks of specifiedColor are.
					if(!specifiedColorOnly || gc.block.gemType==specifiedColor)
					{
						// Save, modify, score and restore happen one cell at a time, so each cell
						// is scored with its neighbours unchanged.
						var block=gc.block.SaveBlock();
						gc.block.SetGemModifier(gemModifier,gemModifierParam1,gemModifierParam2,gemModifierAbilityState,player.Type.IntValue);
						var item = new SortItem();
						item.priority = CalcGemModifierPriority (player, opponent, gc, player.pinned, player.inSubmission);
						gc.block.RestoreBlock(block);
						item.param = gc;
						sortedIndices.Add (item);
					}
				}
			}
		}
		// Sorts cell scores from high to low.
		sortedIndices.Sort (CompareSortItems);

		// For example, cell scores 40, 25 and 10 with count = 2 give 65 before the possible-match
		// bonus.
		int val = 0;
		for (int i=0; i<count; i++)
		{
			if(i>=sortedIndices.Count) break;
			val+=sortedIndices[i].priority;
		}
		
		// Adds the cached priority of the first possible match, when there is one, in the same way
		// as the column and row modifier scorers.
		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		if (m != null) {
			val += m.CachedAIPriority;
		}
		
		return val;
	}

	/// <summary>
	/// Scores one block that already carries a trial modifier. The block is turned into a one-cell
	/// match and scored for the player and, when the player is free, for the opponent as well.
	/// </summary>
	private static int CalcGemModifierPriority(PlayerState player, PlayerState opponent, PZGameGridCell gc, bool pinned, bool inSubmission)
	{
		GemMatch match=new GemMatch(false);
		match.Add(gc);

		// The player's own score respects the player's pinned and submission flags.
		int val1=match.CalcGemModifierPriority(player, gc.block, null,null, pinned, inSubmission);
		// int.MinValue is the fallback, so Mathf.Max returns val1 whenever the opponent side is
		// skipped.
		int val2=int.MinValue;
		// The opponent side is only considered when the player is neither pinned nor in
		// submission.
		if(!pinned && !inSubmission)
		{
			// The opponent's score is negated, so a modifier that is bad for the opponent counts
			// as good here. With a player score of 100 and an opponent score of -300, val2 is 300.
			val2=-match.CalcGemModifierPriority(opponent, gc.block, null,null, false, false);
		}

		// With the example above the result is 300, the larger of 100 and 300.
		return Mathf.Max (val1, val2);
	}



	/// <summary>
	/// Scores recolouring the best val1 gems to the colour in TriggerMinVal2. The count can be
	/// raised by the mod-gem-count boost.
	/// </summary>
	public static int CalcPriorityForChooseGemsAndSwapColor(Dictionary<string, object> values)		// values: "val1"-number of gems, "val2"-bool CounfMatchOnly, "TriggerMinVal1"-GemType
	{
		int val1 = (int)values ["val1"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		// No colour filter is passed, so any occupied cell can be chosen.
		return _CalcPriorityForChooseGemsAndSwapColor (val1, (GemType)values ["TriggerMinVal2"]);
	}


	/// <summary>
	/// Recolours each eligible cell in turn, scores it as a one-cell match, restores it, and sums
	/// the top count scores.
	/// </summary>
	public static int _CalcPriorityForChooseGemsAndSwapColor(int count, GemType gemType, bool specifiedColorOnly=false, GemType specifiedColor=GemType.None)
	{
		List<GemMatch> matches = new List<GemMatch>();
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		for (int i=0; i<board.gridWidth; i++) {
			for(int j=0;j<board.gridHeight;j++)
			{
				var gc = board.GetGridCell(i, j);
				if(gc!=null && gc.block!=null)
				{
					if(!specifiedColorOnly || gc.block.gemType==specifiedColor)
					{
						// The cell is restored before its priority is read. This relies on the
						// value cached by CacheAIPriority while the block held the new colour.
						var block=gc.block.SaveBlock();
						gc.block.gemType=gemType;
						var match=new GemMatch(false);
						match.Add(gc);
						match.CacheAIPriority (false, player.GetAILookaheadLevel (), player.pinned, player.inSubmission);
						gc.block.RestoreBlock(block);
						
						var item = new SortItem();
						item.priority = match.CachedAIPriority;
						item.param = gc;
						sortedIndices.Add (item);
					}
				}
			}
		}
		// Sorts cell scores from high to low; as with the other cell scorers, a count of zero or
		// less gives 0.
		sortedIndices.Sort (CompareSortItems);
		
		int val = 0;
		for (int i=0; i<count; i++)
		{
			if(i>=sortedIndices.Count) break;
			val+=sortedIndices[i].priority;
		}
		
		return val;
	}

	/// <summary>
	/// Scores destroying val1 gems, choosing only among blocks that already carry a modifier.
	/// </summary>
	public static int CalcPriorityForChooseModifiedGemAndDestroy(Dictionary<string, object> values)
	{
		int val1 = (int)values ["val1"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		return _CalcPriorityForChooseGemsAndDestroy (val1, true);
	}

	/// <summary>
	/// Scores destroying count gems chosen best-first. Up to three filters narrow the candidates,
	/// each cell is scored as a one-cell match, and the top count scores are summed.
	/// </summary>
	private static int _CalcPriorityForChooseGemsAndDestroy(int count, bool modifiedGemsOnly, GemModifier modifier=GemModifier.None, bool specifiedColorOnly=false, GemType specifiedColor=GemType.None)
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		for (int i=0; i<board.gridWidth; i++) {
			for(int j=0;j<board.gridHeight;j++)
			{
				var gc = board.GetGridCell(i, j);
				if(gc!=null && gc.block!=null)
				{
					// When modifiedGemsOnly is true, blocks whose gemModifier is None are skipped.
					if(!modifiedGemsOnly || gc.block.gemModifier!=GemModifier.None)
					{
						// A modifier of None accepts blocks with any modifier; any other value
						// accepts only blocks with exactly that modifier.
						if(modifier==GemModifier.None || gc.block.gemModifier==modifier)
						{
							if(!specifiedColorOnly || gc.block.gemType==specifiedColor)
							{
					                   // Each cell is scored alone, so the sum does not reflect
					                   // any interaction between the destroyed gems.
					                   var match=new GemMatch(false);
					                   match.Add(gc);
					                   match.CacheAIPriority (false, player.GetAILookaheadLevel (), player.pinned, player.inSubmission);
					                   var item = new SortItem();
					                   item.priority = match.CachedAIPriority;
					                   item.param = gc;
					                   sortedIndices.Add (item);
							}
						}
					}
				}
			}
		}
		// Sorts from high to low so the loop below sums the best count cells.
		sortedIndices.Sort (CompareSortItems);
		
		int val = 0;
		for (int i=0; i<count; i++)
		{
			if(i>=sortedIndices.Count) break;
			val+=sortedIndices[i].priority;
		}
		
		return val;
	}

	/// <summary>
	/// Scores destroying the best val1 rows. It mirrors the column version with the axes swapped:
	/// rows run over gridHeight and cells over gridWidth.
	/// </summary>
	public static int CalcPriorityForChooseRowAndDestroy(Dictionary<string, object> values)
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		int val1=((values["TriggerMinVal1"].GetType()!=typeof(int)) || (values["TriggerMaxVal1"].GetType()!=typeof(int)))? 1 : (int)values["val1"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		// Each row is gathered into one match and scored once.
		for (int i=0; i<board.gridHeight; i++) {
			var match=new GemMatch(false);

			var blocks=new List<PZGameBlock>();
			for(int j=0;j<board.gridWidth;j++)
			{
				// GetGridCell takes the column first, so (j, i) walks across row i.
				var gc = board.GetGridCell(j, i);
				if(gc!=null && gc.block!=null)
				{
					match.Add(gc);
				}
			}
			
			match.CacheAIPriority (false, player.GetAILookaheadLevel (), player.pinned, player.inSubmission, blocks);
			var item=new SortItem();
			item.priority = match.CachedAIPriority;
			item.param=i;
			sortedIndices.Add(item);
		}
		// Sorts row scores from high to low; the top val1 scores are then summed.
		sortedIndices.Sort (CompareSortItems);

		int val=0;
		for (int i=0; i<val1; i++)
		{
			if(i>=sortedIndices.Count) break;
			val+=sortedIndices[i].priority;
		}
		
		return val;
	}

	/// <summary>
	/// Scores giving a modifier to the best val1 rows. It follows the column version: modify the
	/// whole row, score each cell, restore, then add the first possible match's priority.
	/// </summary>
	public static int CalcPriorityForChooseRowAndModify(Dictionary<string, object> values)		// values: "val1"-number of rows, "TriggerMinVal2"-GemModifier
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		int val1=((values["TriggerMinVal1"].GetType()!=typeof(int)) || (values["TriggerMaxVal1"].GetType()!=typeof(int)))? 1 : (int)values["val1"];
		GemModifier mod = (GemModifier)values["TriggerMinVal2"];
		object param1 = values["TriggerMinVal3"];
		object param2 = values["TriggerMaxVal3"];
		AbilityState mab=(values["AbilityState"] as AbilityState);
		if(UIManager.Instance.DevTrainer_Active)
		{
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemLineCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,mab.Item.Form.CType,mod);
		}

		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		// Three passes per row, save-and-modify, score, and restore, so every cell in the row is
		// scored with the modifier already on its neighbours.
		for (int i=0; i<board.gridHeight; i++) {
			// The saved states are indexed by column within the row.
			PZGameBoard.SavedBlockInfo[] blocks = new PZGameBoard.SavedBlockInfo[board.gridWidth];
			for (int j=0; j < board.gridWidth; j++) {
				PZGameGridCell gc = board.GetGridCell(j, i);
				if (gc != null && gc.block != null) {
					blocks[j] = gc.block.SaveBlock();
                    gc.block.SetGemModifier(mod, param1, param2, mab, player.Type.IntValue);
				}
			}
			int val2 = 0;
			for (int j=0; j < board.gridWidth; j++) {
				PZGameGridCell gc = board.GetGridCell(j, i);
				if (gc != null && gc.block != null) {
					val2+=CalcGemModifierPriority(player, opponent, gc, player.pinned, player.inSubmission);
				}
			}
			for (int j=0; j < board.gridWidth; j++) {
				PZGameGridCell gc = board.GetGridCell(j, i);
				if (gc != null && gc.block != null) {
					gc.block.RestoreBlock(blocks[j]);
				}
			}
			var item = new SortItem();
			item.priority = val2;
			item.param = i;
			sortedIndices.Add (item);
		}
		// Sorts row totals from high to low; the best val1 rows are summed below.
		sortedIndices.Sort (CompareSortItems);

		int val=0;
		for (int i=0; i<val1; i++)
		{
			if(i>=sortedIndices.Count) break;
			val+=sortedIndices[i].priority;
		}

		// The possible-match bonus is added after the row totals are summed.
		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		if (m != null) {
			val += m.CachedAIPriority;
		}
		
		return val;
	}

	/// <summary>
	/// Always returns minus BASE_PRIORITY, so this effect ranks below any effect that scores zero
	/// or more.
	/// </summary>
	public static int CalcPriorityForDamageSelf(Dictionary<string, object> values)
	{
		return -10000000;		// Avoid whenever possible
	}
	
	/// <summary>
	/// Returns the raw damage from val1. The result is small next to the fixed tiers, so any tiered
	/// effect outranks it.
	/// </summary>
	public static int CalcPriorityForDealDamage(Dictionary<string, object> values)		// values: "val1"-damage 
	{
		int val1 = (int)values ["val1"];
		
		return val1;
	}


	/// <summary>
	/// Returns BASE_PRIORITY only when the current player has at least one Countdown gem, as
	/// counted by GetModifiedGemCount for that player's index; otherwise 0.
	/// </summary>
	public static int CalcPriorityForDecreaseCountdown (Dictionary<string, object> values)		//values: "val1"-penalty rate
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PZGameBoard board = PZGameBoard.Instance;
		if(board.GetModifiedGemCount(GemModifier.Countdown, player.Type.IntValue)<=0)
		{
			return 0;
		}
		return BASE_PRIORITY;
	}


	/// <summary>
	/// Scores destroying the single column given by val1, using every occupied cell in it as one
	/// match.
	/// </summary>
	public static int CalcPriorityForDestroyColumnIndex(Dictionary<string, object> values)		// values: "val1"-Which column to destroy
	{
		int index = (int)values ["val1"];
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PZGameBoard board = PZGameBoard.Instance;
		GemMatch match = new GemMatch (false);
		// Walks down the column at x = index.
		for (int i=0; i<board.gridHeight; i++) {
			PZGameGridCell gc = board.GetGridCell (index, i);
			if (gc != null && gc.block != null) {
				match.Add (gc);
			}
		}
		match.CacheAIPriority (false, player.GetAILookaheadLevel (), player.pinned, player.inSubmission);
		return match.CachedAIPriority;
	}


	/// <summary>
	/// Scores destroying val1 gems that carry the modifier in TriggerMinVal2, picking the highest
	/// scores first. No DevTrainer boost is applied here.
	/// </summary>
	public static int CalcPriorityForDestroyModifiedGems(Dictionary<string, object> values)		// values: "val1"-number of gems, "val2"-bool CountMatchOnly, TriggerMinVal2-GemModifier
	{
		int val1 = (int)values ["val1"];
		return _CalcPriorityForChooseGemsAndDestroy (val1, true, (GemModifier)values ["TriggerMinVal2"]);
	}


	/// <summary>
	/// Scores destroying val1 random gems of the colour in TriggerMinVal2, with the count
	/// optionally boosted.
	/// </summary>
	public static int CalcPriorityForDestroyNumColorGems(Dictionary<string, object> values)		// values: "val1"-number of gems, "val2"-bool CountMatchOnly, TriggerMinVal2-GemType.
	{
		int val1 = (int)values ["val1"];
		GemType gemType = (GemType)values ["TriggerMinVal2"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		return CalcPriorityForDestroyGems (val1, gemType);
	}

	/// <summary>
	/// Scores destroying gemCount gems drawn at random from the eligible cells. Unlike the
	/// best-first scorers, the drawn cells form one combined match that is scored once.
	/// </summary>
	private static int CalcPriorityForDestroyGems(int gemCount, GemType gemType)
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PZGameBoard board = PZGameBoard.Instance;

		// Collects candidate cells before any drawing, so the draw cannot choose a cell twice.
		List<PZGameGridCell> cells = new List<PZGameGridCell>();
		for (int i=0; i<board.gridWidth; i++) {
			for (int j=0; j<board.gridHeight; j++) {
				PZGameGridCell gc = board.GetGridCell(i,j);
				if (gc != null && gc.block != null) {
					// GemType.None accepts every colour. Blocks already being destroyed are left
					// out.
					if ((gemType == GemType.None) || (gc.block.gemType == gemType)) {
						if (!gc.block.isBeingDestroyed) {
							cells.Add (gc);
						}
					}
				}
			}
		}
		// With 10 eligible cells and gemCount = 3, three random cells are moved into this match.
		GemMatch match = new GemMatch (false);
		// The random selection draws only from the filtered list. A negative gemCount takes
		// every cell in the list.
		// A negative gemCount means no limit, and the loop ends when the list runs out. The pick
		// order comes from LORNETIARandom, so repeated calls on the same board can score
		// differently.
		for (int i=0; (cells.Count>0) && ((gemCount<0) || (i<gemCount)); ++i) {
			int index=LORNETIARandom.GetRandomIndex(cells.Count);
			PZGameGridCell gc=cells[index];
			cells.RemoveAt(index);
			match.Add(gc);
		}
		// The whole selection is scored once with the current player's lookahead and flags.
		match.CacheAIPriority (false, player.GetAILookaheadLevel (), player.pinned, player.inSubmission);
		return match.CachedAIPriority;
	}
	
	
	/// <summary>
	/// Scores destroying a width by height area at a random position. Only the one drawn position
	/// is scored.
	/// </summary>
	public static int CalcPriorityForDestroyRandomArea(Dictionary<string, object> values)		// values: "val1"-area's width, "val2"-area's height
	{
		PZGameBoard board = PZGameBoard.Instance;
		PlayerState player = WPGame.Instance.CurrentPlayer;
		int width = (int)values ["val1"];
		int height = (int)values ["val2"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			// Both sides of the area are boosted separately with the destroy-gem-count boost.
			width=BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.CurrentPlayer.Type,width,secondly,ab.Item.Form.CType,GemModifier.None);
			height=BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.CurrentPlayer.Type,height,secondly,ab.Item.Form.CType,GemModifier.None);

		}
		// The argument is the number of left edges that keep the area on the board. A board 8 wide
		// and an area 3 wide give 6 positions.
		int minX = LORNETIARandom.GetRandomIndex (board.gridWidth - width + 1);
		int minY = LORNETIARandom.GetRandomIndex (board.gridHeight - height + 1);
		GemMatch match = new GemMatch (false);
		// Walks the area row by row from the drawn corner.
		for (int j=0; j < height; j++) {
			int y=minY + j;
			for(int i=0;i<width;i++)
			{
				int x=minX+i;
				PZGameGridCell gc = board.GetGridCell(x, y);
				// Blocks already being destroyed are left out of the match.
				if (gc != null && gc.block != null && !gc.block.isBeingDestroyed) {
					match.Add(gc);
				}
			}
		}
		match.CacheAIPriority (false, player.GetAILookaheadLevel (), player.pinned, player.inSubmission);
		return match.CachedAIPriority;
		
	}
	
	
	
	/// <summary>
	/// Scores destroying val1 random gems of any colour; the other settings listed in the trailing
	/// comment are not read here.
	/// </summary>
	public static int CalcPriorityForDestroyRandomGems(Dictionary<string, object> values)		// values: "val1"-number of gems, "val2"-DestroyEffectType, "val3"-DestroyEffectsParams, "val4"-delay 
	{
		int val1 = (int)values ["val1"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		// GemType.None removes the colour filter in CalcPriorityForDestroyGems.
		return CalcPriorityForDestroyGems (val1, GemType.None);
	}

	/// <summary>
	/// Scores destroying the single row given by val1, with every occupied cell as one match.
	/// </summary>
	public static int CalcPriorityForDestroyRowIndex(Dictionary<string, object> values)		// values: "val1"-Which row to destroy
	{
		int index = (int)values ["val1"];
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PZGameBoard board = PZGameBoard.Instance;
		GemMatch match = new GemMatch (false);
		for (int i=0; i<board.gridWidth; i++) {
			PZGameGridCell gc = board.GetGridCell (i, index);
			if (gc != null && gc.block != null) {
				match.Add (gc);
			}
		}
		match.CacheAIPriority (false, player.GetAILookaheadLevel (), player.pinned, player.inSubmission);
		return match.CachedAIPriority;
	}
	
	/// <summary>
	/// Score is the damage per gem times the number of gems with the given modifier for the current
	/// player. With 5 damage and 4 such gems it returns 20.
	/// </summary>
	public static int CalcPriorityForDoDamageBasedOnGemCountOfMod(Dictionary<string, object> values)		// values "val1"-damage to deal, "TriggerType"-ScriptTriggerType, "TriggerMinVal2"-GemModifier
	{
		int value = (int) values ["val1"];
		ScriptTriggerType type = (ScriptTriggerType )values ["TriggerType"];
		int gemCount;
		GemModifier gemModifier = (GemModifier)values ["TriggerMinVal2"];
		
		int playerIndex=  WPGame.Instance.CurrentPlayer.Type.IntValue;
		// The count is taken for the current player's index only.
		gemCount=PZGameBoard.Instance.GetModifiedGemCount(gemModifier, playerIndex);
		int val = value * gemCount;
		return val;
	}
	
	
	/// <summary>
	/// Score is the damage per gem times the number of gems of the colour in TriggerMinVal2, as
	/// counted by GetBlockCount with MatchAll.
	/// </summary>
	public static int CalcPriorityForDoDamageBasedOnGemCountOfColor(Dictionary<string, object> values)		// values "val1"-damage to deal, "TriggerType"-ScriptTriggerType, "TriggerMinVal2"-GemColor
	{
		int value = (int) values ["val1"];
		ScriptTriggerType type = (ScriptTriggerType )values ["TriggerType"];
		int gemCount;
		GemType gemType = (GemType)values ["TriggerMinVal2"];
		// With 5 damage and 6 matching gems the result is 30.
		gemCount = PZGameBoard.Instance.GetBlockCount(gemType, PZGameBlock.BlockColorMatchType.MatchAll, true, -1);
		int val = value * gemCount;
		return val;
	}
	
	/// <summary>
	/// Scores hitting both sides as the opponent's damage minus the caster's damage. With 30 and 10
	/// it returns 20; the result goes negative when the caster takes more than the opponent.
	/// </summary>
	public static int CalcPriorityForDoDamageToBoth(Dictionary<string, object> values)		// values: "val1"-damage to both, "val2"-damage to the caster
	{
		int valOpponent = (int)values ["val1"];
		int valCaster = (int)values ["val2"];
		// The caster's HP is cast to int before the comparison. Damage equal to the remaining HP
		// also returns 0.
		if(valCaster >= (int)WPGame.Instance.CurrentPlayer.HP)
		{
			return 0;		// Avoid causing self to lose
		}
		return valOpponent - valCaster;
	}
	
	
	/// <summary>
	/// Returns PIN_PRIORITY unless the first possible match would already finish the opponent's pin
	/// meter or deal lethal damage; in either of those cases it returns 0.
	/// </summary>
	public static int CalcPriorityForGenericPin(Dictionary<string, object> values)
	{
		PZGameBoard board = PZGameBoard.Instance;
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		// With no possible match at all, the checks are skipped and the pin tier is returned.
		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		if (m != null) {
			// The pin check applies only while notches are left to pin. For example, with 2
			// notches left, a match that moves 2 or more cancels the pin score.
			if((PinMeter.Instance.GetNotchesLeftToPin(opponent.Type.IntValue)>0 && m.CalcPinMeterNotchMovementCount(opponent.Type.IntValue)>=PinMeter.Instance.GetNotchesLeftToPin(opponent.Type.IntValue))
				|| (opponent.HP>0 && m.CalculateDamage(player)>=opponent.HP))
				return 0;
		}
		// Reached when there is no possible match or when that match does neither of the two
		// things above.
		return PIN_PRIORITY;
	}
	/// <summary>
	/// Same checks as the generic pin scorer, but it returns the lower SUBMISSION_PRIORITY tier.
	/// </summary>
	public static int CalcPriorityForGenericSubmission(Dictionary<string, object> values)		// values: "val1"-slot, "val2"-requirement
	{
		PZGameBoard board = PZGameBoard.Instance;
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		if (m != null) {
			// The match is tested against the opponent's pin meter and HP, not the player's.
			if((PinMeter.Instance.GetNotchesLeftToPin(opponent.Type.IntValue)>0 && m.CalcPinMeterNotchMovementCount(opponent.Type.IntValue)>=PinMeter.Instance.GetNotchesLeftToPin(opponent.Type.IntValue))
			   || (opponent.HP>0 && m.CalculateDamage(player)>=opponent.HP))
				return 0;
		}
		return SUBMISSION_PRIORITY;
	}

	/// <summary>
	/// Uses the same test as CalcPriorityForDecreaseCountdown, so both countdown effects score the
	/// same on a given board.
	/// </summary>
	public static int CalcPriorityForIncreaseCountdown (Dictionary<string, object> values)		//values: "val1"-penalty rate
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PZGameBoard board = PZGameBoard.Instance;
		if(board.GetModifiedGemCount(GemModifier.Countdown, player.Type.IntValue)<=0)
		{
			return 0;
		}
		return BASE_PRIORITY;
	}
	
	/// <summary>
	/// Passes val1 as the base score to the shared kickout scorer.
	/// </summary>
	public static int CalcPriorityForKickoutAndGainHealth(Dictionary<string, object> values)
	{
		int val1 = (int)values ["val1"];
		return CalcPriorityForKickout (val1);
	}
	/// <summary>
	/// The notch count from val1 becomes the base score for the kickout scorer.
	/// </summary>
	public static int CalcPriorityForKickoutAndMovePinBarByNotch(Dictionary<string, object> values)		// values: "val1"-notch moved count
	{
		int val1 = (int)values ["val1"];
		return CalcPriorityForKickout (val1);
	}

	/// <summary>
	/// Starts from the given value and adds BASE_PRIORITY when the player appears to be in trouble.
	/// </summary>
	private static int CalcPriorityForKickout(int val1)
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PZGameBoard board = PZGameBoard.Instance;
		int val = val1;
		// Only the first possible match is checked, using the same null and empty guards as
		// elsewhere in this class.
		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		
		if (m != null) {
			// Both conditions must hold: the match's damage is below the player's pinned gem
			// count, and the pinned counter is 1 or less. With no possible match, val1 is returned
			// unchanged.
			if (m.CalculateDamage (player) < player.pinnedGemCount && player.pinnedCounter <= 1) {	// The player is in trouble; moving the pin bar gives bonus.
				val += BASE_PRIORITY;
			}
		}
		return val;
	}
	
	/// <summary>
	/// Scores giving a modifier to every block of one colour. Each eligible block is modified,
	/// scored and restored on its own, the scores are summed, and the first possible match's
	/// priority is added.
	/// </summary>
	public static int CalcPriorityForModifyAllGemsOfColor (Dictionary<string, object> values)	// values: TriggerMinVal1-GemType, TriggerMinVal2-GemModifier, TriggerMinVal3/TriggerMaxVal3- modifier specified()
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		GemType gt = (GemType)values ["TriggerMinVal1"];
		GemModifier gemModifier = (GemModifier)values ["TriggerMinVal2"];
		object param1 = values ["TriggerMinVal3"];
		object param2 = values ["TriggerMaxVal3"];
		AbilityState sourceAbilityState=(values["AbilityState"] as AbilityState);
		PZGameBoard board = PZGameBoard.Instance;
		int val = 0;
		for (int i=0; i<board.gridWidth; i++) {
			for (int j=0; j<board.gridHeight; j++) {
				PZGameGridCell gc = board.GetGridCell(i, j);
				// Skips blocks of other colours, blocks that cannot take this modifier, and blocks
				// already being destroyed.
				if (gc != null && gc.block != null && gc.block.gemType == gt && gc.block.CanReceiveGemModifier(gemModifier) && !gc.block.isBeingDestroyed) {
					// A block already holding this modifier counts only if the player's own
					// modifier on it, from GetGemModifier, is None.
					if (gc.block.gemModifier != gemModifier || gc.block.GetGemModifier(player.Type.IntValue) == GemModifier.None) {
						// Restoring right after scoring keeps each block's score independent of
						// the others.
						var blkBackup=gc.block.SaveBlock();
                        gc.block.SetGemModifier(gemModifier, param1, param2, sourceAbilityState, player.Type.IntValue);
						val += CalcGemModifierPriority(player, opponent, gc, player.pinned, player.inSubmission);
						gc.block.RestoreBlock(blkBackup);
					}
				}
			}
		}
		// The possible-match bonus is added once, after the colour loop.
		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		if (m != null) {
			val += m.CachedAIPriority;
		}
		return val;
	}
	
	/// <summary>
	/// Scores giving a modifier to the bottom rows, summing the per-cell scores of every eligible
	/// block in them.
	/// </summary>
	public static int CalcPriorityForModifyBottomRows(Dictionary<string, object> values)		// values: "val1"-number of rows, "TriggerMinVal2"-GemModifier, "TriggerMinVal3"/"TriggerMaxVal3" - param
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		int rows = (int)values ["val1"];
		GemModifier gemModifier = (GemModifier)values ["TriggerMinVal2"];
		object param1 = values ["TriggerMinVal3"];
		object param2 = values ["TriggerMaxVal3"];
		AbilityState sourceAbilityState=(values["AbilityState"] as AbilityState);
		if(UIManager.Instance.DevTrainer_Active)
		{
			bool secondly=(bool)values["Secondly"];
			rows=BoostController.Instance.ApplyModGemLineCount(WPGame.Instance.CurrentPlayer.Type,rows,secondly,sourceAbilityState.Item.Form.CType,gemModifier);
		}
		
		PZGameBoard board = PZGameBoard.Instance;
		int val = 0;
		// Counts rows from the bottom up. With rows = 2 on a board 8 high, rows y = 7 and y = 6
		// are visited.
		for (int i=0; i<rows; i++) {
			int y=board.gridHeight-1-i;
			for(int j=0;j<board.gridWidth;j++)
			{
				PZGameGridCell gc = board.GetGridCell(j, y);
				// Same eligibility rules as the all-of-colour scorer: the block can receive the
				// modifier and is not being destroyed.
				if (gc != null && gc.block != null && gc.block.CanReceiveGemModifier(gemModifier) && !gc.block.isBeingDestroyed) {
					if (gc.block.gemModifier != gemModifier || gc.block.GetGemModifier(player.Type.IntValue) == GemModifier.None) {
						var blkBackup=gc.block.SaveBlock();
                        gc.block.SetGemModifier(gemModifier, param1, param2, sourceAbilityState, player.Type.IntValue);
						val += CalcGemModifierPriority(player, opponent, gc, player.pinned, player.inSubmission);
						gc.block.RestoreBlock(blkBackup);
					}
				}
			}
		}
		return val;
	}
	
	
	/// <summary>
	/// Scores modifying val1 random gems. The local named delay carries the gem count from val1.
	/// </summary>
	public static int CalcPriorityForModifyRandomGems(Dictionary<string, object> values)		// values: "val1"-number of gems, "val2"-bool CountMatchOnly, "val3"-GemModifier
	{
		int delay = (int)values ["val1"];
		GemModifier gemModifier = (GemModifier)values ["TriggerMinVal2"];
		object param1 = values ["TriggerMinVal3"];
		object param2 = values ["TriggerMaxVal3"];
		AbilityState sourceAbilityState=(values["AbilityState"] as AbilityState);
		if(UIManager.Instance.DevTrainer_Active)
		{
			bool secondly=(bool)values["Secondly"];
			delay=BoostController.Instance.ApplyModGemCount(WPGame.Instance.CurrentPlayer.Type,delay,secondly,sourceAbilityState.Item.Form.CType,gemModifier);
		}
		// No colour or existing-modifier filter is passed, so any block that can take the modifier
		// is a candidate.
		return CalcPriorityForModifyGems (delay, gemModifier, param1, param2, sourceAbilityState);
	}
	
	/// <summary>
	/// Returns BASE_PRIORITY plus the notch count, so moving more notches ranks higher within the
	/// base tier.
	/// </summary>
	public static int CalcPriorityForMovePinBarByNotch(Dictionary<string, object> values)		// values: "val1"-notch count, "val2"-recursiveCounter
	{
		int val1 = (int)values ["val1"];
		return BASE_PRIORITY + val1;
	}
	
	/// <summary>
	/// Score scales the number of gems with the given modifier by the opponent's stat for a gem
	/// type and a percentage strength.
	/// </summary>
	public static int CalcPriorityForMultipliedDamageBasedOnModifiers(Dictionary<string, object>values)		// values: "TriggerMinVal1"-GemModifier, "TriggerMinVal2"-GemType, "TriggerMaxVal2"-relative strentth with % 
	{
		GemModifier gemModifier=(GemModifier)values["TriggerMinVal1"];
		GemType checkStat = (GemType)values ["TriggerMinVal2"];
		int relativeStrength = (int)values ["TriggerMaxVal2"];
		// The index -1 is passed to count the modified gems.
		int count = PZGameBoard.Instance.GetModifiedGemCount (gemModifier, -1);
		float statRatio = WPGame.Instance.OpponentPlayer.GetStatForGemType (checkStat);
		// With 6 gems, a stat of 1.5 and a strength of 50, the product is 4.5 and the cast
		// truncates it to 4.
		int val = (int) (count * statRatio * relativeStrength * 0.01f);
		return val;
	}
	
	/// <summary>
	/// Returns BASE_PRIORITY only when the first possible match would neither kill the opponent nor
	/// finish the pin, and the player's count for GemModifier.None is zero or less.
	/// </summary>
	public static int CalcPriorityForReshuffleGemBoard(Dictionary<string, object> values)
	{
		PZGameBoard board = PZGameBoard.Instance;
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		if (m != null) {
			// All three conditions must hold; if any one fails, the result falls through to 0.
			if(m.CalculateDamage (player) < opponent.HP && m.CalcPinMeterNotchMovementCount(opponent.Type.IntValue) < PinMeter.Instance.GetNotchesLeftToPin(opponent.Type.IntValue)
				&& board.GetModifiedGemCount(GemModifier.None, player.Type.IntValue)<=0)
				return BASE_PRIORITY;
		}
		// Also reached when the board has no possible match.
		return 0;
	}
	
	/// <summary>
	/// Scores taking val1 of the opponent's owned, modified gems. Candidates are picked either at
	/// random or highest-first, and their one-cell scores are summed.
	/// </summary>
	public static int CalcPriorityForStealGems(Dictionary<string, object> values)	// values: "val1"-number of gems, "TriggerMinVal2"-GemType or GemModifier, "TriggerMinVal3"-GemSelectionType, "TriggerType"-ScriptTriggerType
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		int val1 = (int)values ["val1"];
		object param2=values ["TriggerMinVal2"];
		// A TriggerMinVal3 that is not a GemSelectionType falls back to random selection.
		GemSelectionType gemSelType=((values["TriggerMinVal3"].GetType()==typeof(GemSelectionType)) ? (GemSelectionType)values["TriggerMinVal3"] : GemSelectionType.Random);
		ScriptTriggerType type = (ScriptTriggerType )values ["TriggerType"];
		GemType gemType=GemType.None;
		GemModifier gemModifier=GemModifier.None;
		// TriggerMinVal2 filters by colour or by modifier depending on its runtime type. Any other
		// type leaves both filters at None.
		if(param2.GetType()==typeof(GemType))
		{
			gemType=(GemType)param2;
		}
		else if(param2.GetType()==typeof(GemModifier))
		{
			gemModifier=(GemModifier)param2;
		}
		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		for (int i=0; i<board.gridWidth; i++) {
			for (int j=0; j<board.gridHeight; j++) {
				PZGameGridCell gc = board.GetGridCell(i,j);
				// Only blocks with an owner other than the current player are candidates.
				if (gc != null && gc.block != null && gc.block.HasOwnership() && gc.block.ownerPlayerIndex != player.Type.IntValue) {
					if((gemType==GemType.None) || (gc.block.gemType == gemType)) {
						if((gemModifier==GemModifier.None) || (gc.block.gemModifier == gemModifier)) {
							// Blocks must carry some modifier and must not be already being
							// destroyed.
							if(gc.block.gemModifier!=GemModifier.None && !gc.block.isBeingDestroyed)
							{
							    GemMatch match=new GemMatch(false);
							    match.Add(gc);
							    match.CacheAIPriority (false, player.GetAILookaheadLevel (), player.pinned, player.inSubmission);
							    var item = new SortItem();
							    item.priority = match.CachedAIPriority;
							    item.param = gc;
							    sortedIndices.Add (item);
							}
						}
					}
				}
			}
		}
		int val = 0;
		// HigherPriority sorts the candidates from high to low so that index 0 is always the best
		// remaining one. Random leaves them in board order.
		switch(gemSelType)
		{
		case GemSelectionType.Random:
			break;
		case GemSelectionType.HigherPriority:
			sortedIndices.Sort (CompareSortItems);
			break;
		}

		// A negative val1 takes every candidate; otherwise it stops after val1 picks or when the
		// list runs out.
		for (int i=0; (sortedIndices.Count>0) && ((val1<0) || (i<val1)); i++)
		{
			// Index 0 stays in place for HigherPriority; Random replaces it with a drawn index.
			int index=0;
			switch(gemSelType)
			{
			case GemSelectionType.Random:
				index=LORNETIARandom.GetRandomIndex(sortedIndices.Count);
				break;
			case GemSelectionType.HigherPriority:
				break;
			}

			SortItem item=sortedIndices[index];
			sortedIndices.RemoveAt(index);
			val+=item.priority;
		}
		return val;

	}
	
	/// <summary>
	/// Returns BASE_PRIORITY plus the HP amount and the item counter, so larger steals rank higher
	/// within the base tier.
	/// </summary>
	public static int CalcPriorityForStealHealth(Dictionary<string, object> values)	// values: "val1"-HP to steal, "val2"-counter of the related item
	{
		int val1 = (int)values ["val1"];
		int val2 = (int)values ["val2"];

		return BASE_PRIORITY + val1 + val2;
	}

	/// <summary>
	/// Returns BASE_PRIORITY plus the amount from val1.
	/// </summary>
	public static int CalcPriorityForHeal(Dictionary<string, object> values)	// values: "val1"-HP to steal, "val2"-counter of the related item
	{
		int val1 = (int)values ["val1"];
		return BASE_PRIORITY + val1;
	}

	
	/// <summary>
	/// Scores recolouring every gem of the from colour to the to colour.
	/// </summary>
	public static int CalcPriorityForSwapGemColor(Dictionary<string, object> values)	// values "TriggerMinVal1"-fromGemType, "TriggerMinVal2"-toGemType
	{
		GemType from = (GemType)values ["TriggerMinVal1"];
		GemType to = (GemType)values ["TriggerMinVal2"];
		// A gem count of -1 takes every eligible cell.
		return CalcPriorityForChangeGemColor (-1, to, from, GemModifier.None);
	}
	
	/// <summary>
	/// Scores recolouring every gem that carries the given modifier to the colour in
	/// TriggerMaxVal2.
	/// </summary>
	public static int CalcPriorityForSwapModifiedGemColor(Dictionary<string, object> values)		// values: "TriggerMinVal1"-GemModifier, "TriggerMinVal2"-GemType
	{
		GemModifier modifier = (GemModifier)values ["TriggerMinVal1"];
		GemType toGemType = (GemType)values ["TriggerMinVal2"];
		return CalcPriorityForChangeGemColor (-1, toGemType, GemType.None, modifier);
	}
	
	/// <summary>
	/// Scores recolouring val1 random gems of any colour to the colour in TriggerMinVal2.
	/// </summary>
	public static int CalcPriorityForSwapRandomGems(Dictionary<string, object> values)		// values: "val1"-number of gems, "val2"-bool CountMatchOnly, "val3"-GemType
	{
		int val1 = (int)values ["val1"];
		GemType gemType = (GemType)values ["TriggerMinVal2"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		return CalcPriorityForChangeGemColor (val1, gemType, GemType.None, GemModifier.None);
	}
	
	
	/// <summary>
	/// Scores recolouring val1 random gems of the colour in TriggerMinVal2 to the colour in
	/// TriggerMaxVal2.
	/// </summary>
	public static int CalcPriorityForSwapRandomGemsByColor(Dictionary<string, object> values)		// values: "val1"-number of gems, "val2"-bool CountMatchOnly, "val3"-GemType
	{
		int val1 = (int)values ["val1"];
		GemType fromColor = (GemType)values ["TriggerMinVal2"];
		GemType toGemType = (GemType)values ["TriggerMaxVal2"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		return CalcPriorityForChangeGemColor (val1, toGemType, fromColor, GemModifier.None);
	}
	
	/// <summary>
	/// Scores recolouring gemCount random eligible gems. Each drawn cell is recoloured, scored
	/// alone and restored, and the scores are summed.
	/// </summary>
	private static int CalcPriorityForChangeGemColor(int gemCount, GemType toGemType, GemType fromGemType, GemModifier gemModifier)
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PZGameBoard board = PZGameBoard.Instance;
		int val = 0;
		List<PZGameGridCell> cells = new List<PZGameGridCell>();
		for (int i=0; i<board.gridWidth; i++) {
			for (int j=0; j<board.gridHeight; j++) {
				PZGameGridCell gc = board.GetGridCell(i,j);
				if (gc != null && gc.block != null) {
					// GemType.None accepts any source colour, and GemModifier.None accepts any
					// modifier.
					if ((fromGemType == GemType.None) || (gc.block.gemType == fromGemType)) {
						if ((gemModifier == GemModifier.None) || (gc.block.gemModifier == gemModifier)) {
							// Blocks already of the target colour are skipped, so a recolour that
							// changes nothing is never scored.
							if (!gc.block.isBeingDestroyed  && gc.block.gemType != toGemType) {
								cells.Add (gc);
							}					
						}
					}
				}
			}
		}
		// The random draw uses only the filtered cells. A gemCount below zero keeps drawing until
		// the list is empty.

		for (int i=0; (cells.Count>0) && ((gemCount<0) || (i<gemCount)); ++i) {
			// Each draw removes its cell, so no cell is scored twice.
			int index=LORNETIARandom.GetRandomIndex(cells.Count);
			PZGameGridCell gc=cells[index];
			cells.RemoveAt(index);
			if(gc.block!=null)
			{
				// The block is restored right after scoring, so later draws see the original
				// board.
				var backupBlock=(PZGameBoard.SavedBlockInfo)gc.block.SaveBlock();
				gc.block.gemType = toGemType;
				GemMatch match = new GemMatch (false);
				match.Add (gc);
				match.CacheAIPriority (false, player.GetAILookaheadLevel (), player.pinned, player.inSubmission);
				// With three drawn cells scoring 20, 15 and 5, the total is 40.
				val += match.CachedAIPriority;
				gc.block.RestoreBlock(backupBlock);
			}
		}
		
		
		return val;
	}
	
	/// <summary>
	/// Scores modifying val1 random gems of the colour in TriggerMinVal2, using the modifier in
	/// TriggerMaxVal2.
	/// </summary>
	public static int CalcPriorityForModifyRandomGemsByColor (Dictionary<string, object> values)	// values: "val1"-number of gems, "val2"-bool CountMatchOnly, "TriggerMinVal2"-GemType, "TriggerMinVal3"-GemModifier, "TriggerMinVal4"/"TriggerMaxVal4"-modifier specified value
	{
		int val1 = (int)values ["val1"];
		GemType gemType = (GemType)values ["TriggerMinVal2"];
		// This modifier is the one applied to the chosen gems.
		GemModifier gemModifier = (GemModifier)values ["TriggerMaxVal2"];
		object param1 = values ["TriggerMinVal3"];
		object param2 = values ["TriggerMaxVal3"];
		AbilityState likeAb=(values["AbilityState"] as AbilityState);
		if(UIManager.Instance.DevTrainer_Active)
		{
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,likeAb.Item.Form.CType,gemModifier);
		}
		return CalcPriorityForModifyGems (val1, gemModifier, param1, param2, likeAb, gemType);
	}
	
	/// <summary>
	/// Scores modifying random eligible gems. At most five drawn cells are scored, and the result
	/// is their average score plus the first possible match's priority.
	/// </summary>
	private static int CalcPriorityForModifyGems(int gemCount, GemModifier gemModifier, object param1, object param2, AbilityState abilityState, GemType gemType=GemType.None, GemModifier gemmodifier=GemModifier.None)
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
        PlayerState opponent = WPGame.Instance.OpponentPlayer;
		PZGameBoard board = PZGameBoard.Instance;
		int val = 0;
		List<PZGameGridCell> cells = new List<PZGameGridCell>();
		for (int i=0; i<board.gridWidth; i++) {
			for (int j=0; j<board.gridHeight; j++) {
				PZGameGridCell gc = board.GetGridCell(i,j);
				if (gc != null && gc.block != null) {
					// GemType.None accepts every colour.
					if ((gemType == GemType.None) || (gc.block.gemType == gemType)) {
						// gemmodifier filters on the modifier a block already holds; gemModifier
						// is the one being applied. None for the filter accepts any block.
						if ((gemmodifier == GemModifier.None) || (gc.block.gemModifier == gemmodifier)) {
							// Blocks that cannot take the new modifier, or are already being
							// destroyed, are skipped.
							if (gc.block.CanReceiveGemModifier (gemModifier) && !gc.block.isBeingDestroyed) {
								// A block already holding the new modifier counts only if the
								// player's own modifier on it is None.
								if (gc.block.gemModifier != gemModifier || gc.block.GetGemModifier(player.Type.IntValue) == GemModifier.None) {
									cells.Add (gc);
								}
							}
						}
					}
				}
			}
		}
		// The random draw below picks only from the filtered list. Null blocks are skipped below.
		int val2 = 0;
		// The loop stops at five scored cells even when gemCount is larger or negative, or earlier
		// if the candidates run out.
		for (int i=0; (val2<5) && ((cells.Count>0) && ((gemCount<0) || (i<gemCount))); ++i) {
			int index=LORNETIARandom.GetRandomIndex(cells.Count);			
			PZGameGridCell gc=cells[index];
			cells.RemoveAt(index);
			if(gc.block!=null)
            {
				var blockBackup=gc.block.SaveBlock();
                gc.block.SetGemModifier(gemModifier, param1, param2, abilityState, player.Type.IntValue);
				val += CalcGemModifierPriority(player, opponent, gc, player.pinned, player.inSubmission);
				gc.block.RestoreBlock(blockBackup);
                val2++;
			}
		}
        // Integer average of the scored cells. Scores 40, 20 and 30 give 90 / 3 = 30; with no
        // scored cell the total stays 0.
        val = (val2 != 0) ? (val / val2) : val;

		// The possible-match bonus is added after averaging, so it is not divided.
		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		if (m != null) {
			val += m.CachedAIPriority;
		}
		return val;
	}

	
	/// <summary>
	/// Scores modifying the column whose index is in val1. It sums the one-cell scores of eligible
	/// blocks, then adds the first possible match's priority.
	/// </summary>
	public static int CalcPriorityForModifyColumnIndex(Dictionary<string, object> values)		// values: "val1"-number of cells, "val2"-bool CountMatchOnly, "TriggerMinVal2"-GemModifier
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		int index = (int)values ["val1"];
        GemModifier gemModifier = (GemModifier)values ["TriggerMinVal2"];
        object param1 = values["TriggerMinVal3"];
        object param2 = values["TriggerMaxVal3"];
        AbilityState sourceAbilityState = (values["AbilityState"] as AbilityState);

        PZGameBoard board = PZGameBoard.Instance;
		int val = 0;
		// Each block is modified, scored and restored on its own, unlike the choose-column scorer,
		// which modifies the whole column before scoring.
		for (int i=0; i<board.gridHeight; i++) {
			PZGameGridCell gc = board.GetGridCell(index, i);
			if (gc != null && gc.block != null && gc.block.CanReceiveGemModifier (gemModifier) && !gc.block.isBeingDestroyed) {
				if (gc.block.gemModifier != gemModifier || gc.block.GetGemModifier(player.Type.IntValue) == GemModifier.None) {
                    var blkBackup=gc.block.SaveBlock();
                    gc.block.SetGemModifier(gemModifier, param1, param2, sourceAbilityState, player.Type.IntValue);
                    val += CalcGemModifierPriority(player, opponent, gc, player.pinned, player.inSubmission);
                    gc.block.RestoreBlock(blkBackup);
				}
			}
		}

		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		if (m != null) {
			val += m.CachedAIPriority;
		}
		return val;
	}


	/// <summary>
	/// Scores modifying the row whose index is in val1, the row counterpart of
	/// CalcPriorityForModifyColumnIndex.
	/// </summary>
	public static int CalcPriorityForModifyRowIndex(Dictionary<string, object> values)		// values: "val1"-number of cells, "val2"-bool CountMatchOnly, "TriggerMinVal2"-GemModifier
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		int index = (int)values ["val1"];
		GemModifier gemModifier = (GemModifier)values ["TriggerMinVal2"];
		object param1 = values["TriggerMinVal3"];
		object param2 = values["TriggerMaxVal3"];
		AbilityState sourceAbilityState = (values["AbilityState"] as AbilityState);

		PZGameBoard board = PZGameBoard.Instance;
		int val = 0;
		// GetGridCell takes the column first, so (i, index) walks across the row.
		for (int i=0; i<board.gridWidth; i++) {
			PZGameGridCell gc = board.GetGridCell(i, index);
			if (gc != null && gc.block != null && gc.block.CanReceiveGemModifier (gemModifier) && !gc.block.isBeingDestroyed) {
				if (gc.block.gemModifier != gemModifier || gc.block.GetGemModifier(player.Type.IntValue) == GemModifier.None) {
					var blkBackup=gc.block.SaveBlock();
					gc.block.SetGemModifier(gemModifier, param1, param2, sourceAbilityState, player.Type.IntValue);
					val += CalcGemModifierPriority(player, opponent, gc, player.pinned, player.inSubmission);
                    gc.block.RestoreBlock(blkBackup);
				}
			}
		}
		
		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		if (m != null) {
			val += m.CachedAIPriority;
		}
		return val;
	}

	/// <summary>
	/// Scores modifying val1 random gems that already carry the modifier in TriggerMinVal2, turning
	/// them into the modifier in TriggerMaxVal2.
	/// </summary>
	public static int CalcPriorityForModifyRandomGemsByModifier(Dictionary<string, object> values)		// values: "val1"-number of gems, "val2"-bool CountMatchOnly, "val3"-GemModifier
	{
		int val1 = (int)values ["val1"];
		GemModifier gemModifier = (GemModifier)values ["TriggerMinVal2"];
		GemModifier toGemModifier = (GemModifier)values ["TriggerMaxVal2"];
		object param1 = values ["TriggerMinVal3"];
		object param2 = values ["TriggerMaxVal3"];
		AbilityState sourceAbilityState=(values["AbilityState"] as AbilityState);
		if(UIManager.Instance.DevTrainer_Active)
		{
			bool secondly=(bool)values["Secondly"];
			// The boost is looked up with the existing modifier, not the new one.
			val1=BoostController.Instance.ApplyModGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,sourceAbilityState.Item.Form.CType,gemModifier);
		}
		// The existing modifier becomes the filter and the new one becomes the applied modifier.
		return CalcPriorityForModifyGems (val1, toGemModifier, param1, param2, sourceAbilityState, GemType.None,gemModifier);
	}

    /// <summary>
    /// Scores converting every gem with the from modifier to the to modifier. The shared helper
    /// still scores at most five cells and averages them.
    /// </summary>
    public static int CalcPriorityForModifyAllGemsByModifier(Dictionary<string, object> values)		// values: "TriggerMinVal1"-GemModifier, "TriggerMinVal2"-GemModifier, "param1" and "param2"
    {
        GemModifier fromGemModifier = (GemModifier)values["TriggerMinVal1"];
        GemModifier toGemModifier = (GemModifier)values["TriggerMinVal2"];
        // -1 removes the count limit in the helper; only its five-cell cap remains.
        int gemCount = -1;
		object param1=values["TriggerMinVal3"];
		object param2=values["TriggerMaxVal3"];
        AbilityState ab = (values["AbilityState"] as AbilityState);
        return CalcPriorityForModifyGems(gemCount, toGemModifier, param1, param2, ab, GemType.None, fromGemModifier);
    }

	/// <summary>
	/// Scores taking MP of one colour from the opponent's abilities and adding it to the caster's.
	/// Each caster ability that the steal would fill adds a whole extra base step.
	/// </summary>
	public static int CalcPriorityForStealMPByColor(Dictionary<string, object> values)		// values: "val1"-MP to Steal, TriggerMinVal2-GemType
	{
        int mpCount=(int)values["val1"];
        GemType gemType=(GemType)values["TriggerMinVal2"];;
        AbilityState sabilityState=values["AbilityState"] as AbilityState;
		int countOpponent=0;
		int stealCountMax=0;
		// cause the loss of item's MP
		int opponentIndex=(WPGame.Instance.CurrentPlayer.Type == PlayerType.Opponent)? 0 : 1;
		// Players[0] is used as the opponent when the current player's type is Opponent, and
		// Players[1] otherwise.
		PlayerState opponent= WPGame.Instance.Players[opponentIndex];
		int count = opponent.AbilitySet.Count;
		// Each matching opponent ability gives up at most mpCount and no more than it holds. With
		// mpCount 2 and fills of 3 and 1, stealCountMax is 2 + 1 = 3.
		for (int i=0; i<count; i++) {
            AbilityState ab=opponent.AbilitySet[i];
            if (ab!=null && ab.Item.Form.CType==gemType) {
                countOpponent+=1;
                stealCountMax+=Mathf.Min((int)ab.CostFilled, mpCount);
            }
        }

		// research the number of item that can heal the target
		int countTarget = 0;
		int val1 = 0;
		// The caster's index is the reverse of the opponent's index above.
		int casterIndex=(WPGame.Instance.CurrentPlayer.Type == PlayerType.Opponent)? 1 : 0;
		PlayerState caster = WPGame.Instance.Players [casterIndex];
		count = caster.AbilitySet.Count;
		for (int i=0; i<count; i ++) {
			AbilityState ab=caster.AbilitySet[i];
			if(ab==null) continue;
			if (ab.Item.Form.CType==gemType) {
				// Free room is the maximum fill minus the current fill, truncated to int.
				int availableMP=ab.GetMaxFillAmount() - (int)ab.CostFilled;
				// The whole stolen total is offered to each matching caster ability, capped by its
				// free room.
				int addedMP=Mathf.Min (stealCountMax, availableMP);
				countTarget+=addedMP;
				// Filling an ability other than the one casting this effect adds BASE_PRIORITY.
				// With room 2 and 3 stolen, this example gives 2 + BASE_PRIORITY.
				if(addedMP > 0 && addedMP >= availableMP && ab!=sabilityState)
				{
					countTarget+=BASE_PRIORITY;
				}
			}
		}

		// The result always includes one base step, even when nothing matches.
		return BASE_PRIORITY+countTarget;
	}


	/// <summary>
	/// Scores moving MP for a damage boost. A positive mpCount looks at the opponent's abilities
	/// and a negative one at the caster's own; the total is then added to a damage estimate for the
	/// mission colour.
	/// </summary>
	public static int CalcPriorityForChangeMPByColorForDamageBoost(Dictionary<string, object> values)		// values: val1-MPCount, val2-MissionGemType, val3-continued damage, val4-times to damage,, TriggerMinVal2-ItemGemType, TriggerMaxVal2-MissionGemType
	{
		int mpCount=(int)values["val1"];
		GemType itemGemType=(GemType)values["TriggerMinVal2"];
		GemType missionGemType=(GemType)values["TriggerMaxVal2"];
		int damage=(int)values["val3"];
		int times=(int)values["val4"];
		PlayerState targetPlayer=null;
		int stealCountMax=0;
		// Positive mpCount: only opponent abilities with at least mpCount free room count.
		if(mpCount>0)
		{
			// cause the loss of item's MP
			int opponentIndex=(WPGame.Instance.CurrentPlayer.Type == PlayerType.Opponent)? 0 : 1;
			PlayerState opponent= WPGame.Instance.Players[opponentIndex];
			targetPlayer=opponent;
			int count = opponent.AbilitySet.Count;
			for (int i=0; i<count; i++) {
				AbilityState ab=opponent.AbilitySet[i];
				// With mpCount 3, an ability at 5 of 10 adds 3. An ability at 7 of 10 also adds 3
				// but loses 1 because it would be filled, adding 2.
				if(ab!=null && ab.Item.Form.CType==itemGemType && (ab.GetMaxFillAmount () - (int)ab.CostFilled) >= mpCount) {
					int availableMP=ab.GetMaxFillAmount() - (int)ab.CostFilled;
					int addedMP=Mathf.Min (mpCount, availableMP);
					stealCountMax+=addedMP;
					if(addedMP >= availableMP)
					{
						stealCountMax+=-1;
					}
				}
			}
		}
		else if(mpCount<0)
		{
			// cause the loss of item's MP
			int playerIndex=(WPGame.Instance.CurrentPlayer.Type == PlayerType.Opponent)? 1 : 0;
			PlayerState player= WPGame.Instance.Players[playerIndex];
			targetPlayer=player;
			int count = player.AbilitySet.Count;
			for (int i=0; i<count; i++) {
				AbilityState ab=player.AbilitySet[i];
				// Each qualifying ability adds the MP it would lose.
				if(ab!=null && ab.Item.Form.CType==itemGemType && (int)ab.CostFilled >= (-mpCount)) {
					int lostMP=Mathf.Min(-mpCount, (int)ab.CostFilled);
					stealCountMax+=lostMP;
					// An ability that is full now and would drop below full costs 1 point.
					if((int)ab.CostFilled >= ab.GetMaxFillAmount() && (int)ab.CostFilled+mpCount < ab.GetMaxFillAmount())
					{
						stealCountMax+=-1;
					}
				}
			}
		}

		// Returns 0 when no MP moves, or when mpCount is zero and no target was chosen.
		if(stealCountMax<=0 || (targetPlayer==null)) return 0;
		// Damage term: damage per mission-colour gem times the number of hits, times that colour's
		// gem count plus one. For example, 4 damage, 2 hits and 5 gems add 4 * 2 * 6 = 48.
		return BASE_PRIORITY+stealCountMax+(int)((PZGameBlock.CalculateDamage(WPGame.Instance.CurrentPlayer, missionGemType, 1, damage)*times)*(PZGameBoard.Instance.GetBlockCount(missionGemType, PZGameBlock.BlockColorMatchType.MatchAll, false, -1)+1));
	}

	/// <summary>
	/// Same MP accounting as the damage-boost scorer, but the bonus is the heal amount times the
	/// number of heals.
	/// </summary>
	public static int CalcPriorityForChangeMPByColorForHeal(Dictionary<string, object> values)	// values: "val1"-MPCount, "val2"-MissionGemType, "val3"-healing amount, "val4"-healing times, "TriggerMinVal2"-ItemGemType
	{
		int mpCount=(int)values["val1"];
		GemType itemGemType=(GemType)values["TriggerMinVal2"];
		int heal=(int)values["val3"];
		int times=(int)values["val4"];
		PlayerState targetPlayer=null;
		int stealCountMax=0;
		// A positive mpCount looks at opponent abilities with enough free room; a negative one
		// looks at the caster's abilities holding enough MP.
		if(mpCount>0)
		{
			// cause the loss of item's MP
			int opponentIndex=(WPGame.Instance.CurrentPlayer.Type == PlayerType.Opponent)? 0 : 1;
			PlayerState opponent= WPGame.Instance.Players[opponentIndex];
			targetPlayer=opponent;
			int count = opponent.AbilitySet.Count;
			for (int i=0; i<count; i++) {
				AbilityState ab=opponent.AbilitySet[i];
				if(ab!=null && ab.Item.Form.CType==itemGemType && (ab.GetMaxFillAmount () - (int)ab.CostFilled) >= mpCount) {
					int availableMP=ab.GetMaxFillAmount() - (int)ab.CostFilled;
					int addedMP=Mathf.Min(mpCount, availableMP);
					stealCountMax+=addedMP;
					if(addedMP >= availableMP)
					{
						stealCountMax+=-1;
					}
				}
			}
		}
		else if(mpCount<0)
		{
			// cause the loss of item's MP
			int playerIndex=(WPGame.Instance.CurrentPlayer.Type == PlayerType.Opponent)? 1 : 0;
			PlayerState player= WPGame.Instance.Players[playerIndex];
			targetPlayer=player;
			int count = player.AbilitySet.Count;
			for (int i=0; i<count; i++) {
				AbilityState ab=player.AbilitySet[i];
				if(ab!=null && ab.Item.Form.CType==itemGemType && (int)ab.CostFilled >= (-mpCount)) {
					int lostMP=Mathf.Min(-mpCount, (int)ab.CostFilled);
					stealCountMax+=lostMP;
					if((int)ab.CostFilled >= ab.GetMaxFillAmount() && (int)ab.CostFilled+mpCount < ab.GetMaxFillAmount())
					{
						stealCountMax+=-1;
					}
				}
			}
		}
		
		// With 3 MP moved, a heal of 10 and 2 heals, the result is BASE_PRIORITY + 3 + 20.
		if(stealCountMax<=0 || (targetPlayer==null)) return 0;
		return BASE_PRIORITY+stealCountMax+(heal*times);
	}

	/// <summary>
	/// Scores generating MP of one colour for the caster's abilities, with a base step for each
	/// ability other than the source that the MP would fill.
	/// </summary>
	public static int CalcPriorityForGenerateColorMP(Dictionary<string, object> values)		// values: "val1"-MP to Generate, TriggerMinVal2-GemType
	{
		int mpCount = (int)values ["val1"];
		GemType gemType = (GemType)values ["TriggerMinVal2"];
		AbilityState sabilityState = values ["AbilityState"] as AbilityState;
		int countTarget = 0;
		int val1 = 0;
		// The caster is Players[1] when the current player's type is Opponent, and Players[0]
		// otherwise.
		int casterIndex=(WPGame.Instance.CurrentPlayer.Type == PlayerType.Opponent)? 1 : 0;
		PlayerState caster = WPGame.Instance.Players [casterIndex];
		int count = caster.AbilitySet.Count;
		for (int i=0; i<count; i ++) {
			AbilityState ab=caster.AbilitySet[i];
			if(ab==null) continue;
			if (ab.Item.Form.CType==gemType) {
				// Each ability takes at most its free room. With mpCount 4 and room 3, it adds 3
				// and counts as filled.
				int availableMP=ab.GetMaxFillAmount() - (int)ab.CostFilled;
				int addedMP=Mathf.Min (mpCount, availableMP);
				countTarget+=addedMP;
				if(addedMP >= availableMP && ab!=sabilityState)
				{
					countTarget+=BASE_PRIORITY;
				}
			}
		}
		
		// Returns 0 when no MP would be added; otherwise one base step plus the total.
		if(countTarget <= 0) return 0;
		return BASE_PRIORITY + countTarget;

	}

	/// <summary>
	/// Scores shifting a player's tag switch counter together with charging the caster's MP of one
	/// colour. Nothing is counted unless the counter can move by the full requested amount.
	/// </summary>
	public static int CalcPriorityForChangeTagCounterChargeMPByColor (Dictionary<string, object> values)	// values: TriggerMinVal1-target player(player or opponent)", "val2"-continuous months: positive, "val3"-MP:to generate, positive, "TriggerMinVal4"-GemType
	{
		GemModifierData.AffectedPlayer affectPlayer=(GemModifierData.AffectedPlayer)values["TriggerMinVal1"];
		int gainMonthCount = (int)values ["val2"];
		int chargeMP = (int)values ["val3"];
		GemType mpGemType = (GemType)values ["TriggerMinVal4"];
		ScriptTriggerType scriptTriggerType=(ScriptTriggerType)values ["TriggerType"];
		AbilityState mab = (values ["AbilityState"] as AbilityState);

		int countMonth = 0;
		int countChargeMP = 0;
		// Owner selects the current player; any other value selects the opponent.
		var player = (affectPlayer == GemModifierData.AffectedPlayer.Owner ? WPGame.Instance.CurrentPlayer : WPGame.Instance.OpponentPlayer);
		int counter = WPGame.Instance.GetSwitchCounter (player.Type.IntValue);
		int coolDown = WPGame.Instance.GetTagCooldown (player);
		// A positive gain needs that much room below the cooldown, and a negative gain needs the
		// counter to be at least that large. With cooldown 5 and counter 2, a gain of 2 passes
		// because 3 ≥ 2.
		if ((gainMonthCount > 0 && (coolDown - counter >= gainMonthCount)) || (gainMonthCount < 0 && counter >= -gainMonthCount)) {
			// The room is the counter itself for a decrease, and the gap to the cooldown for an
			// increase.
			int margin = (gainMonthCount <= 0) ? counter : coolDown - counter;
			
			// Caps the move by the room. In the example above, countMonth = min(2, 3) = 2.
			countMonth = gainMonthCount <= 0 ? Mathf.Min (-gainMonthCount, counter) : Mathf.Min (gainMonthCount, margin);
			var caster = WPGame.Instance.CurrentPlayer;
			int count = caster.AbilitySet.Count;
			// The MP part always looks at the current player's abilities, whichever player's
			// counter is shifted.
			for (int i=0; i<count; i ++) {
				AbilityState ab=caster.AbilitySet[i];
				if(ab==null) continue;
				if (ab.Item.Form.CType==mpGemType) {
					int availableMP=ab.GetMaxFillAmount() - (int)ab.CostFilled;
					int addedMP=Mathf.Min(chargeMP, availableMP);
					countChargeMP+=addedMP;
					if(addedMP >= availableMP && ab!=mab)
					{
						countChargeMP+=BASE_PRIORITY;
					}
				}
			}
		}
		
		// Returns 0 only when neither part contributes.
		if (countMonth <= 0 && countChargeMP <= 0) return 0;
		return BASE_PRIORITY + countMonth + countChargeMP;
	}
	
	/// <summary>
	/// Scales a value around BASE_PRIORITY by how far the opponent still is from being pinned.
	/// </summary>
	public static int CalcPriorityForStopPinBarMovement(Dictionary<string, object> values)	// values: "val1"-recursiveCounter
	{
		// used for dealing Ally Ability. The earlier the effect, the higher the priority.
		int val1 = (int)values ["val1"];
		// Notches still left before the opponent is pinned.
		int remainStep=PinMeter.Instance.GetNotchesLeftToPin(WPGame.Instance.OpponentPlayer.Type.IntValue);
		// Maps the remaining share onto the range -1 to 1. With 3 of 12 notches left, val is 0.25
		// * 2 - 1 = -0.5.
		float val=((float)remainStep)/((float)PinMeter.Instance.GetNotchCount())*2.0f-1.0f;
		
		// With val1 = 5 and val = -0.5, the score is BASE_PRIORITY - 2,500; the cast truncates
		// toward zero.
		return (int)(BASE_PRIORITY + val1*1000*val);
	}
	
	/// <summary>
	/// Scores strengthening or weakening one modifier by the number of gems that carry it, times
	/// the change.
	/// </summary>
	public static int CalcPriorityForChangeModStrength(Dictionary<string, object> values)	// values: "TriggerMinVal1"-GemModifier, "val2"-ratio of the change
	{
		GemModifier modifier = (GemModifier)values ["TriggerMinVal1"];
		int change=(int)values["val2"];
		// A positive change counts the current player's gems, a negative change counts the
		// opponent's, and zero passes -1.
		int playerIndex=(change<=0)?((change>=0)?-1:WPGame.Instance.OpponentPlayer.Type.IntValue):WPGame.Instance.CurrentPlayer.Type.IntValue;
		int modifiedCount = PZGameBoard.Instance.GetModifiedGemCount (modifier,playerIndex);
		if (modifiedCount <= 0) return 0;
		
		// With a change of -2 and 3 matching gems, the result is BASE_PRIORITY - 6.
		return BASE_PRIORITY + (modifiedCount * change);
	}
	
	/// <summary>
	/// Scores modifying the best val1-wide, val2-high area. Every position where the area fits is
	/// modified in full, scored cell by cell and restored; the best area total is taken and the
	/// first possible match's priority is added.
	/// </summary>
	public static int CalcPriorityForChooseAreaAndModify(Dictionary<string, object> values)	// values: "val1"-number of cells, "val2"-number of columns, "TriggerMinVal3"-GemModifier, "TriggerMinVal4"/"TriggerMaxVal4"-modifier specified value.
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		// Width and height each default to 1 unless both of their trigger bounds are boxed ints.
		int val1=((values["TriggerMinVal1"].GetType()!=typeof(int)) || (values["TriggerMaxVal1"].GetType()!=typeof(int)))? 1 : (int)values["val1"];
		int val2=((values["TriggerMinVal2"].GetType()!=typeof(int)) || (values["TriggerMaxVal2"].GetType()!=typeof(int)))? 1 : (int)values["val2"];
		GemModifier mod = (GemModifier)values["TriggerMinVal3"];
		object param1 = values ["TriggerMinVal4"];
		object param2 = values ["TriggerMaxVal4"];
		AbilityState mab=(values["AbilityState"] as AbilityState);
		if(UIManager.Instance.DevTrainer_Active)
		{
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,mab.Item.Form.CType,mod);
			val2=BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.CurrentPlayer.Type,val2,secondly,mab.Item.Form.CType,mod);
		}

		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		// The loops cover every top-left corner that keeps the area on the board. A board 8 by 8
		// and an area 3 by 2 give 6 by 7 = 42 positions.
		for (int j=0; j<board.gridHeight-val2+1; j++) {
			for (int i=0; i<board.gridWidth-val1+1; i++) {
				// The saved states are stored in row-major order within the area at mj * val1 +
				// mi, which the restore pass reuses.
				PZGameBoard.SavedBlockInfo[] blocks = new PZGameBoard.SavedBlockInfo[val1*val2];
				for (int mj=0; mj < val2; mj++) {
					for(int mi=0;mi<val1;mi++)
					{
						PZGameGridCell gc = board.GetGridCell(i+mi, j+mj);
						if (gc != null && gc.block != null) {
							blocks[mj*val1+mi] = gc.block.SaveBlock();
							gc.block.SetGemModifier(mod, param1, param2, mab, player.Type.IntValue);
						}
					}
				}
				// Scoring happens only after the whole area is modified, so each cell sees the
				// modifier on its area neighbours.
				int val3 = 0;
				for(int mj=0;mj<val2;mj++)
				{
					for(int mi=0;mi<val1;mi++)
					{
						PZGameGridCell gc = board.GetGridCell(i+mi, j+mj);
						if (gc != null && gc.block != null) {
							val3+=CalcGemModifierPriority(player, opponent, gc, player.pinned, player.inSubmission);
						}
					}
				}
				// The area is restored before the next position is tried.
				for (int mj=0; mj < val2; mj++) {
					for(int mi=0;mi<val1;mi++)
					{
						PZGameGridCell gc = board.GetGridCell(i+mi, j+mj);
						if (gc != null && gc.block != null) {
							gc.block.RestoreBlock(blocks[mj*val1+mi]);
						}
					}
				}
				var item = new SortItem();
				item.priority = val3;
				item.param = j;
				sortedIndices.Add (item);
			}
		}
		// Sorts area totals from high to low.
		sortedIndices.Sort (CompareSortItems);
		
		// Only the best area is counted. With no candidate positions the total stays 0.
		int val = 0;
		for (int i=0; i< 1; i++) {
			if(i>=sortedIndices.Count) break;
			val+=sortedIndices[i].priority;
		}

		// The possible-match bonus is added on top of the best area.
		List<List<GemMatch>> possibleMatches = board.GetPossibleMatchList();
		GemMatch m = (possibleMatches != null && possibleMatches.Count > 0 && possibleMatches[0] != null && possibleMatches[0].Count > 0) ? possibleMatches[0][0] : null;
		if (m != null) {
			val += m.CachedAIPriority;
		}
		
		return val;
	}
	
	/// <summary>
	/// Scores destroying the best val1-wide, val2-high area. Each position's cells form one match,
	/// and only the highest-scoring area is counted.
	/// </summary>
	public static int CalcPriorityForChooseAreaAndDestroy(Dictionary<string, object> values)
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		int val1=((values["TriggerMinVal1"].GetType()!=typeof(int)) || (values["TriggerMaxVal1"].GetType()!=typeof(int)))? 1 : (int)values["val1"];
		int val2=((values["TriggerMinVal2"].GetType()!=typeof(int)) || (values["TriggerMaxVal2"].GetType()!=typeof(int)))? 1 : (int)values["val2"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
			val2=BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.CurrentPlayer.Type,val2,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		// Visits every top-left corner that keeps the area on the board.
		for (int j=0; j<board.gridHeight-val2+1; j++) {
			for (int i=0; i<board.gridWidth-val1+1; i++) {
				var match=new GemMatch(false);
				var blocks=new List<PZGameBlock>();
				for(int mj=0;mj<val2;mj++)
				{
					for(int mi=0;mi<val1;mi++)
					{
						PZGameGridCell gc = board.GetGridCell(i+mi, j+mj);
						if (gc != null && gc.block != null) {
							
							match.Add(gc);
						}
					}
				}
				
				// Each area is scored as a single match with the current player's lookahead and
				// flags.
				match.CacheAIPriority (false, player.GetAILookaheadLevel (), player.pinned, player.inSubmission, blocks);
				var item = new SortItem();
				item.priority = match.CachedAIPriority;
				item.param = j;
				sortedIndices.Add (item);
			}
		}
		// After sorting, the first item is the best area, the only one summed below.
		sortedIndices.Sort (CompareSortItems);

		int val = 0;
		for (int i=0; i< 1; i++) {
			if(i>=sortedIndices.Count) break;
			val+=sortedIndices[i].priority;
		}
		
		return val;
	}
	
	/// <summary>
	/// Scores recolouring the best area to the colour in TriggerMinVal3. Each position is
	/// recoloured, scored as one match, restored, and the best total is returned.
	/// </summary>
	public static int CalcPriorityForChooseAreaAndSwapColor(Dictionary<string, object> values)	// values: "val1"-number of columns, "val2"-number of rows, "TriggerMinVal2"-GemType
	{
		List<GemMatch> matches = new List<GemMatch>();
		PlayerState player = WPGame.Instance.CurrentPlayer;
		int val1=((values["TriggerMinVal1"].GetType()!=typeof(int)) || (values["TriggerMaxVal1"].GetType()!=typeof(int)))? 1 : (int)values["val1"];
		int val2=((values["TriggerMinVal2"].GetType()!=typeof(int)) || (values["TriggerMaxVal2"].GetType()!=typeof(int)))? 1 : (int)values["val2"];
		GemType gemType = (GemType)values ["TriggerMinVal3"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
			val2=BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.CurrentPlayer.Type,val2,secondly,ab.Item.Form.CType,GemModifier.None);
		}

		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		// Every top-left corner where the area fits is tried.
		for (int j=0; j<board.gridHeight-val2+1; j++) {
			for (int i=0; i<board.gridWidth-val1+1; i++) {
				var match=new GemMatch(false);
				PZGameBoard.SavedBlockInfo[] blocks = new PZGameBoard.SavedBlockInfo[val1*val2];
				for (int mj=0; mj < val2; mj++) {
					for(int mi=0;mi<val1;mi++)
					{
						PZGameGridCell gc = board.GetGridCell(i+mi, j+mj);
						if (gc != null && gc.block != null) {
							blocks[mj*val1+mi] = gc.block.SaveBlock();
							// All cells in the area are recoloured before the match is scored.
							gc.block.gemType = gemType;
							match.Add(gc);
						}
					}
				}	
				// The area is scored before the restore pass. Its priority is read afterwards from
				// the cached value.
				match.CacheAIPriority (false, player.GetAILookaheadLevel (), player.pinned, player.inSubmission);
				// The area must be restored so later positions and the caller see the original
				// colours.
				for (int mj=0; mj < val2; mj++) {
					for(int mi=0;mi<val1;mi++)
					{
						PZGameGridCell gc = board.GetGridCell(i+mi, j+mj);
						if (gc != null && gc.block != null) {
							gc.block.RestoreBlock(blocks[mj*val1+mi]);
						}
					}
				}
				var item = new SortItem();
				item.priority = match.CachedAIPriority;
				sortedIndices.Add (item);
				
			}
		}
		// Only the first, highest item is summed below; with no fitting position the result is 0.
		sortedIndices.Sort (CompareSortItems);
		
		int val = 0;
		for (int i=0; i< 1; i++) {
			if(i>=sortedIndices.Count) break;
			val+=sortedIndices[i].priority;
		}
		
		return val;
	}

	/// <summary>
	/// Returns BASE_PRIORITY plus the area's cell count, with no board scoring. A 3 by 2 area gives
	/// BASE_PRIORITY + 6.
	/// </summary>
	public static int CalcPriorityForChooseAreaAndShuffle(Dictionary<string, object> values)		// values :"val1"-areaWidth, "val2"-areaHeight
	{
		int areaWidth=((values["TriggerMinVal1"].GetType()!=typeof(int)) || (values["TriggerMaxVal1"].GetType()!=typeof(int)))? 1 : (int)values["val1"];
		int areaHeight=((values["TriggerMinVal2"].GetType()!=typeof(int)) || (values["TriggerMaxVal2"].GetType()!=typeof(int)))? 1 : (int)values["val2"];
		int val = BASE_PRIORITY + (areaWidth * areaHeight);
		return val;
	}
	
	/// <summary>
	/// Scores a modifier on an area at a random position as the average over all positions where
	/// the area fits. Each eligible cell is modified, scored alone and restored.
	/// </summary>
	public static int CalcPriorityForModifyRandomArea(Dictionary<string, object> values)	// values: "val1"-number of cells, "val2"-number of columns, "TriggerMinVal3"-GemModifier, "TriggerMinVal4"/"TriggerMaxVal4"/-modifier specified values
	{
		PlayerState player = WPGame.Instance.CurrentPlayer;
		PlayerState opponent = WPGame.Instance.OpponentPlayer;
		int val1 = (int)values ["val1"];
		int val2 = (int)values ["val2"];
		GemModifier mod = (GemModifier)values["TriggerMinVal3"];
		object param1 = values ["TriggerMinVal4"];
		object param2 = values ["TriggerMaxVal4"];
		AbilityState mab=(values["AbilityState"] as AbilityState);
		if(UIManager.Instance.DevTrainer_Active)
		{
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,mab.Item.Form.CType,mod);
			val2=BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.CurrentPlayer.Type,val2,secondly,mab.Item.Form.CType,mod);
		}

		int val3 = 0;
		int val4 = 0;
		PZGameBoard board = PZGameBoard.Instance;
		// Number of fitting positions along each axis. A board 8 by 8 with a 2 by 2 area gives 7
		// by 7.
		int height = (board.gridHeight - val2 + 1);
		int width = (board.gridWidth-val1 + 1);
		for (int j=0; j<height; j++) {
			for (int i=0; i<width; i++) {
				// val4 counts positions for the average below.
				val4++;
				for(int mj=0;mj<val2;mj++)
				{
					for(int mi=0;mi<val1;mi++)
					{
						PZGameGridCell gc = board.GetGridCell(i+mi, j+mj);
						// A cell counts only if the player's own modifier on it differs from mod
						// and the block can take mod.
						if (gc != null && gc.block != null && gc.block.GetGemModifierForOwner(player.Type.IntValue)!=mod && gc.block.CanReceiveGemModifier(mod)) {
							var blkBackup=gc.block.SaveBlock();
							gc.block.SetGemModifier(mod, param1, param2, mab, player.Type.IntValue);
							val3+=CalcGemModifierPriority(player, opponent, gc, player.pinned, player.inSubmission);
							gc.block.RestoreBlock(blkBackup);
						}
					}
				}
			}
		}
		// Integer average per position. Two positions totalling 100 and 60 give 80; with no
		// fitting position the sum is returned unchanged.
		if (val4 > 0) {
			val3 = val3 / val4;
		}
		return val3;
	}
	
	/// <summary>
	/// Scores recolouring an area at a random position as the average over all positions where it
	/// fits. Each cell is recoloured, scored as a one-cell match and restored.
	/// </summary>
	public static int CalcPriorityForSwapColorRandomArea(Dictionary<string, object> values)	// values: "val1"-number of columns, "val2"-number of rows, "TriggerMinVal3"-GemType
	{
		List<GemMatch> matches = new List<GemMatch>();
		PlayerState player = WPGame.Instance.CurrentPlayer;
		int val1=((values["TriggerMinVal1"].GetType()!=typeof(int)) || (values["TriggerMaxVal1"].GetType()!=typeof(int)))? 1 : (int)values["val1"];
		int val2=((values["TriggerMinVal2"].GetType()!=typeof(int)) || (values["TriggerMaxVal2"].GetType()!=typeof(int)))? 1 : (int)values["val2"];
		GemType gemType = (GemType)values ["TriggerMinVal3"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
			val2=BoostController.Instance.ApplyModGemAreaCount(WPGame.Instance.CurrentPlayer.Type,val2,secondly,ab.Item.Form.CType,GemModifier.None);
		}

		int val3 = 0;
		int val4 = 0;
		PZGameBoard board = PZGameBoard.Instance;
		var sortedIndices = new List<SortItem>();
		int height = (board.gridHeight - val2 + 1);
		int width = (board.gridWidth-val1 + 1);
		for (int j=0; j<height; j++) {
			for (int i=0; i<width; i++) {
				// Each fitting position is counted so the sum can be averaged below.
				val4++;
				for(int mj=0;mj<val2;mj++)
				{
					for(int mi=0;mi<val1;mi++)
					{
						PZGameGridCell gc = board.GetGridCell(i+mi, j+mj);
						if (gc != null && gc.block != null) {
							// The block is restored right after its score is taken, so each cell
							// is judged with its neighbours unchanged.
							var backupBlock=(PZGameBoard.SavedBlockInfo)gc.block.SaveBlock();
							gc.block.gemType = gemType;
							GemMatch match = new GemMatch (false);
							match.Add (gc);
							match.CacheAIPriority (false,
							                       player.GetAILookaheadLevel (),
							                       player.pinned,
							                       player.inSubmission);
							val3 += match.CachedAIPriority;
							match.Add (gc);
							gc.block.RestoreBlock(backupBlock);
						}
					}
				}
				
			}
		}
		// Integer average of the cell-score sums over all positions.
		if (val4 > 0) {
			val3 = val3 / val4;
		}
		return val3;
	}


	/// <summary>
	/// Returns BASE_PRIORITY plus the cell count of the area, the same formula as the choose-area
	/// shuffle.
	/// </summary>
	public static int CalcPriorityForShuffleRandomArea(Dictionary<string, object> values)// values: "val1"-number of columns, "val2"-number of rows
	{
		int val1=((values["TriggerMinVal1"].GetType()!=typeof(int)) || (values["TriggerMaxVal1"].GetType()!=typeof(int)))? 1 : (int)values["val1"];
		int val2=((values["TriggerMinVal2"].GetType()!=typeof(int)) || (values["TriggerMaxVal2"].GetType()!=typeof(int)))? 1 : (int)values["val2"];
		int val = BASE_PRIORITY + (val1 * val2 );
		return val;
	}

	/// <summary>
	/// Scores destroying the best val1 gems of the colour in TriggerMinVal2.
	/// </summary>
	public static int CalcPriorityForChooseGemsByColorAndDestroy(Dictionary<string, object> values)
	{
		int val1 = (int)values ["val1"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyDestroyGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		// The colour filter is turned on with the colour from TriggerMinVal2, and any modifier is
		// accepted.
		return _CalcPriorityForChooseGemsAndDestroy (val1, false, GemModifier.None, true, (GemType)values ["TriggerMinVal2"]);
	}
	
	/// <summary>
	/// Scores modifying the best val1 gems of the colour in TriggerMinVal2, using the modifier in
	/// TriggerMaxVal2.
	/// </summary>
	public static int CalcPriorityForChooseGemsByColorAndModify(Dictionary<string, object> values)		// values: val1-number of gems, "TriggerMinVal2"-GemType, "TriggerMaxVal2"-GemModifier, "TriggerMinVal3"/"TriggerMaxVal3"-modifier specified value
	{
		int val1 = (int)values ["val1"];
		
		GemType gemType = (GemType)values ["TriggerMinVal2"];
		GemModifier toGemModifier = (GemModifier)values ["TriggerMaxVal2"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,toGemModifier);
		}
		// true turns on the colour filter in the shared modify scorer.
		return _CalcPriorityForChooseGemsAndModify (val1, toGemModifier, values ["TriggerMinVal3"], values ["TriggerMaxVal3"], (values["AbilityState"] as AbilityState), true, gemType);
	}
	
	/// <summary>
	/// Scores recolouring the best val1 gems of the colour in TriggerMinVal2 to the colour in
	/// TriggerMaxVal2.
	/// </summary>
	public static int CalcPriorityForChooseGemsByColorAndSwapColor(Dictionary<string, object> values)	// values: "val1"-number of gems, "bool"-CounfMatchOnly", "TriggerMinVal2"-GemType, "TriggerMaxVal2"-GemType
	{
		int val1 = (int)values ["val1"];

		GemType destinationGemType = (GemType)values ["TriggerMaxVal2"];
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		// The destination colour is applied, and the source colour from TriggerMinVal2 filters the
		// candidates.
		return _CalcPriorityForChooseGemsAndSwapColor (val1, destinationGemType, true, (GemType)values["TriggerMinVal2"]);
	}
	
	/// <summary>
	/// Scores making a player skip turns: a positive turn count times BASE_PRIORITY, or 0
	/// otherwise.
	/// </summary>
	public static int CalcPriorityForSkipNumberOfTurns(Dictionary<string, object> values)		// values: "TriggerMinVal1"-target player, "val2"-turn count
	{
		GemModifierData.AffectedPlayer affectPlayer=(GemModifierData.AffectedPlayer)values["TriggerMinVal1"];
		int val2=(int)values["val2"];
		if(val2>0)
		{
			// Owner selects the opponent side here; any other value selects the current player.
			var player=(affectPlayer==GemModifierData.AffectedPlayer.Owner)?WPGame.Instance.OpponentPlayer : WPGame.Instance.CurrentPlayer;
			// Returns 0 when the chosen player's IntValue is 0. Otherwise two turns give
			// 20,000,000.
			if(player.Type.IntValue!=0)
			{
				return val2*BASE_PRIORITY;
			}
		}
		return 0;
	}


	/// <summary>
	/// The shuffle and swap line scorers below all return BASE_PRIORITY plus the cells touched. Row
	/// versions multiply the row count by gridWidth. With width 7 and 2 rows, this gives
	/// BASE_PRIORITY + 14.
	/// </summary>
	public static int CalcPriorityForRandomShuffleRow(Dictionary<string, object> values)
	{
		int val1=(int)values["val1"];
		return BASE_PRIORITY+PZGameBoard.Instance.gridWidth*val1;
	}
	
	/// <summary>
	/// Column versions multiply the column count by gridHeight, the number of cells in a column.
	/// </summary>
	public static int CalcPriorityForRandomShuffleColumn(Dictionary<string, object> values)
	{
		int val1=(int)values["val1"];
		return BASE_PRIORITY+PZGameBoard.Instance.gridHeight*val1;
	}
	
	/// <summary>
	/// Same formula as the random row shuffle; the choice of row does not change the score.
	/// </summary>
	public static int CalcPriorityForChooseShuffleRow(Dictionary<string, object> values)
	{
		int val1=(int)values["val1"];
		return BASE_PRIORITY+PZGameBoard.Instance.gridWidth*val1;
	}
	
	public static int CalcPriorityForChooseShuffleColumn(Dictionary<string, object> values)
	{
		int val1=(int)values["val1"];
		return BASE_PRIORITY+PZGameBoard.Instance.gridHeight*val1;
	}
	
	/// <summary>
	/// Swapping rows is scored like shuffling them: cells per row times the row count.
	/// </summary>
	public static int CalcPriorityForRandomSwapRow(Dictionary<string, object> values)
	{
		int val1=(int)values["val1"];
		return BASE_PRIORITY+PZGameBoard.Instance.gridWidth*val1;
	}
	
	/// <summary>
	/// Cells per column times the column count, as in the column shuffle scorers.
	/// </summary>
	public static int CalcPriorityForRandomSwapColumn(Dictionary<string, object> values)
	{
		int val1=(int)values["val1"];
		return BASE_PRIORITY+PZGameBoard.Instance.gridHeight*val1;
	}
	
	public static int CalcPriorityForChooseSwapRow(Dictionary<string, object> values)
	{
		int val1=(int)values["val1"];
		return BASE_PRIORITY+PZGameBoard.Instance.gridWidth*val1;
	}
	
	public static int CalcPriorityForChooseSwapColumn(Dictionary<string, object> values)
	{
		int val1=(int)values["val1"];
		return BASE_PRIORITY+PZGameBoard.Instance.gridHeight*val1;
	}
	
	/// <summary>
	/// Scores a damage change for one colour as the per-gem damage gain times the strength value
	/// times the number of gems of that colour.
	/// </summary>
	public static int CalcPriorityForChangeGemDamageByColor(Dictionary<string, object> values) // values: "TriggerMinVal1"-GemType, "val2"-Delta damage, "val3"-relative strength with %
	{
		GemType itemGemType=(GemType)values["TriggerMinVal1"];
		int deltaDamage=(int)values["val2"];
		int relativeStrength=(int)values["val3"];
		// Number of gems of the colour, taken before any damage is compared.
		int countGem=PZGameBoard.Instance.GetBlockCount(itemGemType, PZGameBlock.BlockColorMatchType.MatchAll, true);
		
		// get the default stat for the gemType
		float defaultStat=PZGameBlock.CalculateDamage(WPGame.Instance.CurrentPlayer, itemGemType, 1, 0);
		// get the result of the buff
		float buffedStat=PZGameBlock.CalculateDamage(WPGame.Instance.CurrentPlayer, itemGemType, 1, deltaDamage);
		
		// Returns 0 when no gem of the colour is on the board.
		if(countGem<=0) return 0;
		// With default damage 10, buffed 12, strength 50 and 4 gems, this adds 2 * 50 * 4 = 400 to
		// BASE_PRIORITY.
		return BASE_PRIORITY+(int)((buffedStat-defaultStat) * relativeStrength * countGem);
	}
	
	/// <summary>
	/// Scores a kickout that also recolours val1 random gems. The recolour score becomes the base
	/// value for the kickout check.
	/// </summary>
	public static int CalcPriorityForKickoutAndSwapRandomGems(Dictionary<string, object> values)		// values: val1-number of gems, TriggerMinVal2-GemType, val3-bool CountMatchOnly 
	{
		int val1 = (int)values ["val1"];
		GemType gemType = (GemType)values ["TriggerMinVal2"];
		
		// The recolour is scored with the count as read from val1, before the boost below.
		int v = CalcPriorityForChangeGemColor (val1, gemType, GemType.None, GemModifier.None);
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		// The kickout check may add BASE_PRIORITY to the recolour score.
		return CalcPriorityForKickout (v);
	}
	
	/// <summary>
	/// Same as the kickout-and-swap scorer, but only gems of the source colour in TriggerMinVal2
	/// are recoloured, to the colour in TriggerMaxVal2.
	/// </summary>
	public static int CalcPriorityForKickoutAndSwapRandomGemsByColor(Dictionary<string, object> values)		// values: val1-number of gems, TriggerMinVal2-GemType, val3-bool CountMatchOnly 
	{
		int val1 = (int)values ["val1"];
		GemType fromGemType = (GemType)values ["TriggerMinVal2"];
		GemType toGemType = (GemType)values ["TriggerMaxVal2"];
		
		// The recolour score is taken before the boost is applied to val1.
		int v = CalcPriorityForChangeGemColor (val1, toGemType,  fromGemType, GemModifier.None);
		if(UIManager.Instance.DevTrainer_Active)
		{
			AbilityState ab=(values["AbilityState"] as AbilityState);
			bool secondly=(bool)values["Secondly"];
			val1=BoostController.Instance.ApplyModGemCount(WPGame.Instance.CurrentPlayer.Type,val1,secondly,ab.Item.Form.CType,GemModifier.None);
		}
		return CalcPriorityForKickout (v);
	}
	
	/// <summary>
	/// Returns BASE_PRIORITY while the game is in tag mode, and 0 otherwise.
	/// </summary>
	public static int CalcPriorityForForceTag (Dictionary<string, object> values)
	{
		if (!WPGame.IsTagMode ()) {
			return 0;
		}
		return BASE_PRIORITY;
	}
}
