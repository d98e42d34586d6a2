/*
 * Collects the boosts that apply to each wrestler and turns them, together with link bonuses,
 * trainer buffs and rock-paper-scissors bonuses, into the numbers used in battle and in pre-battle
 * previews. InitLegalBoosts sorts boost data into legal, fight card and trophy lists.
 * GetWrestlerBoosts and UpdateFightBoosts then pick from those lists by wrestler group, game mode
 * and event type. Buff dictionaries are built per side, index 0 for the player and 1 for the
 * opponent: preview_buffs by UpdatePreviewBoosts outside battle, and buffs by UpdateFightBoosts in
 * battle while DevTrainer_Active is set. The Apply and Get methods either run those dictionaries
 * through GetWrestlerDamageBoostR15 in that mode, or otherwise add percentage values from
 * p1_boosts, p2_boosts and the link controller, so InitLegalBoosts and the buff builders must run
 * before these lookups change anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton whose lists every caller reaches through Instance or INST; Start only allocates them,
/// so they stay empty until InitLegalBoosts and UpdateFightBoosts fill them.
/// </summary>
public class BoostController : Singleton<BoostController> {

	/// <summary>
	/// Second name for the singleton Instance; both return the same object.
	/// </summary>
	public static BoostController INST
	{
		get { return Instance; }
	}

	/// <summary>
	/// Player-side battle boosts, rebuilt by UpdateFightBoosts and read by the non-R15 helpers for
	/// PlayerType.User and player 0.
	/// </summary>
	public List<BoostItem> p1_boosts;
	/// <summary>
	/// Opponent-side battle boosts; filled only when the opponent filter is not AI, and read by the
	/// non-R15 helpers only in PVP.
	/// </summary>
	public List<BoostItem> p2_boosts;
	/// <summary>
	/// Boosts usable by any wrestler of a matching group ID: saved one-time boosts, time-limited
	/// boosts inside their window, and table entries of other defined duration types.
	/// </summary>
	public List<BoostItem> legal_boosts;
	/// <summary>
	/// Boosts of the FightCard duration type, looked up by ID from the bonus IDs of fight card or
	/// faction feud slots.
	/// </summary>
	public List<BoostItem> fightcard_boosts;
	/// <summary>
	/// Boosts of the Trophy duration type, looked up by ID from the alliance trophy's boost list.
	/// </summary>
	public List<BoostItem> trophy_boosts;
    /// <summary>
    /// Holds the result of the last GetBoostCountOfWreslter lookup.
    /// </summary>
    private IEnumerable<BuffData> ActiveBuffs = new List<BuffData>();
	//per character build
	public List<Dictionary<string, Dictionary<string, BuffData>>> buffs;
	/// <summary>
	/// Same layout as buffs but built for the pre-battle preview; it stays null until
	/// UpdatePreviewBoosts creates it, and SetPreviewBoosts appends to it without creating it.
	/// </summary>
	public List<Dictionary<string, Dictionary<string, BuffData>>> preview_buffs;

	// Use this for initialization
	void Start () {
		// Allocates empty lists so the Clear and Add calls elsewhere do not meet null;
		// preview_buffs is not created here.
		p1_boosts = new List<BoostItem> ();
		p2_boosts = new List<BoostItem> ();
		legal_boosts = new List<BoostItem> ();
		fightcard_boosts = new List<BoostItem>();
		trophy_boosts = new List<BoostItem>();
        buffs = new List<Dictionary<string, Dictionary<string, BuffData>>>();
	}

	/// <summary>
	/// Rebuilds the legal, fight card and trophy lists from scratch: saved one-time boosts first,
	/// then every entry of the boost data table sorted by its duration type. Calling it again is
	/// harmless because all three lists are cleared first.
	/// </summary>
	public void InitLegalBoosts(){
		legal_boosts.Clear ();
		fightcard_boosts.Clear();
		trophy_boosts.Clear();

		// ========== Populate One Time Duration Use Boosts ==========
		InitOneTimeBoosts (PlayerInfoScript.Instance.SaveData.PlayerData.ActiveBoosts);


		// ========== Check All Boosts in Player's Inventory to See Which is Valid ==========
		for (int i = 0; i < BoostDataManager.Instance.GetDataCount(); i++) {
			BoostData tmp_data = BoostDataManager.Instance.GetData (i);
			bool is_valid = false;

			// An entry whose DurationType string is not an exact enum name is skipped entirely;
			// Enum.IsDefined with a string is case-sensitive.
			if (System.Enum.IsDefined (typeof(Boost_Duration_Type), tmp_data.DurationType)) {
				Boost_Duration_Type current_type = (Boost_Duration_Type)System.Enum.Parse (typeof(Boost_Duration_Type), tmp_data.DurationType);
				switch (current_type) {
				// One-time boosts enter legal_boosts only from the save data added above, so table
				// entries of that type are passed over.
				case Boost_Duration_Type.OneTime:
					continue;
				case Boost_Duration_Type.TimeLimited:
					// Both bounds are strict: the boost is legal only while server time is after
					// StartTime and before EndTime, not at either instant.
					if (TFUtils.ServerTimeUtc < tmp_data.EndTime && TFUtils.ServerTimeUtc > tmp_data.StartTime) {
						is_valid = true;
					}
					break;
				// Fight card and trophy boosts go to their own lists, and continue keeps them out
				// of legal_boosts.
				case Boost_Duration_Type.FightCard:
					BoostItem fightcard_boost = new BoostItem (tmp_data);
					fightcard_boosts.Add(fightcard_boost);
					continue;
				case Boost_Duration_Type.Trophy:
					BoostItem trophy_boost = new BoostItem (tmp_data);
					trophy_boosts.Add(trophy_boost);
					continue;
				// Any other defined duration type is always legal.
				default:
					is_valid = true;
					break;
				}

				if (is_valid) {
					BoostItem tmp_item = new BoostItem (tmp_data);
					legal_boosts.Add (tmp_item);
				}
			}
		}
	}

	/// <summary>
	/// Drops one-time and time-limited boosts whose end is already past server time; entries of
	/// other duration types stay.
	/// </summary>
	public void UpdateLegalBoosts(){
       
		for(int i = 0; i < legal_boosts.Count; ++i){
			BoostItem tmp_boost = legal_boosts[i];
			if (tmp_boost.duration_type == Boost_Duration_Type.OneTime || tmp_boost.duration_type == Boost_Duration_Type.TimeLimited) {
				if (TFUtils.ServerTimeUtc > tmp_boost.end) {
					legal_boosts.Remove (tmp_boost);
					// Stepping i back after Remove keeps the next element from being skipped,
					// since removal shifts every later item down one place.
					--i;
				}
			}
		}
	}

	/// <summary>
	/// Adds only the one-time entries of target_list to legal_boosts, sharing the same BoostItem
	/// objects; nothing checks whether an ID is already present.
	/// </summary>
	public void InitOneTimeBoosts(List<BoostItem> target_list){
		for (int i = 0; i < target_list.Count; ++i) {
			if (target_list [i].duration_type == Boost_Duration_Type.OneTime) {
				legal_boosts.Add (target_list [i]);
			}
		}
	}

	/// <summary>
	/// Writes the still-running one-time boosts back into target_list. It clears target_list, then
	/// prunes expired entries through UpdateLegalBoosts before copying, so expired boosts are not
	/// written back.
	/// </summary>
	public void SaveOneTimeBoosts(List<BoostItem> target_list){
		target_list.Clear ();

		UpdateLegalBoosts ();

		for (int i = 0; i < legal_boosts.Count; ++i) {
			if (legal_boosts [i].duration_type == Boost_Duration_Type.OneTime) {
				target_list.Add (legal_boosts[i]);
			}
		}
	}

	/// <summary>
	/// Turns boost data into a running one-time boost; data whose DurationType is undefined or is
	/// not OneTime is ignored.
	/// </summary>
	public void AddOneTimeBoost(BoostData data){

		if (System.Enum.IsDefined (typeof(Boost_Duration_Type), data.DurationType)) {
			Boost_Duration_Type tmp_type = (Boost_Duration_Type)System.Enum.Parse (typeof(Boost_Duration_Type), data.DurationType);
			if (tmp_type != Boost_Duration_Type.OneTime) {
				return;
			}
		} else {
			return;
		}

		BoostItem new_boost = new BoostItem (data);
		new_boost.start = TFUtils.ServerTimeUtc;
		// duration is counted in hours: a duration of 3 started at 10:00 server time ends at
		// 13:00, after which UpdateLegalBoosts removes it.
		new_boost.end = TFUtils.ServerTimeUtc.AddHours (new_boost.duration);

		legal_boosts.Add (new_boost);
	}

	/// <summary>
	/// Compares by ID only, so two different BoostItem objects with the same ID count as the same
	/// boost.
	/// </summary>
	public bool DoesBoostExistInList(List<BoostItem> target_list, BoostItem target_data){
		for (int i = 0; i < target_list.Count; ++i) {
			if (target_list[i].ID == target_data.ID) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Decides by event type whether a boost may apply now; only the PVE and PVP tags can exclude a
	/// boost, and any other event type is always allowed.
	/// </summary>
	public bool IsEventTypeLegal(BoostItem item){
		// In battle the PVP flag of the state data decides: PVE-only boosts are blocked in PVP,
		// and PVP-only boosts in any other battle.
		if (SceneFlowManager.Instance.GetCurrentScene () == SceneFlowManager.Scene.Battle) {
			if (PlayerInfoScript.Instance.StateData.IsPVP) {
				if (item.event_type == Boost_Event_Type.PVE) {
					return false;
				}
			} else {
				if (item.event_type == Boost_Event_Type.PVP) {
					return false;
				}
			}
		} else {
			// Outside battle the open screen decides: while the PVE prep screen exists PVP-only
			// boosts are blocked, otherwise PVE-only boosts are.
			PVEPrepScreenController pve_prep_screen = UIManager.Instance.TryGetScreen<PVEPrepScreenController> ();

			if (pve_prep_screen) {
				if (item.event_type == Boost_Event_Type.PVP) {
					return false;
				}
			} else {
				if (item.event_type == Boost_Event_Type.PVE) {
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Counts the legal boosts that share the wrestler's group and pass IsEventTypeLegal; a side
	/// whose trainer filter is AI always gets 0, matching GetWrestlerBoosts, which adds no legal
	/// boosts for it.
	/// </summary>
	public int GetWrestlerBoostsCount(WrestlerItem wrestler, bool isOpponent){
		if (GetTrainerFilterTypeByGameMode (isOpponent) == TrainerData.TrainerType.AI) {
			return 0;
		}

		int count = 0;
		for (int i = 0; i < legal_boosts.Count; ++i) {
			string group_id = wrestler.Form.GroupID;
			if (legal_boosts [i].groupID == group_id) {
				if (IsEventTypeLegal (legal_boosts [i])) {
					count++;
				}
			}
		}

		return count;
	}

	/// <summary>
	/// Tells whether the wrestler sits in slot group index of a fight card. Wrestlers is a flat
	/// array with each slot's positions laid out in order, so the start is the sum of the earlier
	/// SlotCount values: counts 1, 2, 3 and index 2 give slot_index 3, and positions 3 to 5 are
	/// checked.
	/// </summary>
	public bool CheckSlotIsFilled(FightCard target_card, WrestlerItem wrestler, int index){

		int slot_index = 0;
		for (int i = 0; i < index; i++) {
			slot_index += target_card.Slots[i].SlotCount;
		}
		if (target_card.Wrestlers.Length < slot_index) {
			return false;
		}

		for (int i = 0; i < target_card.Slots[index].SlotCount; ++i) {
			// An empty position ends the search with false, even if the wrestler would appear at a
			// later position of the same slot.
			if (target_card.Wrestlers[slot_index + i] == null) {
				return false;
			}
            
			if (target_card.Wrestlers[slot_index + i] == wrestler) {
				return true;
			}
		}

		return false;
	}

    /// <summary>
    /// Same walk as the fight card overload, but slot sizes come from the current faction feud and
    /// positions from the roster's wrestlers; with no current feud it returns false.
    /// </summary>
    public bool CheckSlotIsFilled(FactionFeudMember roster, WrestlerItem wrestler, int index)
    {
        if (FactionFeudManager.Instance.curFactionFeud == null)
        {
            return false;
        }
        int slot_index = 0;
        for (int i = 0; i < index; i++)
        {
            slot_index += FactionFeudManager.Instance.curFactionFeud.slots[i].SlotCount;
        }
        if (roster.wrestlers.Length < slot_index)
        {
            return false;
        }

        for (int i = 0; i < FactionFeudManager.Instance.curFactionFeud.slots[index].SlotCount; ++i)
        {
            if (roster.wrestlers[slot_index + i] == null)
            {
                return false;
            }

            if (roster.wrestlers[slot_index + i] == wrestler)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Returns an empty list, so opponents get no fight card boosts through GetWrestlerBoosts.
    /// </summary>
    public List<string> GetPVPOpponentFightCardBoosts()
    {
        List<string> ids = new List<string>();
        return ids;
    }
	/// <summary>
	/// Gathers the bonus IDs of every slot that holds the wrestler. Faction feud mode is checked
	/// before fight card mode, and IDs are appended once per matching slot, so repeats are
	/// possible.
	/// </summary>
	public List<string> GetCurrentFightCardBoosts(WrestlerItem wrestler){
		List<string> ids = new List<string>();

	    if (PlayerInfoScript.Instance.StateData.IsFactionFeud)
	    {
	        if (FactionFeudManager.Instance.curFactionFeud != null)
	        {
	            if (FactionFeudManager.Instance.curPlayerRoster != null)
	            {
	                var sloats = new List<FightCardSlotTemplateData>(FactionFeudManager.Instance.curFactionFeud.slots);
	                for (int i = 0; i < sloats.Count; i++)
	                {
	                    if (CheckSlotIsFilled(FactionFeudManager.Instance.curPlayerRoster, wrestler, i))
	                    {
	                        ids.AddRange(sloats[i].BonusIDs);
	                    }
	                }
	            }
	        }
	    }
        else if (PlayerInfoScript.Instance.StateData.IsFightCard)
        {
            QuestData curr_quest = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
            // The fight card is found through the league of the active quest; if no card is found
            // the list stays empty.
            FightCard fight_card = FightCardManager.Instance.GetFightCardOfLeagueID(curr_quest.League.ID);

            if (fight_card != null) {
				for (int i = 0; i < fight_card.Slots.Count; ++i) {
					if (CheckSlotIsFilled (fight_card, wrestler, i)) {
						ids.AddRange (fight_card.Slots [i].BonusIDs);
					}
				}
			}
		}

		return ids;
	}

	/// <summary>
	/// Gets the boosts that apply to the wrestler.
	/// </summary>
	/// <returns>The wrestler boosts.</returns>
	/// <param name="wrestler">Wrestler.</param>
	public List<BoostItem> GetWrestlerBoosts(WrestlerItem wrestler, bool is_fightcard = false, bool isOpponent = false){
		// Collection order is trophy boosts for the own side only, then skin boosts, fight card
		// slot bonuses, and finally legal boosts of the wrestler's group. Only the last step
		// checks for an ID already in the list, so the earlier steps can still add repeats.
		List<BoostItem> boosts = new List<BoostItem> ();

		if (!isOpponent) {
			AddTrophyBoosts (boosts);
		}

		AddSkinBoosts (boosts, wrestler);

		if (is_fightcard) {
			
			BoostItem boost;
			List<string> ids;
			if (!isOpponent) {
				ids = GetCurrentFightCardBoosts (wrestler);
			} else {
				// The opponent side asks for PVP opponent fight card boosts, which come back
				// empty.
				ids = GetPVPOpponentFightCardBoosts ();
			}
			for (int i = 0; i < ids.Count; ++i) {
				// IDs with no matching entry in fightcard_boosts are dropped.
				boost = GetFightCardNameInList (fightcard_boosts, ids [i]);

				if (boost != null) {
					boosts.Add (boost);
				}
			}
		}

		// A side whose trainer filter is AI receives no legal boosts; the player side, and a PVP
		// or faction feud opponent, do.
		if (GetTrainerFilterTypeByGameMode (isOpponent) != TrainerData.TrainerType.AI) {
			for (int i = 0; i < legal_boosts.Count; ++i) {
				string group_id = wrestler.Form.GroupID;

				if (legal_boosts [i].groupID == group_id && !DoesBoostExistInList (boosts, legal_boosts [i])) {
					if (IsEventTypeLegal (legal_boosts [i])) {
						boosts.Add (legal_boosts [i]);
					}
				}
			}
		}

		return boosts;
	}

	/// <summary>
	/// Finds a fight card boost by ID in fightcard_boosts and returns null when none matches, the
	/// same lookup as GetFightCardBoost.
	/// </summary>
	public BoostItem GetFightCardNameInList(List<BoostItem> target_list, string id){

		for (int i = 0; i < fightcard_boosts.Count; ++i) {
			if (id == fightcard_boosts [i].ID) {
				return fightcard_boosts [i];
			}
		}
		return null;
	}

	/// <summary>
	/// Replaces the battle buff list with a new empty one; any reference to the old list still sees
	/// its old contents.
	/// </summary>
	public void ClearAllBuffs(){
        buffs = new List<Dictionary<string, Dictionary<string, BuffData>>>();
    }

	/// <summary>
	/// Keys each boost's buff by the boost ID with Dictionary.Add, which throws on a key already
	/// present, so IDs must be unique within the dictionary, including against a link buff added
	/// earlier.
	/// </summary>
	public void UpdateBuffs(Dictionary<string, BuffData> _bufs, List<BoostItem> _boosts){
		foreach (BoostItem i in _boosts) {
			BuffData tmp_ = new BuffData (i);
			if (tmp_ != null) {
				_bufs.Add (i.ID, tmp_);
			}
		}
	}
		
	/// <summary>
	/// Unlike the boost overload, a link buff replaces any entry with the same link ID instead of
	/// throwing; a null link leaves the dictionary unchanged.
	/// </summary>
	public void UpdateBuffs(Dictionary<string, BuffData> _dict, LinkBonusItem _link){
		if (_link != null) {
			BuffData link_ = new BuffData (_link);
			if (link_ != null) {
				if (_dict.ContainsKey (_link.link_ID)) {
					_dict.Remove (_link.link_ID);
				}
				_dict.Add (_link.link_ID, link_);
			}
		}
	}

	/// <summary>
	/// Keys buffs by their own BuffID; as with boosts, a repeated ID makes Add throw.
	/// </summary>
	public void UpdateBuffs(Dictionary<string, BuffData> _bufs, List<BuffData> _new_buffs){
		foreach (BuffData i in _new_buffs) {
			_bufs.Add (i.BuffID, i);
		}
	}

	/// <summary>
	/// Adds or replaces the single entry under the key RPS; a bonus of 0 or below adds nothing and
	/// leaves any existing RPS entry in place.
	/// </summary>
	public void UpdateRPSBuffs(Dictionary<string, BuffData> _dict, float _rps_bonus, string _desc, string _descAI, Sprite _sp) {
		if (_rps_bonus > 0f) {
			BuffData rps_ = new BuffData ();
			rps_.SetRPSBuffData (_rps_bonus, _desc, _descAI, _sp);
			string r_id = "RPS";

			if (_dict.ContainsKey (r_id)) {
				_dict.Remove (r_id);
			}
			_dict.Add (r_id, rps_);
		}
	}
		
	/// <summary>
	/// Returns the preview buffs of one wrestler, looked up by group key in the side at _index,
	/// skipping buffs whose effect is None. It returns null when there is no preview, the side
	/// dictionary is null or the key is absent; only an empty list is checked, so _index must still
	/// be below the list count.
	/// </summary>
	public IEnumerable<BuffData> GetPreviewBuffs(int _index, string _ssgid){
		if (preview_buffs == null || preview_buffs.Count <= 0)
			return null;

		var _dict = preview_buffs[_index];
		if (_dict == null)
			return null;
		
		if (_dict.ContainsKey (_ssgid)) {
			List<BuffData> tmp_list = new List<BuffData> ();
			var tmp_dict = _dict [_ssgid];
			foreach (var i in tmp_dict) {
				if (i.Value.Effect != BuffData.BuffEffectType.None) {
					tmp_list.Add (i.Value);
				}
			}

			return tmp_list;
		}

		return null;
	}

	/// <summary>
	/// Returns the non-None buffs of the battle side at _index. Each side dictionary built by
	/// UpdateFightBoosts holds one wrestler, so GetFirstDictItem yields that wrestler's buffs.
	/// </summary>
	public IEnumerable<BuffData> GetCurrentBuffsInBattle(int _index){
		if (buffs == null || buffs.Count <= 0)
			return null;

		var _dict = buffs [_index];
		if (_dict == null)
			return null;

		List<BuffData> tmp_list = new List<BuffData> ();
		var tmp_dict = GetFirstDictItem (_dict);
		if (tmp_dict != null) {
			foreach (var i in tmp_dict) {
				if (i.Value.Effect != BuffData.BuffEffectType.None) {
					tmp_list.Add (i.Value);
				}
			}

			return tmp_list;
		}

		return null;
	}

	/// <summary>
	/// Preview counterpart of GetCurrentBuffsInBattle: it takes the first wrestler of the preview
	/// side at _index, so with several wrestlers on a side only the first group in enumeration
	/// order is returned.
	/// </summary>
	public List<BuffData> GetPreviewBuffs(int _index){
		if (preview_buffs == null || preview_buffs.Count <= 0)
			return null;

		var _dict = preview_buffs[_index];
		if (_dict == null)
			return null;

		List<BuffData> tmp_list = new List<BuffData> ();
		var tmp_dict = GetFirstDictItem (_dict);
		if (tmp_dict != null) {
			foreach (var i in tmp_dict) {
				if (i.Value.Effect != BuffData.BuffEffectType.None) {
					tmp_list.Add (i.Value);
				}
			}

			return tmp_list;
		}

		return null;
	}

	/// <summary>
	/// Chooses which trainer buffs count for a side: the own side is always User, and the opponent
	/// is User in PVP and faction feud and AI in any other mode.
	/// </summary>
	public TrainerData.TrainerType GetTrainerFilterTypeByGameMode(bool _is_opponent){
		if (_is_opponent) {
			if (PlayerInfoScript.Instance.StateData.IsPVP) {
				return TrainerData.TrainerType.User;
			} else if (PlayerInfoScript.Instance.StateData.IsFactionFeud)
			{
			    return TrainerData.TrainerType.User;
            } else {
				return TrainerData.TrainerType.AI;
			}
		} else {
			return TrainerData.TrainerType.User;
		}
	}

	/// <summary>
	/// Builds one preview side. Each wrestler in _p1 gets a buff dictionary holding the link buff,
	/// its boosts, its filtered trainer buffs and, if it beats any wrestler in _p2, an RPS buff;
	/// the dictionaries are keyed by group ID and appended together as one entry of preview_buffs.
	/// </summary>
	public void SetPreviewBoosts(WrestlerItem[] _p1, WrestlerItem[] _p2, LinkBonusItem _link_Buff, bool _is_fightcard, bool isOpponent){
		var ss_bufs = new Dictionary<string, Dictionary<string, BuffData>> (); // <SS_ID, BuffDict>
		if (_p1 != null) {
			for (int i = 0; i < _p1.Length; ++i) {
				var ch_bufs = new Dictionary<string, BuffData> (); // <Link_ID/ Boost_ID, BuffParam>
				// Stops at the first empty slot, so wrestlers after a gap are not previewed.
				if (_p1 [i] == null)
					break;

				if (_link_Buff != null) {
					BuffData tmp = new BuffData(_link_Buff);
					// The link buff goes in first, so a boost or trainer buff with the same ID
					// afterwards would make Dictionary.Add throw.
					ch_bufs.Add (_link_Buff.link_ID, tmp);
				}

				var boosts = GetWrestlerBoosts (_p1 [i], _is_fightcard, isOpponent);
				UpdateBuffs (ch_bufs, boosts);
				var trainer_buffs = TrainerDataManager.Instance.GetActiveBuff (_p1 [i], true);
				trainer_buffs = TrainerDataManager.Instance.GetFilteredBuff (trainer_buffs, GetTrainerFilterTypeByGameMode(isOpponent));
				if (trainer_buffs != null) {
					UpdateBuffs (ch_bufs, trainer_buffs);
				}
				if (_p2 != null) {
					bool is_strong = false;
					for (int j = 0; j < _p2.Length; ++j) {
						// One opposing wrestler this one is strong against is enough; the break
						// below stops after the first RPS entry.
						is_strong = RPS.IsStrongAgainst (_p1 [i], _p2 [j]);
                        if (is_strong) {
							var data = TrainerBuffDescDataManager.Instance.GetData ("RPS_Dmg_Perc");
							// The bonus is read for the ID of the wrestler's first stable and
							// scaled by 0.01, so a bonus of 15 becomes 0.15, which
							// GetWrestlerDamageBoostR15 treats as +15 percent.
							float val = RPSDataManager.Instance.GetRPSBonus(_p1[i].Form.Stables[0].ID) * 0.01f; 

							BuffData tmp = new BuffData ();
							if (data != null) {
								tmp.SetRPSBuffData (val, LORNETIALocalization.Get (data.desc), LORNETIALocalization.Get (data.descAI), _p1[i].GetClassGemSprite());
							}
							ch_bufs.Add ("RPS", tmp);
							break;
						}	
					}
				}
				// Dictionary.Add throws if two wrestlers in _p1 share a group ID.
				ss_bufs.Add (_p1 [i].Form.GroupID, ch_bufs);
			}

			// The side is appended even when no wrestler was added, so each call with a non-null
			// _p1 adds exactly one entry.
			preview_buffs.Add (ss_bufs);
		}
	}

	/// <summary>
	/// Rebuilds preview data from scratch: InitLegalBoosts refreshes the boost lists, then the
	/// player side becomes preview index 0 and the opponent side index 1, the indices
	/// GetWrestlerDamageBoostR15 and GetBoostCountOfWreslter read.
	/// </summary>
	public void UpdatePreviewBoosts(WrestlerItem[] ss_player, WrestlerItem[] ss_opponent, bool is_fightcard = false){

		InitLegalBoosts ();
		preview_buffs = new List<Dictionary<string, Dictionary<string, BuffData>>> ();

		SetPreviewBoosts (ss_player, ss_opponent, Singleton<LinkBonusController>.Instance.p1_active_link, is_fightcard, false);
		// The roles are swapped for the opponent: its wrestlers are checked against the player's
		// for RPS, and isOpponent true applies the opponent's trainer filter and boost rules.
		SetPreviewBoosts (ss_opponent, ss_player, Singleton<LinkBonusController>.Instance.p2_active_link, is_fightcard, true);


	}

	/// <summary>
	/// Rebuilds battle boosts from the current game: it clears both lists, adds trophy boosts to
	/// player 1, skin boosts to both, fight card bonuses to player 1, then legal boosts by group.
	/// With DevTrainer_Active set it also builds buffs, index 0 for player 1 and 1 for player 2,
	/// before refreshing stats, and at the end both rows of move tiles are redrawn. Only
	/// legal_boosts is read here, so InitLegalBoosts must have run first.
	/// </summary>
	public void UpdateFightBoosts(bool init = true, bool is_fightcard = false){
		PlayerState[] players = WPGame.Instance.Players;
		p1_boosts.Clear ();
		p2_boosts.Clear ();
		ClearAllBuffs ();

		AddTrophyBoosts (p1_boosts);

		AddSkinBoosts (p1_boosts, players [0].Wrestler);
		AddSkinBoosts (p2_boosts, players [1].Wrestler);

		if (is_fightcard) {
			
			WrestlerItem p1_wrestler = WPGame.Instance.Players[0].Wrestler;
			var ids = GetCurrentFightCardBoosts (p1_wrestler);
			// Fight card slot bonuses go to player 1 only.
			PopulateFightCardBoosts (ids);
		}

		//The main loop that sets the boosts for each player
        for (int i = 0; i < players.Length; ++i)
        {
			// A null player ends the loop, so any later player is skipped.
			if (players[i] == null)
				break;
			

			// Index 0 takes matching legal boosts into p1_boosts; any other index adds them to
			// p2_boosts only when the opponent filter is not AI, in PVP or faction feud. Both
			// paths skip IDs already present and boosts that fail IsEventTypeLegal.
			for (int j = 0; j < legal_boosts.Count; ++j) {
				string group_id = players [i].Wrestler.Form.GroupID;
				if (i == 0) {
					if (legal_boosts [j].groupID == group_id && !DoesBoostExistInList (p1_boosts, legal_boosts [j])) {
						if (IsEventTypeLegal (legal_boosts [j])) {
							p1_boosts.Add (legal_boosts [j]);
						}
					}
				} else if (GetTrainerFilterTypeByGameMode(true) != TrainerData.TrainerType.AI) {
					if (legal_boosts [j].groupID == group_id && !DoesBoostExistInList (p2_boosts, legal_boosts [j])) {
						if (IsEventTypeLegal (legal_boosts [j])) {
							p2_boosts.Add (legal_boosts [j]);
						}
					}
				}
			}

           //if the trainer dev mode is off
			if (!UIManager.Instance.DevTrainer_Active) {

				
				// Without DevTrainer_Active, stats are refreshed per player inside this loop,
				// right after that player's boosts are set.
				if(init){
					players [i].UpdateStats ();
				}
			}
		}

		// This branch builds the battle buff dictionaries from the finished boost lists, so it has
		// to follow the loop above.
		if (UIManager.Instance.DevTrainer_Active) {
			TrainerBuffDescData data = TrainerBuffDescDataManager.Instance.GetData ("RPS_Dmg_Perc");
			List<BuffData> trainer_buffs = null;

			Dictionary<string, Dictionary<string, BuffData>> _ss_bufs = null;
			Dictionary<string, BuffData> _ch_bufs = null;
			
			//p1
			_ss_bufs = new Dictionary<string, Dictionary<string, BuffData>> ();
			_ch_bufs = new Dictionary<string, BuffData> ();
			UpdateBuffs (_ch_bufs, p1_boosts);
			WrestlerItem wrestler = Singleton<WPGame>.Instance.Players [0].Wrestler;
			trainer_buffs = TrainerDataManager.Instance.GetActiveBuff (wrestler, true);
			// Player 1's trainer buffs always use the User filter, while player 2 uses the
			// game-mode filter below.
			trainer_buffs = TrainerDataManager.Instance.GetFilteredBuff (trainer_buffs, TrainerData.TrainerType.User);
			if (trainer_buffs != null) {
				UpdateBuffs (_ch_bufs, trainer_buffs);
			}
			if (Singleton<LinkBonusController>.Instance.p1_active_link != null) {
				UpdateBuffs (_ch_bufs, Singleton<LinkBonusController>.Instance.p1_active_link);
			}
			// The RPS entry is added only when the rock-paper-scissors feature version is 1 or
			// above and this player is strong against some other player.
			if (IsRPSBonusActive (0)) {
				UpdateRPSBuffs (_ch_bufs, RPSDataManager.Instance.GetRPSBonus(wrestler.Form.Stables[0].ID) * 0.01f, data.desc, data.descAI, wrestler.GetClassGemSprite());
			}
			_ss_bufs.Add (wrestler.Form.GroupID, _ch_bufs);
			// Player 1's buffs become index 0, the attacker index the R15 wrappers use for
			// PlayerType.User.
			buffs.Add (_ss_bufs);

			//p2
			_ss_bufs = new Dictionary<string, Dictionary<string, BuffData>> ();
			_ch_bufs = new Dictionary<string, BuffData> ();

			UpdateBuffs (_ch_bufs, p2_boosts);
			wrestler = Singleton<WPGame>.Instance.Players [1].Wrestler;
			trainer_buffs = TrainerDataManager.Instance.GetActiveBuff (wrestler, true);
			trainer_buffs = TrainerDataManager.Instance.GetFilteredBuff (trainer_buffs, GetTrainerFilterTypeByGameMode(true));
			if (trainer_buffs != null) {
				UpdateBuffs (_ch_bufs, trainer_buffs);
			}
			if (Singleton<LinkBonusController>.Instance.p2_active_link != null) {
				UpdateBuffs (_ch_bufs, Singleton<LinkBonusController>.Instance.p2_active_link);
			}
            if (IsRPSBonusActive(1))
            {
                UpdateRPSBuffs(_ch_bufs, RPSDataManager.Instance.GetRPSBonus(wrestler.Form.Stables[0].ID) * 0.01f, data.desc, data.descAI, wrestler.GetClassGemSprite());
            }
			_ss_bufs.Add (wrestler.Form.GroupID, _ch_bufs);
			// Player 2's buffs become index 1, the attacker index for PlayerType.Opponent.
			buffs.Add (_ss_bufs);

			// Stats are refreshed only after both buff entries exist; GetWrestlerDamageBoostR15
			// returns values unchanged while buffs holds fewer entries than the indices it is
			// given.
			if (init) {
				foreach (PlayerState player in players) {
					player.UpdateStats ();
				}
			}
		}

		// Move tiles for both sides are redrawn even when init is false.
		BattleHudController.Instance.PopulateMoveTiles (PlayerType.User);
		BattleHudController.Instance.PopulateMoveTiles (PlayerType.Opponent);
	}

    /// <summary>
    /// True when the feature version is at least 1 and the player at _index is strong against any
    /// other player by RPS.IsStrongAgainst; the player's own slot is skipped.
    /// </summary>
    private bool IsRPSBonusActive(int _index)
	{
		if (WPGame.Feature_RockPaperScissors_Version >= 1)
		{
			WrestlerItem _wrestler = WPGame.Instance.Players[_index].Wrestler;
            for (int i = 0; i < WPGame.Instance.Players.Length; ++i)
            {
                if (i == _index)
                {
                    continue;
                }
                WrestlerItem _enemy = WPGame.Instance.Players[i].Wrestler;
                bool is_strong = RPS.IsStrongAgainst(_wrestler, _enemy);
                if (is_strong)
                {
                    return true;
                }
			}
		}

		return false;
	}

	//Helper function to get boost item of a certain type
	public List<BoostItem> GetBoostItemOfType(List<BoostItem> target_list, string target_type){
		List<BoostItem> item_list = new List<BoostItem> ();

		for (int i = 0; i < target_list.Count; ++i) {
			if (System.Enum.IsDefined (typeof(Boost_Bonus_Types), target_type)) {
				Boost_Bonus_Types tmp_type = (Boost_Bonus_Types)System.Enum.Parse (typeof(Boost_Bonus_Types), target_type);
				if (target_list [i].bonus_type == tmp_type) {
					item_list.Add (target_list[i]);
				}
			}
			if (System.Enum.IsDefined (typeof(Boost_Event_Type), target_type)) {
				Boost_Event_Type tmp_type = (Boost_Event_Type)System.Enum.Parse (typeof(Boost_Event_Type), target_type);
				if (target_list [i].event_type == tmp_type) {
					item_list.Add (target_list[i]);
				}
			}
			if (System.Enum.IsDefined (typeof(Boost_Duration_Type), target_type)) {
				Boost_Duration_Type tmp_type = (Boost_Duration_Type)System.Enum.Parse (typeof(Boost_Duration_Type), target_type);
				if (target_list [i].duration_type == tmp_type) {
					item_list.Add (target_list[i]);
				}
			}
		}
		return item_list;
	}

	/// <summary>
	/// Counts the preview buffs of a wrestler found by its SSGroup ID, reading preview side 1 for
	/// the opponent and 0 otherwise; it returns 0 without a UI manager or preview data, and the
	/// buffs found stay in ActiveBuffs.
	/// </summary>
	public int GetBoostCountOfWreslter(WrestlerItem wrestlerItem, bool isOpponent = false){
		int _count = 0;
		if (UIManager.HasInstance) {
            ActiveBuffs = null;
            if (BoostController.HasInstance)
            {
                int _index = 0;
                if (isOpponent)
                {
                    _index = 1;
                }
                ActiveBuffs = BoostController.Instance.GetPreviewBuffs(_index, wrestlerItem.Form.SSGroup.ID);
                if (ActiveBuffs != null)
                {
                    foreach (BuffData _bufs in ActiveBuffs)
                        _count++;
                }
            }
		}
		return _count;
	}

	/// <summary>
	/// Sums the integer value1 of Health boosts for the side. The player uses p1_boosts, the
	/// opponent uses p2_boosts only in PVP, and any other opponent gets no bonus. With
	/// return_raw_value the percent sum is returned; otherwise health is scaled, e.g. 200 with 15
	/// gives 200 × 1.15 = 230 before rounding up.
	/// </summary>
	public int ApplyBoostHealth(PlayerType player, int health, bool return_raw_value = false){
		if (UIManager.Instance.DevTrainer_Active) {
		}

		List<BoostItem> boosts = null;
		if (player == PlayerType.User) {
			boosts = p1_boosts;
		} else if (PlayerInfoScript.Instance.StateData.IsPVP) {
			boosts = p2_boosts;
		} else {
			return return_raw_value ? 0 : health;
		}

		if (boosts == null) {
			return return_raw_value ? 0 : health;
		}
		int total_boost = 0;
		for (int i = 0; i < boosts.Count;++i) {
			int bonus = 0;
			if (boosts [i].bonus_type == Boost_Bonus_Types.Health) {
				// A value1 that is not an int is skipped rather than converted.
				if (boosts [i].value1.GetType () != typeof(int)) {
					continue;
				} else {
					bonus = (int)boosts [i].value1;
				}
				total_boost += bonus;
			}
		}

		if (return_raw_value) {
			return total_boost;
		} else {
			return Mathf.CeilToInt (health * (1 + total_boost * 0.01f));
		}
	}


	/// <summary>
	/// Rolls each ChanceToRegainHealth boost of player 1 separately and sums the value1 of those
	/// that succeed; an injured player 1 gets 0.
	/// </summary>
	public int GetBoostHealthRegen(){
		if (UIManager.Instance.DevTrainer_Active) {
		}

        if (WPGame.Instance.Players[0].Wrestler.IsInjured())
        {
            return 0;
        }
		List<BoostItem> boosts = null;
		boosts = p1_boosts;

		if (boosts == null) {
			return 0;
		}

		int total_boost = 0;
		for (int i = 0; i < boosts.Count;++i) {
			int bonus = 0;
			if (boosts [i].bonus_type == Boost_Bonus_Types.ChanceToRegainHealth) {
				if (boosts [i].value1.GetType () == typeof(int)) {
					bonus = (int)boosts [i].value1;
				}

				int min_chance = 0;
				// A non-int value2 counts as 0, which skips the boost below.
				if (boosts [i].value2.GetType () != typeof(int)) { 
					min_chance = 0;
				} else {
					min_chance = (int)boosts [i].value2;
				}

				if (min_chance == 0) {
					continue;
				}

				// Random.Range with ints excludes the upper bound, so the roll is 0 to 100
				// inclusive; the boost fires when the roll is at most min_chance, so min_chance 30
				// succeeds on 31 of 101 results.
				int chance = Random.Range (0, 100 + 1);

				if (chance > min_chance) {
					continue;
				}

				total_boost += bonus;
			}
		}
		return total_boost;
	}

	/// <summary>
	/// Sums ExtraMP boosts for the side whose value2 is the requested gem colour or Rainbow; an
	/// entry with a non-GemType value2 adds nothing. Sides are chosen as in ApplyBoostHealth.
	/// </summary>
	public int GetBoostExtraMP(PlayerType player, GemType gem_color){
		if (UIManager.Instance.DevTrainer_Active) {
		}

		List<BoostItem> boosts = null;
		if (player == PlayerType.User) {
			boosts = p1_boosts;
		} else if (PlayerInfoScript.Instance.StateData.IsPVP) {
			boosts = p2_boosts;
		} else {
			return 0;
		}

		if (boosts == null) {
			return 0;
		}
		int total_boost = 0;
		
		for (int i = 0; i < boosts.Count; ++i) {
			int bonus = 0;
			if (boosts [i].bonus_type == Boost_Bonus_Types.ExtraMP) {
				if (boosts [i].value1.GetType () != typeof(int)) {
					continue;
				} else {
					bonus = (int)boosts [i].value1;
				}

				if (boosts [i].value2.GetType () != typeof(GemType)) {
					bonus = 0;
				} else if ((GemType)boosts [i].value2 != gem_color && (GemType)boosts [i].value2 != GemType.Rainbow) {
					bonus = 0;
				}
					
				total_boost += bonus;
			}
		}
		return total_boost;
	}

	/// <summary>
	/// Reduces an ability cost by the AbilityCostReduce boosts in target_list whose group matches
	/// groupID. The percent sum is capped at 100, then the cost is scaled by what remains and
	/// rounded up: cost 7 with 30 gives 7 × 0.70 = 4.9, so 5.
	/// </summary>
	public int ApplyBoostAbilityCostReduce(List<BoostItem> target_list, string groupID, int cost, bool return_raw_value = false){
		if (UIManager.Instance.DevTrainer_Active) {
		}

		if (target_list == null) {
			return return_raw_value ? 0 : cost;
		}

		int total_boost = 0;

		for (int i = 0; i < target_list.Count; ++i) {
			if (target_list [i].bonus_type == Boost_Bonus_Types.AbilityCostReduce && groupID == target_list[i].groupID) {
				if (target_list [i].value1.GetType () != typeof(int)) {
					continue;
				}
				total_boost += (int)target_list [i].value1;
				if (total_boost > 100) {
					total_boost = 100;
				}
			}
		}

		if (return_raw_value) {
			return total_boost;
		} else {
			total_boost = 100 - total_boost;
			if (total_boost < 0) {
				total_boost = 0;
			}
		}

		float ret_cost =  Mathf.CeilToInt (cost * (total_boost * 0.01f));
		// The result is never below 1, even for cost 0 or a full 100 percent reduction.
		if (ret_cost <= 1) {
			ret_cost = 1;
		}
		return (int)ret_cost;
	}

	/// <summary>
	/// Same formula over the side's whole boost list with no group filter; sides are chosen as in
	/// ApplyBoostHealth.
	/// </summary>
	public int ApplyBoostAbilityCostReduce(PlayerType player, int cost, bool return_raw_value = false){
		if (UIManager.Instance.DevTrainer_Active) {
		}

		List<BoostItem> boosts = null;
		if (player == PlayerType.User) {
			boosts = p1_boosts;
		} else if (PlayerInfoScript.Instance.StateData.IsPVP) {
			boosts = p2_boosts;
		} else {
			return return_raw_value ? 0 : cost;
		}

		if (boosts == null) {
			return return_raw_value ? 0 : cost;
		}

		int total_boost = 0;

		for (int i = 0; i < boosts.Count; ++i) {
			if (boosts [i].bonus_type == Boost_Bonus_Types.AbilityCostReduce) {
				if (boosts [i].value1.GetType () != typeof(int)) {
					continue;
				}
				total_boost += (int)boosts [i].value1;
				if (total_boost > 100) {
					total_boost = 100;
				}
			}
		}

		if (return_raw_value) {
			return total_boost;
		} else {
			total_boost = 100 - total_boost;
			if (total_boost < 0) {
				total_boost = 0;
			}
		}

		float ret_cost =  Mathf.CeilToInt (cost * (total_boost * 0.01f));
		if (ret_cost <= 1) {
			ret_cost = 1;
		}
		return (int)ret_cost;
	}

	/// <summary>
	/// Sums TagCounterReduce values for a player state; the side is found by comparing it with
	/// player 0, and a non-PVP opponent gets 0.
	/// </summary>
	public int GetBoostTagCounterReduce(PlayerState player){
		if (UIManager.Instance.DevTrainer_Active) {
		}

		List<BoostItem> boosts = null;
		if (player == Singleton<WPGame>.Instance.Players [0]) {
			boosts = p1_boosts;
		} else {
			if (PlayerInfoScript.Instance.StateData.IsPVP) {
				boosts = p2_boosts;
			} else
				return 0;
		}

		if (boosts == null) {
			return 0;
		}
		int total_boost = 0;

		for (int i = 0; i < boosts.Count; ++i) {
			if (boosts [i].bonus_type == Boost_Bonus_Types.TagCounterReduce) {
				if (boosts [i].value1.GetType () != typeof(int)) {
					continue;
				}
				total_boost += (int)boosts [i].value1;
			}
		}
		return total_boost;
	}

	/// <summary>
	/// The sign of notchCount picks the side: a positive value reads p1_boosts, and zero or a
	/// negative value reads p2_boosts in PVP only. The sum is negated in the second case, so those
	/// boosts push the other way.
	/// </summary>
	public int GetBoostPinMovementModifier(int notchCount){
		List<BoostItem> boosts = null;
		if (notchCount > 0) {
			boosts = p1_boosts;
		} else {
			if (PlayerInfoScript.Instance.StateData.IsPVP) {
				boosts = p2_boosts;
			} else
				return 0;
		}

		if (boosts == null) {
			return 0;
		}
		int total_boost = 0;
		
		for (int i = 0; i < boosts.Count; ++i) {
			if (boosts [i].bonus_type == Boost_Bonus_Types.PinBarMovementModifier) {
				if (boosts [i].value1.GetType () != typeof(int)) {
					continue;
				}
				total_boost += (int)boosts [i].value1;
			}else if (boosts [i].bonus_type == Boost_Bonus_Types.DangerPinBarMovementModifier) {
				// Danger modifiers count only when the other side's HP, cast to int, is 0: the
				// opponent's HP for positive notchCount and the user's HP for negative notchCount.
				if(notchCount > 0 && (int)Singleton<WPGame>.Instance.Players[(int)PlayerType.Opponent].HP != 0)
					continue;

				if(notchCount < 0 && (int)Singleton<WPGame>.Instance.Players[(int)PlayerType.User].HP != 0)
					continue;

				if (boosts [i].value1.GetType () != typeof(int)) {
					continue;
				}
				total_boost += (int)boosts [i].value1;
			}
		}
		return notchCount <= 0 ? -1 * total_boost : total_boost;
	}

    /// <summary>
    /// Picks the player's or opponent's wrestler and passes the side on to GetWrestlerDamageBoost.
    /// </summary>
    public float ApplyDamage(PlayerType player_type, float damage, bool _secondly, GemType gem_type = GemType.None, int rps_mod = 0)
    {
		bool is_p2 = player_type == PlayerType.Opponent;
		WrestlerItem wrestler = is_p2 ? WPGame.Instance.Players [1].Wrestler : WPGame.Instance.Players [0].Wrestler;
		return GetWrestlerDamageBoost (wrestler, damage, _secondly, gem_type, is_p2, rps_mod);
	}

	/// <summary>
	/// Each R15 wrapper below passes its own side as the attacker index and the other side as the
	/// defender index (0 and 1 for the user, 1 and 0 for the opponent) with one fixed effect type.
	/// This one passes gem_type both as the gem and as the move colour.
	/// </summary>
	public int ApplyMoveDamage(PlayerType player_type, float damage, GemType gem_type, AbilityType move_type, bool _secondly){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.MoveEffectImprove, WPGame.Instance.Players [1].Wrestler, damage, _secondly, gem_type, GemModifier.None, gem_type, move_type);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.MoveEffectImprove, WPGame.Instance.Players [0].Wrestler, damage, _secondly, gem_type, GemModifier.None, gem_type, move_type);
		}
	}

	public int ApplyStealHealth(PlayerType player_type, float damage, bool _secondly){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.MoveStealImprove, WPGame.Instance.Players [1].Wrestler, damage, _secondly);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.MoveStealImprove, WPGame.Instance.Players [0].Wrestler, damage, _secondly);
		}
	}

	public int ApplyStealGem(PlayerType player_type, float damage, GemModifier mod_gem, bool _secondly){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.MoveStealGemImprove, WPGame.Instance.Players [1].Wrestler, damage, _secondly, GemType.None, mod_gem);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.MoveStealGemImprove, WPGame.Instance.Players [0].Wrestler, damage, _secondly, GemType.None, mod_gem);
		}
	}

	public int ApplyHeal(PlayerType player_type, float damage, bool _secondly){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.MoveHealImprove, WPGame.Instance.Players [1].Wrestler, damage, _secondly);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.MoveHealImprove, WPGame.Instance.Players [0].Wrestler, damage, _secondly);
		}
	}

	public int ApplyBleed(PlayerType player_type, float damage, bool _secondly){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.MoveBleedImprove, WPGame.Instance.Players [1].Wrestler, damage, _secondly);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.MoveBleedImprove, WPGame.Instance.Players [0].Wrestler, damage, _secondly);
		}
	}

	/// <summary>
	/// With fewer than two players the count is returned unchanged.
	/// </summary>
	public int ApplyGemModifierEffectBoost(PlayerType player_type, int count, bool _secondly, GemModifier gem_mod){
        if (Singleton<WPGame>.Instance.Players.Length < 2)
        {
            return count;
        }
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.GemEffectImprove, WPGame.Instance.Players [1].Wrestler, count, _secondly, GemType.None, gem_mod);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.GemEffectImprove, WPGame.Instance.Players [0].Wrestler, count, _secondly, GemType.None, gem_mod);
		}
	}

	public int ApplyDestroyGemCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod = GemModifier.None){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.GemDestroy, WPGame.Instance.Players [1].Wrestler, count, _secondly, gem_type, gem_mod);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.GemDestroy, WPGame.Instance.Players [0].Wrestler, count, _secondly, gem_type, gem_mod);
		}
	}

	public int ApplyDestroyGemAreaCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod = GemModifier.None){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.GemDestroyArea, WPGame.Instance.Players [1].Wrestler, count, _secondly, gem_type, gem_mod);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.GemDestroyArea, WPGame.Instance.Players [0].Wrestler, count, _secondly, gem_type, gem_mod);
		}
	}

	public int ApplyDestroyGemLineCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod = GemModifier.None){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.GemDestroyLine, WPGame.Instance.Players [1].Wrestler, count, _secondly, gem_type, gem_mod);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.GemDestroyLine, WPGame.Instance.Players [0].Wrestler, count, _secondly, gem_type, gem_mod);
		}
	}

	/// <summary>
	/// Uses the same GemDestroy effect as ApplyDestroyGemCount, so both read the same buffs.
	/// </summary>
	public int ApplyDestroyRandomGemCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod = GemModifier.None){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.GemDestroy, WPGame.Instance.Players [1].Wrestler, count, _secondly, gem_type, gem_mod);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.GemDestroy, WPGame.Instance.Players [0].Wrestler, count, _secondly, gem_type, gem_mod);
		}
	}

	public int ApplyModGemCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.Generate, WPGame.Instance.Players [1].Wrestler, count, _secondly, gem_type, gem_mod);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.Generate, WPGame.Instance.Players [0].Wrestler, count, _secondly, gem_type, gem_mod);
		}
	}

	public int ApplyGemDamage(PlayerType player_type, int damage, bool _secondly, GemType gem_type, GemModifier gem_mod){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.GemDamage, WPGame.Instance.Players [1].Wrestler, damage, _secondly, gem_type, gem_mod);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.GemDamage, WPGame.Instance.Players [0].Wrestler, damage, _secondly, gem_type, gem_mod);
		}
	}

	public int ApplyModGemAreaCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.GenerateArea, WPGame.Instance.Players [1].Wrestler, count, _secondly, gem_type, gem_mod);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.GenerateArea, WPGame.Instance.Players [0].Wrestler, count, _secondly, gem_type, gem_mod);
		}
	}

	public int ApplyModGemLineCount(PlayerType player_type, int count, bool _secondly, GemType gem_type, GemModifier gem_mod){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.GenerateLine, WPGame.Instance.Players [1].Wrestler, count, _secondly, gem_type, gem_mod);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.GenerateLine, WPGame.Instance.Players [0].Wrestler, count, _secondly, gem_type, gem_mod);
		}
	}

	/// <summary>
	/// The charge and drop-rate wrappers pass _secondly as false.
	/// </summary>
	public int ApplyMoveChargeCount(PlayerType player_type, int count, GemType gem_type){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.Charge, WPGame.Instance.Players [1].Wrestler, count, false, gem_type);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.Charge, WPGame.Instance.Players [0].Wrestler, count, false, gem_type);
		}
	}

	/// <summary>
	/// The submission wrappers pass AbilityType.Submission and the move colour, with no gem type.
	/// </summary>
	public int ApplySubmissionDamage(PlayerType player_type, int count, GemType _move_col){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.MoveSubmissionDamage, WPGame.Instance.Players [1].Wrestler, count, false, GemType.None, GemModifier.None, _move_col, AbilityType.Submission);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.MoveSubmissionDamage, WPGame.Instance.Players [0].Wrestler, count, false, GemType.None, GemModifier.None, _move_col, AbilityType.Submission);
		}
	}

	public int ApplySubmissionTurn(PlayerType player_type, int count, GemType _move_col){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.MoveSubmissionTurn, WPGame.Instance.Players [1].Wrestler, count, false, GemType.None, GemModifier.None, _move_col, AbilityType.Submission);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.MoveSubmissionTurn, WPGame.Instance.Players [0].Wrestler, count, false, GemType.None, GemModifier.None, _move_col, AbilityType.Submission);
		}
	}

	public int ApplyDropRate(PlayerType player_type, int base_rate, GemType gem_type){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.Droprate, WPGame.Instance.Players [1].Wrestler, base_rate, false, gem_type);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.Droprate, WPGame.Instance.Players [0].Wrestler, base_rate, false, gem_type);
		}
	}

	public int ApplyInitialDropRate(PlayerType player_type, int base_rate, GemType gem_type){
		if (IsOpponent (player_type)) {
			return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.StartDroprate, WPGame.Instance.Players [1].Wrestler, base_rate, false, gem_type);
		} else {
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.StartDroprate, WPGame.Instance.Players [0].Wrestler, base_rate, false, gem_type);
		}
	}

    /// <summary>
    /// Player 1 in the players array counts as the opponent, and the result is raised to at least
    /// 1.
    /// </summary>
    public float ApplyDamage(PlayerState player, float damage, GemType gem_type = GemType.None, int rps_mod = 0, GemModifier gem_mod = GemModifier.None)
    {
        bool isOpponent = player == WPGame.Instance.Players[1];
        int result = GetWrestlerDamageBoost (player.Wrestler, damage, false, gem_type, isOpponent, rps_mod, gem_mod);
		if (result < 1) {
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// With DevTrainer_Active set, health goes through the R15 Health buffs. Otherwise link and
	/// boost percents are requested raw, added, and applied once: health 1000 with 5 and 10 gives
	/// 1000 × 1.15 = 1150 before rounding up.
	/// </summary>
	public int ApplyHealth(PlayerType player, int health){
		if (UIManager.Instance.DevTrainer_Active) {
			if (IsOpponent (player)) {
				return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.Health, WPGame.Instance.Players [1].Wrestler, health, false);
			} else {
				return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.Health, WPGame.Instance.Players [0].Wrestler, health, false);
			}
		}

		int link = LinkBonusController.Instance.ApplyLinkHealth(player, health, true);
		int boost = ApplyBoostHealth(player, health, true);
		int total_percent = link + boost;

		return Mathf.CeilToInt(health * (1 + total_percent * 0.01f));
	}

	/// <summary>
	/// Returns only the amount to add. With DevTrainer_Active set, current HP runs through the
	/// ChanceToRegainHealth buffs and is subtracted again, e.g. 400 HP plus an absolute 20 gives
	/// 420 − 400 = 20; otherwise link and boost regen are summed.
	/// </summary>
	public int GetHealthRegen() {
		if (UIManager.Instance.DevTrainer_Active) {
			if (WPGame.Instance.Players [0].Wrestler.IsInjured ()) {
				return 0;
			}
			int hp = (int)WPGame.Instance.Players [0].HP;
			return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.ChanceToRegainHealth, WPGame.Instance.Players [0].Wrestler, (float)hp, false) - hp;
		}

		int link = LinkBonusController.Instance.GetLinkHealthRegen();
		int boost = GetBoostHealthRegen();
		return link + boost;
	}

	/// <summary>
	/// With DevTrainer_Active set, 0 is fed into the StartCharge buffs, so percent buffs have no
	/// effect and only absolute values count; otherwise link and boost extra MP are summed.
	/// </summary>
	public int GetExtraMP(PlayerType player, GemType gem_color) {
		if (UIManager.Instance.DevTrainer_Active) {
			if (player == PlayerType.User) {
				return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.StartCharge, WPGame.Instance.Players [0].Wrestler, 0, false, gem_color);
			} else {
				return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.StartCharge, WPGame.Instance.Players [1].Wrestler, 0, false, gem_color);
			}
		}

		int link = LinkBonusController.Instance.GetLinkExtraMP(player, gem_color);
		int boost = GetBoostExtraMP(player, gem_color);
		return link + boost;
	}

	bool IsOpponent(PlayerType _type){
		return _type == PlayerType.Opponent ? true : false;
	}

	/// <summary>
	/// Finds the player whose current form ID equals the wrestler ID; returns false without a game
	/// or when no player matches.
	/// </summary>
	bool IsOpponent(WrestlerData _w){
		if (WPGame.HasInstance) {
			foreach (PlayerState i in WPGame.Instance.Players) {
				if (_w.ID == i.Wrestler.Form.ID) {
					return i.Type == PlayerType.Opponent ? true : false;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the in-game wrestler whose form ID equals _ssid, or null.
	/// </summary>
	WrestlerItem GetActiveSS(string _ssid){
		if (WPGame.HasInstance) {
			foreach (PlayerState i in WPGame.Instance.Players) {
				if (_ssid == i.Wrestler.Form.ID) {
					return i.Wrestler;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// With DevTrainer_Active set, MoveCostReduce buffs apply to the matching active wrestler. If
	/// none is found, or without that mode, legal_boosts filtered by the wrestler's group are used,
	/// whichever side it is on.
	/// </summary>
	public int ApplyAbilityCostReduce(WrestlerData wrestler, int cost) {
		if (UIManager.Instance.DevTrainer_Active) {
			var ss = GetActiveSS (wrestler.ID);
			if (ss != null) {
				if (IsOpponent (ss.Form)) {
					return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.MoveCostReduce, ss, cost, false);
				} else {
					return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.MoveCostReduce, ss, cost, false);
				}
			}
		}
		return ApplyBoostAbilityCostReduce(legal_boosts, wrestler.GroupID, cost);
	}

	/// <summary>
	/// Without DevTrainer_Active, link and boost reductions are added as raw percents, capped at
	/// 100 and applied once: cost 10 with 40 and 30 leaves 30 percent, so 3. The result is at least
	/// 1.
	/// </summary>
	public int ApplyAbilityCostReduce(PlayerType player, int cost) {
		if (UIManager.Instance.DevTrainer_Active) {
			if (player == PlayerType.User) {
				return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.MoveCostReduce, WPGame.Instance.Players [0].Wrestler, cost, false);
			}
			else {
				return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.MoveCostReduce, WPGame.Instance.Players [1].Wrestler, cost, false);
			}
		}

		int link = LinkBonusController.Instance.ApplyLinkAbilityCostReduce(player, cost, true);
		int boost = ApplyBoostAbilityCostReduce(player, cost, true);
		int total_percent = link + boost;
		if (total_percent > 100) {
			total_percent = 100;
		}
		total_percent = 100 - total_percent;
		if (total_percent < 0) {
			total_percent = 0;
		}
		float ret_cost = Mathf.CeilToInt (cost * (total_percent * 0.01f));
		if (ret_cost <= 1) {
			ret_cost = 1;
		}
		return (int)ret_cost;
	}

	/// <summary>
	/// With DevTrainer_Active set, this returns the change the R15 helper makes to _cooldown, not
	/// the new value; otherwise link and boost reductions are summed.
	/// </summary>
	public int GetTagCounterReduce(int _cooldown, PlayerState player, bool _isOpponent) {
		if (UIManager.Instance.DevTrainer_Active) {
			if (_isOpponent) {
				return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.TagCounterReduce, player.Wrestler, _cooldown, false) - _cooldown;
			} else {
				return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.TagCounterReduce, player.Wrestler, _cooldown, false) - _cooldown;
			}
		}

		int link = LinkBonusController.Instance.GetLinkTagCounterReduce(player);
		int boost = GetBoostTagCounterReduce(player);
		return link + boost;
	}

	/// <summary>
	/// With DevTrainer_Active set, this returns the buffs' change to notchCount, and outside battle
	/// the R15 helper reads _wrestler's group ID, so a wrestler is needed there; otherwise link and
	/// boost modifiers are summed.
	/// </summary>
	public int GetPinMovementModifier(int notchCount, WrestlerItem _wrestler = null, bool _isOpponent = false) {
		if (UIManager.Instance.DevTrainer_Active) {
			if (_isOpponent) {
				return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.PinBarModifier, _wrestler, notchCount, false) - notchCount;
			} else {
				return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.PinBarModifier, _wrestler, notchCount, false) - notchCount;
			}
		}

		int link = LinkBonusController.Instance.GetLinkPinMovementModifier(notchCount);
		int boost = GetBoostPinMovementModifier(notchCount);
		return link + boost;
	}

	/// <summary>
	/// Wraps each boost for display with its logo sprite, loaded by resource name, and its
	/// localized description; the last two constructor arguments are fixed.
	/// </summary>
	public List<Boost> GetBoostsForWrestler(WrestlerItem wrestler, bool isOpponent = false){
		bool is_fightcard = PlayerInfoScript.Instance.StateData.IsFightCard;
		List<BoostItem> b_list = GetWrestlerBoosts (wrestler, is_fightcard, isOpponent);

		List<Boost> ret = new List<Boost> ();
		for (int i = 0; i < b_list.Count; ++i) {
            Sprite logoSprite = (Sprite)LORNETIAResourceManager.Instance.LoadResource (b_list [i].logo, typeof(Sprite));
			Boost boost = new Boost (logoSprite, LORNETIALocalization.Get (b_list [i].description), 0, WrestlerTier.Gold);
			ret.Add (boost);
		}

		return ret;
	}

	/// <summary>
	/// Linear search by ID; returns null when absent.
	/// </summary>
	public BoostItem GetFightCardBoost(string boost_id){
		for (int i = 0; i < fightcard_boosts.Count; ++i) {
			if (boost_id == fightcard_boosts [i].ID) {
				return fightcard_boosts [i];
			}
		}
		return null;
	}

	public void PopulateFightCardBoosts(string boost_id){

		BoostItem boost = GetFightCardBoost (boost_id);

		if (boost != null) {
			p1_boosts.Add (boost);
		}
	}

	/// <summary>
	/// Adds every known fight card boost ID to p1_boosts; unknown IDs are skipped and repeated IDs
	/// add repeats.
	/// </summary>
	public void PopulateFightCardBoosts(List<string> boost_ids){

		BoostItem boost = null;
		if (boost_ids.Count == 0) {
			return;
		}

		for (int i = 0; i < boost_ids.Count; ++i) {
			boost = GetFightCardBoost (boost_ids [i]);
			if (boost != null) {
				p1_boosts.Add (boost);
			}
		}
	}

	/// <summary>
	/// Returns the value of the first entry in enumeration order, or null for an empty dictionary;
	/// the battle and preview readers use it because a battle side holds one wrestler.
	/// </summary>
	Dictionary<string, BuffData> GetFirstDictItem(Dictionary<string, Dictionary<string, BuffData>> _dict){
		foreach (var i in _dict) {
			return i.Value;
		}
		return null;
	}
		
	/// <summary>
	/// GetWrestlerHealthWithTrainerBuffR15
	/// </summary>
	public void GetWrestlerHealthWithTrainerBuffR15(WrestlerItem _w, out int _hp, out int _hp_max, bool viewOnly = false){
		// Fills current and max HP with the wrestler's active trainer Health buffs applied through
		// GetBoostEffectR15; viewOnly reads the stored CurrentHP instead of calling GetCurrentHP.
		// Without trainer buffs both values keep their plain values.
		float val = 0.0f;
		if (viewOnly) {
			_hp = (int)_w.CurrentHP;
		} else {
			_hp = _w.GetCurrentHP ();
		}
		_hp_max = (int)_w.HP;
		float _new_hp = _hp;
		float _new_hp_ = _hp_max;

		var trainer_buffs = TrainerDataManager.Instance.GetActiveBuff (_w, true);
		if (trainer_buffs != null && trainer_buffs.Count > 0) {
			// The same buffs are applied to each value independently, so an absolute +50 turns 500
			// of 800 into 550 of 850.
			GetBoostEffectR15 (BuffData.BuffEffectType.Health, trainer_buffs.ToArray(), _new_hp, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None, out val);
			_hp = (int)val;
			GetBoostEffectR15 (BuffData.BuffEffectType.Health, trainer_buffs.ToArray(), _new_hp_, false, GemType.None, GemModifier.None, GemType.None, AbilityType.None, out val);
			_hp_max = (int)val;
		}
	}

	/// <summary>
	/// GetWrestlerDamageBoostR15 applies the battle or preview buffs to a value
	/// _atk_index, _def_index: indices into the buff lists
	/// </summary>
	public int GetWrestlerDamageBoostR15(int _atk_index, int _def_index, BuffData.BuffEffectType buff_type, WrestlerItem wrestler, float damage, bool _secondly, GemType gem_type = GemType.None, GemModifier gem_mod = GemModifier.None,
		GemType move_color = GemType.None, AbilityType move_type = AbilityType.None){
		// In battle, the attacker's boosts come from buffs[_atk_index] and the defender's debuffs
		// from buffs[_def_index], each taken from the first wrestler of its side. Outside battle
		// only the attacker side of preview_buffs is read, keyed by the wrestler's group ID, and
		// defender debuffs are skipped.
		bool isFightCard = false;
		Dictionary<string, Dictionary<string, BuffData>> _dict = null;
		Dictionary<string, BuffData> _atk_dict = null;
		Dictionary<string, BuffData> _def_dict = null;

		if (SceneFlowManager.Instance.InBattleScene ()) {
			if (buffs == null)
				return Mathf.CeilToInt (damage);
			// Both indices must exist; with fewer entries, such as before UpdateFightBoosts has
			// built them, the value is only rounded up.
			if (buffs.Count <= _atk_index || buffs.Count <= _def_index)
				return Mathf.CeilToInt (damage);
			_dict = buffs[_atk_index];
			_atk_dict = GetFirstDictItem (_dict);

			_dict = buffs [_def_index];
			_def_dict = GetFirstDictItem (_dict);
		} else {
			if (preview_buffs == null || preview_buffs.Count <= _atk_index)
				return Mathf.CeilToInt (damage);
			// This flag marks the preview path and only serves to skip the defender debuffs below.
			isFightCard = true;
			_dict = preview_buffs [_atk_index];
			if (_dict.ContainsKey (wrestler.Form.GroupID)) {
				_atk_dict = _dict [wrestler.Form.GroupID];
			}
		}
		int _abs = 0;
		int def_abs = 0;
		float _rlv = 0f;
		float _def_rlv = 0f;
		if (_atk_dict != null) {
			foreach (var i in _atk_dict) {
				// A buff counts when its effect matches and IsActive accepts the gem, modifier,
				// move colour, move type and _secondly; from the attacker only Boost entries
				// count, and from the defender only Debuff entries.
				if (i.Value.Effect == buff_type) {
					if (i.Value.IsActive (gem_type, gem_mod, move_color, move_type, _secondly)) {
						if (i.Value.Type == BuffData.BuffType.Boost) {
							if (i.Value.ParamType == BuffData.BuffParamType.Absolute) {
								// Absolute values are truncated to int before summing.
								_abs += (int)i.Value.Value;
							} else if (i.Value.ParamType == BuffData.BuffParamType.Percent) {
								_rlv += i.Value.Value;
							}
						}
					}
				}
			}
		}
		if (!isFightCard) {
			if (_def_dict != null) {
				foreach (var i in _def_dict) {
					if (i.Value.Effect == buff_type) {
						if (i.Value.IsActive (gem_type, gem_mod, move_color, move_type, _secondly)) {
							if (i.Value.Type == BuffData.BuffType.Debuff) {
								if (i.Value.ParamType == BuffData.BuffParamType.Absolute) {
									def_abs += (int)i.Value.Value;
								} else if (i.Value.ParamType == BuffData.BuffParamType.Percent) {
									_def_rlv += i.Value.Value;
								}
							}
						}
					}
				}
			}
		}

		// Percent values are added to 1, so they act as fractions: damage 100 with a 0.2 boost, a
		// 0.05 debuff, +3 and −1 gives 100 × 1.15 + 3 − 1 = 117 before rounding up, and float
		// error can push the result to 118.
		float damage_val = (float)damage;
		damage_val = damage_val * (1 + _rlv - _def_rlv);
		damage_val = damage_val + _abs - def_abs;

		return Mathf.CeilToInt (damage_val);
	}
		
	/// <summary>
	/// GetBoostPreviewEffectR15 for buff ui preview
	/// </summary>
    public void GetBoostPreviewEffectR15(BuffData.BuffEffectType _buff_type, IEnumerable<BuffData> buffs, float damage, bool _secondly, GemType gem_type, GemModifier _gem_mod,
		GemType move_color, AbilityType move_type, out float _new_damage, out float _defense){
		// Only Boost entries change the value. For GemDamage, Debuff percents are summed into
		// _defense for the caller and are not applied, so the result matches GetBoostEffectR15
		// without its debuff terms.
		int _abs = 0;
		int def_abs = 0;
		float _rlv = 0f;
		_defense = 0f;
		var _buffs = buffs;
		if (_buffs != null) {
			foreach (var i in _buffs) {
				if (i.Effect == _buff_type) {
					if (i.IsActive (gem_type, _gem_mod, move_color, move_type, _secondly)) {
						if (i.Type == BuffData.BuffType.Boost) {
							if (i.ParamType == BuffData.BuffParamType.Absolute) {
								_abs += (int)i.Value;
							} else if (i.ParamType == BuffData.BuffParamType.Percent) {
								_rlv += i.Value;
							}
						} else if (i.Type == BuffData.BuffType.Debuff) {
							if (_buff_type != BuffData.BuffEffectType.GemDamage)
								continue;
							if (i.ParamType == BuffData.BuffParamType.Absolute) {
								def_abs += (int)i.Value;
							} else if (i.ParamType == BuffData.BuffParamType.Percent) {
								_defense += i.Value;
							}
						}
					}
				}
			}
		}

		float damage_val = (float)damage;
		damage_val = damage_val * (1 + _rlv);
		damage_val = damage_val + _abs;

		_new_damage = Mathf.CeilToInt (damage_val);
	}
		
	/// <summary>
	/// IsBoostPreviewActiveLose checks whether any gem damage buff is active for buff ui preview
	/// </summary>
	public bool IsBoostPreviewActiveLose(IEnumerable<BuffData> buffs, bool _secondly, GemType gem_type, GemModifier _gem_mod,
		GemType move_color, AbilityType move_type){

		// True as soon as any GemDamage buff, boost or debuff, is active for the given gem and
		// move; all other effects are ignored.
		var _buffs = buffs;
		if (_buffs != null) {
			foreach (var i in _buffs) {
				if (i.Effect != BuffData.BuffEffectType.GemDamage)
					continue;
				if (i.IsActive (gem_type, _gem_mod, move_color, move_type, _secondly)) {
					return true;
				}
			}
		}

		return false;
	}
		
	/// <summary>
	/// GetBoostEffectR15 for buff real effect
	/// </summary>
	public void GetBoostEffectR15(BuffData.BuffEffectType _buff_type, IEnumerable<BuffData> buffs, float damage, 
		bool _secondly, GemType gem_type, GemModifier _gem_mod, GemType _move_color, AbilityType _move_type, out float _new_damage){
		// Applies one buff list to a value: matching Boosts raise it, and only for GemDamage do
		// matching Debuffs lower it, using the same percent-then-absolute order as
		// GetWrestlerDamageBoostR15.
		int _abs = 0;
		int def_abs = 0;
		float _rlv = 0f;
		float _def_rlv = 0f;

		var _buffs = buffs;
		if (_buffs != null) {
			foreach (var i in _buffs) {
				if (i.Effect == _buff_type) {
					if (i.IsActive (gem_type, _gem_mod, _move_color, _move_type, _secondly)) {
						if (i.Type == BuffData.BuffType.Boost) {
							if (i.ParamType == BuffData.BuffParamType.Absolute) {
								_abs += (int)i.Value;
							} else if (i.ParamType == BuffData.BuffParamType.Percent) {
								_rlv += i.Value;
							}
						} else if (i.Type == BuffData.BuffType.Debuff) {
							if (_buff_type != BuffData.BuffEffectType.GemDamage)
								continue;
							if (i.ParamType == BuffData.BuffParamType.Absolute) {
								def_abs += (int)i.Value;
							} else if (i.ParamType == BuffData.BuffParamType.Percent) {
								_def_rlv += i.Value;
							}
						}
					}
				}
			}
		}
		


		float damage_val = (float)damage;
        damage_val = damage_val * (1 + _rlv - _def_rlv);
        damage_val = damage_val + _abs - def_abs;

        _new_damage = Mathf.CeilToInt (damage_val);
	}

	/// <summary>
	/// With DevTrainer_Active set, GemDamage buffs apply. Otherwise three percents are added: the
	/// side's link bonus, the Damage and matching ColorDamage boosts, and rps_mod. Damage 50 with
	/// link 10, boosts 5 and rps_mod 0 gives 50 × 1.15 = 57.5, rounded up to 58.
	/// </summary>
	public int GetWrestlerDamageBoost(WrestlerItem wrestler, float damage, bool _secondly, GemType gem_type = GemType.None, bool isOpponent = false, int rps_mod = 0, GemModifier gem_mod = GemModifier.None){
		if (UIManager.Instance.DevTrainer_Active) {
			if (isOpponent) {
				return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.GemDamage, wrestler, damage, _secondly, gem_type, gem_mod);
			} else {
				return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.GemDamage, wrestler, damage, _secondly, gem_type, gem_mod);
			}
		}

		int link_color_bonus = 0;
		LinkBonusItem target = null;
		if (!isOpponent) {
			if (LinkBonusController.Instance.p1_active_link != null) {
				target = LinkBonusController.Instance.p1_active_link;
			}
		} else {
			if (LinkBonusController.Instance.p2_active_link != null) {
				target = LinkBonusController.Instance.p2_active_link;
			}
		}

		if (target != null) {
			// Damage links count for every gem, ColorDamage links only when value2 equals
			// gem_type, and any other link type adds 0.
			if (target.link_type != Link_Bonus_Types.Damage && target.link_type != Link_Bonus_Types.ColorDamage) {
				{
					link_color_bonus = 0;
				}

			} else if (target.link_type == Link_Bonus_Types.Damage) {
					if (target.link_value1.GetType () != typeof(int)) {
						link_color_bonus = 0;
					} else {
						link_color_bonus = (int)target.link_value1;
					}
			} else if (target.link_type == Link_Bonus_Types.ColorDamage) {
				if (target.link_value2.GetType () != typeof(GemType)) {
					link_color_bonus = 0;
				} else {
					if ((GemType)target.link_value2 == gem_type) {
						link_color_bonus = (int)target.link_value1;
					} else {
						link_color_bonus = 0;
					}
				}
			} else {
				link_color_bonus = 0;
			}
		}

		int damageBonus = 0;
		List<BoostItem> boosts = null;
		// Boosts are read for the player, and for the opponent only in PVP; both are gathered with
		// isOpponent false, so trophy boosts are included.
		if (!isOpponent || PlayerInfoScript.Instance.StateData.IsPVP) {
			boosts = GetWrestlerBoosts (wrestler, PlayerInfoScript.Instance.StateData.IsFightCard, false);
			for (int i = 0; i < boosts.Count; ++i) {
				int bonus = 0;
				if (boosts [i].bonus_type == Boost_Bonus_Types.Damage) {
					if (boosts [i].value1.GetType () != typeof(int)) {
						bonus = 0;
					} else {
						bonus = (int)boosts [i].value1;
					}
					damageBonus += bonus;
				} else if (boosts [i].bonus_type == Boost_Bonus_Types.ColorDamage) {
					if (boosts [i].value1.GetType () != typeof(int)) {
						bonus = 0;
					} else if (boosts [i].value2.GetType () != typeof(GemType)) {
						bonus = 0;
					} else if ((GemType)boosts [i].value2 == gem_type) {
						bonus = (int)boosts [i].value1;
					} else {
						bonus = 0;
					}
					damageBonus += bonus;
				}
			}
		}
		int totalBonus = link_color_bonus + damageBonus + rps_mod;
		return Mathf.CeilToInt (damage* (1 + totalBonus * 0.01f));
	}

	/// <summary>
	/// With DevTrainer_Active set, current or max HP runs through the Health buffs, except for a
	/// faction feud opponent below full HP, which keeps its value. Otherwise link and Health boost
	/// percents apply only when the value equals full HP.
	/// </summary>
	public int GetWrestlerHealthBoost(WrestlerItem wrestler, bool max, bool isOpponent, bool useFunction = false) {
		if(UIManager.Instance.DevTrainer_Active) {
			int value = useFunction ? wrestler.GetCurrentHP() : (int)wrestler.CurrentHP;
			bool skipMax = false;
			if(isOpponent && wrestler.InFactionFeud)
			{
				// skipMax marks a feud opponent already at full HP, which is then buffed like any
				// other wrestler.
				skipMax = value == wrestler.HP;
			}
			if(max)
			{
				value = wrestler.HP;
			}
			
			if (isOpponent && wrestler.InFactionFeud && !max && !skipMax)
			{
				return value;
			}

			if (!isOpponent) {
				return GetWrestlerDamageBoostR15 (0, 1, BuffData.BuffEffectType.Health, wrestler, value, false);
			} else {
				return GetWrestlerDamageBoostR15 (1, 0, BuffData.BuffEffectType.Health, wrestler, value, false);
			}
		}
		int link_bonus = 0;
		LinkBonusItem target = null;
		if (!isOpponent) {
			if (LinkBonusController.Instance.p1_active_link != null) {
				target = LinkBonusController.Instance.p1_active_link;
			}
		} else {
			if (LinkBonusController.Instance.p2_active_link != null) {
				target = LinkBonusController.Instance.p2_active_link;
			}
		}

		if (target != null) {
			if (target.link_type != Link_Bonus_Types.Health) {
				link_bonus = 0;
			} else {
				if (target.link_value1.GetType () != typeof(int)) {
					link_bonus = 0;
				} else {
					link_bonus = (int)target.link_value1;
				}
			}
		}


		int healthBonus = 0;
		List<BoostItem> boosts = null;
		if (!isOpponent || PlayerInfoScript.Instance.StateData.IsPVP) {
			boosts = GetWrestlerBoosts (wrestler, PlayerInfoScript.Instance.StateData.IsFightCard, false);
			for (int i = 0; i < boosts.Count; ++i) {
				int bonus = 0;
				if (boosts [i].bonus_type == Boost_Bonus_Types.Health) {
					if (boosts [i].value1.GetType () != typeof(int)) {
						bonus = 0;
					} else {
						bonus = (int)boosts [i].value1;
					}
					healthBonus += bonus;
				}
			}
		}

		int totalBonus = link_bonus + healthBonus;
		var hpValue = useFunction?wrestler.GetCurrentHP() : (int)wrestler.CurrentHP;
		if(max)
		{
			hpValue = wrestler.HP;
		}

		// The percentage applies only at full health: max HP 1000 with 10 percent becomes 1100
		// before rounding up, while 700 of 1000 stays 700.
		if(hpValue != wrestler.HP)
		{
			totalBonus = 0;
		}
		
		var boostedValue = Mathf.CeilToInt(hpValue * (1 + totalBonus*0.01f));
		return boostedValue;
	}

	/// <summary>
	/// Adds the boosts of the player alliance's feud trophy: the trophy's boost string is split on
	/// semicolons and each ID is matched against trophy_boosts, so InitLegalBoosts must have filled
	/// that list. No trophy ID adds nothing.
	/// </summary>
	public void AddTrophyBoosts(List<BoostItem> boost_list){
		if (UIManager.Instance.DevTrainer_Active) {
		}

		AllianceData user_alliance = Singleton<AllianceManager>.Instance.PlayerAlliance;
		string trophy_id = user_alliance.FactionFeudTrophy;
		if (string.IsNullOrEmpty (trophy_id)) {
			return;
		}

		FactionFeudTrophyData data = FactionFeudTrophyDataManager.Instance.GetData (trophy_id);
		string [] ids = data.trophyBoost.Split (';');
		for (int i = 0; i < ids.Length; ++i) {
			for(int j = 0; j < trophy_boosts.Count; ++j) {
				if (trophy_boosts [j].ID == ids [i]) {
					boost_list.Add (trophy_boosts [j]);
				}
			}
		}
	}

	/// <summary>
	/// Only when DevSkin_Active is set: finds the skin boost group for the wrestler's SSGroup and
	/// adds at most one boost. The count compared is one more than the number of acquired skin IDs,
	/// and the last qualifying entry in iteration order wins; with thresholds 1, 3 and 5 in that
	/// order and two acquired skins, the count is 3 and the threshold-3 boost is used.
	/// </summary>
	public void AddSkinBoosts(List<BoostItem> boost_list, WrestlerItem wrestler){
		
		if (UIManager.Instance.DevSkin_Active) {
			string boost_group_id = SkinDataManager.Instance.GetSkinBoostGroupID (wrestler.Form.SSGroup.ID);
			BoostItem boostItem = null;

			if (boost_group_id != null) {
				var skin_boosts = SkinBoostsDataManager.Instance.GetBoostsOfGivenBoostGroupID (boost_group_id);
				var acquiredSkinCount = wrestler.acquiredSkinIDs.Length + 1;
                foreach (SkinBoostsData item in skin_boosts) {
					if(acquiredSkinCount >= item.SkinCount){
						boostItem = new BoostItem (BoostDataManager.Instance.GetData (item.BoostID));
					}
				}

				if (boostItem != null) {
					boost_list.Add (boostItem);
				}
			}
		}
	}

	/// <summary>
	/// Returns the boost data name, or an empty string for an unknown ID.
	/// </summary>
	public string GetBoostNameByID(string ID){
		var data = BoostDataManager.Instance.GetData(ID);
		if(data == null){
			return string.Empty;
		}

		return data.Name;
	}

	void Update () {
		
	}
}
