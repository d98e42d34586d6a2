using System.Collections.Generic;

/// <summary>
/// The trainer buffs a wrestler's group unlocks at one talent score (see
/// TrainerDataManager.GetTrainerBuffList).
/// </summary>
public class TrainerBuffs
{
	public TrainerBuffs(int talent)
	{
		Talent = talent;
		Buffs = new List<BuffData>();
	}

	/// <summary>
	/// The talent score that unlocks the buffs.
	/// </summary>
	public int Talent { get; private set; }

	public List<BuffData> Buffs { get; private set; }
}
