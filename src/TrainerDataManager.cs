using System.Collections.Generic;
using System.IO;

/// <summary>
/// The trainer table, Blueprints/db_Trainer.json, and the buffs a wrestler gives as a trainer or
/// gets from its trainers.
/// </summary>
public class TrainerDataManager : DataManager<TrainerData>
{
	private static TrainerDataManager _instance;

	public static TrainerDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TrainerDataManager(Path.Combine("Blueprints", "db_Trainer.json"));
			}
			return _instance;
		}
	}

	public TrainerDataManager(string path)
	{
		FilePath = path;
	}

	/// <summary>
	/// The buffs the wrestler gives as a trainer at their current talent; see
	/// GetActiveBuffsAsTrainer.
	/// </summary>
	public List<BuffData> GetActiveBuffAsTrainer(WrestlerItem trainer, bool highestOnly)
	{
		if (trainer == null || trainer.Form == null)
		{
			return new List<BuffData>();
		}
		List<BuffData> buffs = new List<BuffData>();
		foreach (TrainerData row in GetActiveRows(trainer.Form.GroupID, trainer.Talent, highestOnly))
		{
			buffs.Add(new BuffData(row, trainer.Form));
		}
		return buffs;
	}

	/// <summary>
	/// The buffs the wrestler gets from the trainers assigned to it: each trainer's buffs at the
	/// talent of its level (see GetActiveBuffAsTrainer), in trainer slot order. Empty when it has
	/// no trainers.
	/// </summary>
	public List<BuffData> GetActiveBuff(WrestlerItem wrestler, bool highestOnly)
	{
		List<BuffData> buffs = new List<BuffData>();
		if (wrestler == null || wrestler.Trainers == null)
		{
			return buffs;
		}
		foreach (Trainer trainer in wrestler.Trainers)
		{
			if (trainer == null || string.IsNullOrEmpty(trainer.wrestlerID))
			{
				continue;
			}
			WrestlerItem trainerItem = new WrestlerItem(trainer.wrestlerID);
			if (trainerItem.Form == null)
			{
				continue;
			}
			if (trainerItem.Form.XpTable != null && trainer.level > 1)
			{
				trainerItem.Xp = trainerItem.Form.XpTable.GetXpToReachLevel(trainer.level);
			}
			buffs.AddRange(GetActiveBuffAsTrainer(trainerItem, highestOnly));
		}
		return buffs;
	}

	/// <summary>
	/// The buffs a wrestler of this group gives as a trainer at this talent: one per row whose
	/// MinTalent the talent reaches, in table order. With highestOnly, of the rows sharing an ID
	/// only the one with the highest MinTalent reached counts, so each buff appears once at the
	/// strength the talent has unlocked.
	/// </summary>
	public List<BuffData> GetActiveBuffsAsTrainer(string groupID, int talent, bool highestOnly)
	{
		List<BuffData> buffs = new List<BuffData>();
		foreach (TrainerData row in GetActiveRows(groupID, talent, highestOnly))
		{
			buffs.Add(new BuffData(row));
		}
		return buffs;
	}

	/// <summary>
	/// The rows behind GetActiveBuffsAsTrainer.
	/// </summary>
	private List<TrainerData> GetActiveRows(string groupID, int talent, bool highestOnly)
	{
		List<TrainerData> reached = new List<TrainerData>();
		foreach (TrainerData row in GetDatabase())
		{
			if (row.GroupID != groupID || row.MinTalent > talent)
			{
				continue;
			}
			if (highestOnly)
			{
				int index = reached.FindIndex(r => r.ID == row.ID);
				if (index >= 0)
				{
					if (row.MinTalent > reached[index].MinTalent)
					{
						reached[index] = row;
					}
					continue;
				}
			}
			reached.Add(row);
		}
		return reached;
	}

	/// <summary>
	/// The buffs the wrestler's group gives as a trainer, grouped by the talent that unlocks them:
	/// one entry per MinTalent of the group's rows of this trainer type, lowest first, each with
	/// the buffs of the rows unlocked at exactly that talent.
	/// </summary>
	public List<TrainerBuffs> GetTrainerBuffList(WrestlerItem wrestler, TrainerData.TrainerType type)
	{
		List<TrainerBuffs> list = new List<TrainerBuffs>();
		if (wrestler == null || wrestler.Form == null)
		{
			return list;
		}
		foreach (TrainerData row in GetDatabase())
		{
			if (row.GroupID != wrestler.Form.GroupID || row.Trainer != type)
			{
				continue;
			}
			TrainerBuffs tier = list.Find(t => t.Talent == row.MinTalent);
			if (tier == null)
			{
				tier = new TrainerBuffs(row.MinTalent);
				list.Add(tier);
			}
			tier.Buffs.Add(new BuffData(row, wrestler.Form));
		}
		list.Sort((a, b) => a.Talent.CompareTo(b.Talent));
		return list;
	}

	/// <summary>
	/// The number of trainers a match requirement asks for, or -1 when the requirement is of
	/// another kind. Trainer requirements are written "Trainer_N" (N trainers, e.g. "Trainer_2").
	/// </summary>
	public static int GetRequiredTrainerCountForMatch(string requirementID)
	{
		if (string.IsNullOrEmpty(requirementID) || !requirementID.StartsWith("Trainer_"))
		{
			return -1;
		}
		int count;
		if (!int.TryParse(requirementID.Substring("Trainer_".Length), out count))
		{
			return -1;
		}
		return count;
	}

	/// <summary>
	/// The buffs whose table row applies to this kind of trainer; buffs of IDs not in the table
	/// are left out.
	/// </summary>
	public List<BuffData> GetFilteredBuff(IEnumerable<BuffData> buffs, TrainerData.TrainerType type)
	{
		List<BuffData> filtered = new List<BuffData>();
		if (buffs == null)
		{
			return filtered;
		}
		foreach (BuffData buff in buffs)
		{
			TrainerData row = GetData(buff.BuffID, true);
			if (row != null && row.Trainer == type)
			{
				filtered.Add(buff);
			}
		}
		return filtered;
	}
}
