/// <summary>
/// One wrestler in a PVP opponent's loadout: its id and level, its cards, badges and trainers,
/// and the skin it wears.
/// </summary>
public class WPOpponentWrestlerData
{
	public string ID;

	public int level;

	public WPOpponentItemInfo[] cards;

	public WPOpponentItemInfo[] badges;

	/// <summary>
	/// The trainers on the wrestler; null unless the trainer feature is on and the server sent some.
	/// </summary>
	public Trainer[] trainers;

	public string skinVisualID = string.Empty;

	public int skinBoostCount;

	/// <summary>
	/// The star rarity the wrestler started at; -1 when unknown.
	/// </summary>
	public int StartedRarity = -1;
}
