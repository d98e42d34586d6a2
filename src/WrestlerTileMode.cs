/// <summary>
/// Where a wrestler tile is shown, which decides what it shows and what a click on it does (see
/// WrestlerTileScript.OnClick).
/// </summary>
public enum WrestlerTileMode
{
	/// <summary>
	/// An empty slot: nothing happens on click.
	/// </summary>
	None,
	/// <summary>
	/// Display only.
	/// </summary>
	Default,
	/// <summary>
	/// The roster banner: a click makes the wrestler the current one.
	/// </summary>
	RosterMain,
	/// <summary>
	/// The roster grid: a click opens the wrestler's details.
	/// </summary>
	RosterFullView,
	/// <summary>
	/// The roster grid's "add slots" tile: a click offers more roster slots.
	/// </summary>
	AddInventory,
	/// <summary>
	/// An opponent not revealed yet: shown as a mystery, display only.
	/// </summary>
	RosterInventorySecret,
	MapPortrait,
	MatchMakingDisplayOnly,
	/// <summary>
	/// The wrestler pickers of the battle preparation and the PVP attack and defence line-ups: a
	/// click picks the wrestler.
	/// </summary>
	PrepScreenWrestlerSelect,
	OffensiveSSWrestlerSelect,
	DefensiveSSWrestlerSelect,
}
