/// <summary>
/// What a wrestler slot of a prep screen holds: the lineup for a story (PVE) quest, the player's
/// PVP attack lineup, or the PVP defence lineup other players fight.
/// </summary>
public enum WrestlerSlotMode
{
	PVE,
	OffensiveSS,
	DefensiveSS
}
