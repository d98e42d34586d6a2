using System;

/// <summary>
/// What a faction tile shows: the faction, and who wants to hear when the tile is clicked.
/// </summary>
public class FactionTileData
{
	public FactionTileData(AllianceData alliance)
	{
		this.alliance = alliance;
	}

	public AllianceData alliance { get; private set; }

	/// <summary>
	/// Raised with this data when its tile is clicked.
	/// </summary>
	public event Action<FactionTileData> onClick;

	public void OnClick()
	{
		if (onClick != null)
		{
			onClick(this);
		}
	}
}
