/// <summary>
/// What a wrestler tile shows: a wrestler, an empty slot, the "add slots" button or a hidden
/// (mystery) wrestler.
/// </summary>
public enum WrestlerDisplayStatus
{
	Wrestler,
	Empty,
	AddInventory,
	Hidden,
}
