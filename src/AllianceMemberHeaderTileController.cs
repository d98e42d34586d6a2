using UnityEngine;

/// <summary>
/// The tile of a roster heading row: shows the heading's text.
/// </summary>
public class AllianceMemberHeaderTileController : MonoBehaviour
{
	public LORNETIAText titleText;

	public void Populate(AllianceHeaderTileCell cell)
	{
		if (cell != null)
		{
			SetTitle(cell.name);
		}
	}

	public void SetTitle(string title)
	{
		if (titleText != null)
		{
			titleText.text = title ?? string.Empty;
		}
	}
}
