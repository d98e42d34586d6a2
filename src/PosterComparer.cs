/*
 * Orders poster/count pairs by a chain of criteria built from a list of sort entries. The
 * constructor maps each SortEntry to one of the private comparison methods, keeping the list order
 * and each entry's Reversed flag. Compare walks that chain and returns the first non-zero result.
 * Move-upgrade ordering uses GetTechPoint, whose multipliers and match targets come from
 * SetTPSortParameters and stay at their defaults until that method is called.
 */
using System;
using System.Collections.Generic;


public class PosterComparer : IComparer<KeyValuePair<PosterData,int>> {

    // Private class
    private class SortFunction{
        public delegate int CompareFunction (KeyValuePair<PosterData,int> a, KeyValuePair<PosterData,int> b);
        public CompareFunction Function;
        public bool Reversed;

        public SortFunction (CompareFunction func, bool reversed) {
            Function = func;
            Reversed = reversed;
        }
    }

    // Private members
    List<SortFunction> mSortFunctions;


    /// <summary>
    /// Multipliers applied by GetTechPoint; each starts at 1, which leaves training points
    /// unchanged.
    /// </summary>
    int mColorModifier;
    int mWrestlerModifier;
    int mColorWrestlerModifier;
    GemType mCurrentAbilitGemType;
    string mWrestlerGroupID;
    string mAbilityID;

    public PosterComparer (List<SortEntry> sortEntries) {
		mSortFunctions = new List<SortFunction> ();

        mColorModifier = 1;
        mWrestlerModifier = 1;
        mColorWrestlerModifier = 1;
        mCurrentAbilitGemType = GemType.Black;
        mWrestlerGroupID = string.Empty;
        mAbilityID = string.Empty;

		// Entry order sets priority, so the first entry is the primary key. Sort types without a
		// case here are dropped.
		foreach (SortEntry entry in sortEntries) {			
			SortFunction.CompareFunction func = null;
			
			switch (entry.SortType) {
			case SortTypeEnum.Rarity:
				func = Rarity;
				break;
			case SortTypeEnum.TrainingPoint:
				func = TrainingPoint;
				break;
			case SortTypeEnum.SellValue:
				func = SellValue;
				break;
		    case SortTypeEnum.WrestlerToRecruit:
		        func = WrestlerToRecruit;
                break;
            case SortTypeEnum.AbilityColor:
                func = AbilityColor;
                break;
            case SortTypeEnum.TrainingPointForMoveUpgrade:
                func = TrainingPointForMoveUpgrade;
                break;
            default:
				break;
			}
			
			if (func != null) {
                mSortFunctions.Add (new SortFunction(func, entry.Reversed));
            }
		}
	}
    
	// Comparison functions
	public int Compare (KeyValuePair<PosterData,int> a, KeyValuePair<PosterData,int> b) {        
		// Iterate through the sort methods, and abort on the first match.
		foreach (SortFunction entry in mSortFunctions) {
			int funcResult = entry.Function (a, b);

			// A tie falls through to the next criterion; if every criterion ties, or none was
			// configured, the pair is treated as equal.
			if (funcResult != 0) {
				return entry.Reversed ? -1 * funcResult : funcResult;
            }
		}

		return 0;
	}

	/// <summary>
	/// Compares b to a, so higher rarity sorts first; the training-point and sell-value methods
	/// follow the same descending pattern.
	/// </summary>
	int Rarity (KeyValuePair<PosterData,int> a, KeyValuePair<PosterData,int> b) {
		return b.Key.Rarity.CompareTo(a.Key.Rarity);
	}

	int TrainingPoint (KeyValuePair<PosterData,int> a, KeyValuePair<PosterData,int> b) {
		return b.Key.TrainingPoint.CompareTo(a.Key.TrainingPoint);
	}


    /// <summary>
    /// Descending by weighted training points rather than raw ones.
    /// </summary>
    int TrainingPointForMoveUpgrade (KeyValuePair<PosterData, int> a, KeyValuePair<PosterData, int> b) {
        int val_a = GetTechPoint(a.Key);
        return GetTechPoint(b.Key).CompareTo(val_a);
    }

	int SellValue (KeyValuePair<PosterData,int> a, KeyValuePair<PosterData,int> b) {
		return b.Key.PosterSellValue.CompareTo(a.Key.PosterSellValue);
	}
	
	/// <summary>
	/// Unlike the other criteria, this one sorts ascending in AbilityColor order.
	/// </summary>
	int AbilityColor (KeyValuePair<PosterData,int> a, KeyValuePair<PosterData,int> b) {
		return a.Key.AbilityColor.CompareTo(b.Key.AbilityColor);
	}

    public void SetTPSortParameters (int _color_mod, int _wrestler_mod, int _color_wrestler_mod, GemType _gem, string _wid, string _aid) {
        mColorModifier = _color_mod;
        mWrestlerModifier = _wrestler_mod;
        mColorWrestlerModifier = _color_wrestler_mod;
        mCurrentAbilitGemType = _gem;
        mWrestlerGroupID = _wid;
        mAbilityID = _aid;
    }

    /// <summary>
    /// Only one multiplier applies, chosen by which matches hold. For example, TrainingPoint 10
    /// with both wrestler group and gem colour matching and a combined modifier of 3 gives 30; with
    /// only the wrestler matching and a wrestler modifier of 2 it gives 20; with neither match it
    /// stays 10.
    /// </summary>
    int GetTechPoint(PosterData _pdata) {
        int val = _pdata.TrainingPoint;
        bool _wrestler_cond = false;
        if (_pdata.WrestlerToRecruit != null && _pdata.WrestlerToRecruit.WrestlerGroup == mWrestlerGroupID)
            _wrestler_cond = true;

        bool _move_color_cond = false;
        if (_pdata.AbilityColor == mCurrentAbilitGemType)
            _move_color_cond = true;

        if (_wrestler_cond && _move_color_cond)
            val *= mColorWrestlerModifier;
        else if (_wrestler_cond)
            val *= mWrestlerModifier;
        else if(_move_color_cond)
            val *= mColorModifier;

        return val;
    }

    /// <summary>
    /// Posters whose wrestler is not yet in the player's resources come before those already owned;
    /// a poster with no wrestler counts as not owned.
    /// </summary>
    int WrestlerToRecruit (KeyValuePair<PosterData,int> a, KeyValuePair<PosterData,int> b) {
        bool valA = true, valB = true;

        // Check if the value of a is already a selectable wrestler
        if (a.Key.WrestlerToRecruit != null)
            valA = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerFromFormId (a.Key.WrestlerToRecruit.ID) == null;

        // Check if the value of b is already a selectable wrestler
        if (b.Key.WrestlerToRecruit != null)
            valB = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerFromFormId (b.Key.WrestlerToRecruit.ID) == null;

        // Returns -1 to put a before b; two posters in the same state tie and defer to the next
        // criterion.
        if (valA && !valB)
            return -1;
        if (!valA && valB)
            return 1;

        return 0;
    }
}
