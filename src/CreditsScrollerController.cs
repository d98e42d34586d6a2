/*
 * Sizes each credits cell by the height stored in its CreditsTileData, so rows of differing
 * heights can share one scroller.
 */
using EnhancedUI.EnhancedScroller;

public class CreditsScrollerController : ScrollerController
{
	public override float GetCellViewSize (EnhancedScroller scroller, int dataIndex)
	{
		return GetCellViewHeight (scroller, dataIndex);
	}

	public override float GetCellViewHeight (EnhancedScroller scroller, int dataIndex)
	{
		// Returns zero when no data is set or the index is past its end.
		if (data != null && data.Length > dataIndex)
		{
			CreditsTileData creditsTileData = data[dataIndex] as CreditsTileData;
			return creditsTileData.height;
		}
		return 0f;
	}
}
