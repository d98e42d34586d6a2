/// <summary>
/// Scroller data for one move info tile (MoveInfoTileScript): the move, the wrestler it belongs
/// to, whether it is unlocked (else the rarity that unlocks it), and how the tile shows it.
/// </summary>
public class MoveTileCell : MultiViewScrollerData
{
	public delegate void OnClickCallback(MoveTileCell cell);

	public AbilityItem ability;
	public WrestlerItem wrestler;
	public bool unlocked;

	/// <summary>
	/// The rarity at which a locked move unlocks.
	/// </summary>
	public int ability_unlock_level;

	/// <summary>
	/// A preview tile shows the move at its level cap and cannot be clicked.
	/// </summary>
	public bool isPreview;

	/// <summary>
	/// Adds the move's max level under its name.
	/// </summary>
	public bool showMaxLevel;

	public bool isSelected;

	/// <summary>
	/// The colour of the values a preview's description highlights; empty for none.
	/// </summary>
	public string highlightColor = string.Empty;

	/// <summary>
	/// Invoked by OnClick when set; with no callback, a click does nothing.
	/// </summary>
	public OnClickCallback onClick;

	public void OnClick()
	{
		if (onClick != null)
		{
			onClick(this);
		}
	}

	public override string GetPrefabName()
	{
		return "frontEnd_tile_move_info";
	}
}
