using System.Collections.Generic;
using System.IO;

/// <summary>
/// The trainer table, Blueprints/db_Trainer.json, and the buffs a wrestler gives as a trainer.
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
		return GetActiveBuffsAsTrainer(trainer.Form.GroupID, trainer.Talent, highestOnly);
	}

	/// <summary>
	/// The buffs a wrestler of this group gives as a trainer at this talent: one per row whose
	/// MinTalent the talent reaches, in table order. With highestOnly, of the rows sharing an ID
	/// only the one with the highest MinTalent reached counts, so each buff appears once at the
	/// strength the talent has unlocked.
	/// </summary>
	public List<BuffData> GetActiveBuffsAsTrainer(string groupID, int talent, bool highestOnly)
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

		List<BuffData> buffs = new List<BuffData>();
		foreach (TrainerData row in reached)
		{
			buffs.Add(new BuffData(row));
		}
		return buffs;
	}

	/// <summary>
	/// The buffs whose table row applies to this kind of trainer; buffs of IDs not in the table
	/// are left out.
	/// </summary>
	public List<BuffData> GetFilteredBuff(List<BuffData> buffs, TrainerData.TrainerType type)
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
