using System.Collections.Generic;

/// <summary>
/// One slot of a fight card's (or a faction feud's) roster: how many wrestlers it takes and the
/// boosts a wrestler placed in it gets.
/// </summary>
public class FightCardSlotTemplateData
{
	/// <summary>
	/// The number of wrestler places in the slot; the slots' places follow one another in the
	/// card's wrestler list.
	/// </summary>
	public int SlotCount { get; private set; }

	/// <summary>
	/// IDs of the boost rows a wrestler in this slot gets.
	/// </summary>
	public List<string> BonusIDs { get; private set; }

	/// <summary>
	/// Reads a slot object sent by the server: "slot_count" (1 when missing) and "bonus_ids" (a
	/// list of boost IDs, or one comma-separated string).
	/// </summary>
	public FightCardSlotTemplateData(Dictionary<string, object> dict)
	{
		SlotCount = 1;
		BonusIDs = new List<string>();
		if (dict == null)
		{
			return;
		}

		SlotCount = TFUtils.LoadInt(dict, "slot_count", 1);

		object bonuses;
		if (dict.TryGetValue("bonus_ids", out bonuses) && bonuses != null)
		{
			string text = bonuses as string;
			if (text != null)
			{
				foreach (string id in text.Split(','))
				{
					if (id.Trim().Length > 0)
					{
						BonusIDs.Add(id.Trim());
					}
				}
			}
			else
			{
				System.Collections.IEnumerable list = bonuses as System.Collections.IEnumerable;
				if (list != null)
				{
					foreach (object id in list)
					{
						if (id != null)
						{
							BonusIDs.Add(id.ToString());
						}
					}
				}
			}
		}
	}
}
