/*
 * Holds one alliance logo choice for a scroller and notifies subscribers each time its selection
 * flag is assigned.
 */
using System;

public class FactionLogoTileData : ScrollerDataBase
{
	private FactionEditController parentController = null;
	private bool m_IsSelected;

	public event Action<FactionLogoTileData> onTileSelected;

	public FactionLogoTileData(AllianceLogoData logoData, bool isSelected)
	{
		this.logoData = logoData;
		this.isSelected = isSelected;
	}

	public AllianceLogoData logoData {get; private set;}

	public bool isSelected
	{
		get
		{
			return this.m_IsSelected;
		}

		set
		{
			// The event fires on every assignment, even when the value does not change; during
			// construction no handler is attached yet.
			this.m_IsSelected = value;

			if (this.onTileSelected != null)
				this.onTileSelected(this);
		}
	}
}
