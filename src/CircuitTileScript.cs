using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One circuit tile of the circuit list (PVECircuitSelectController): the circuit's name (its
/// book's for a book), the player's stars on it and its lock. A tap opens its tours.
/// </summary>
public class CircuitTileScript : MonoBehaviour
{
	public Text NameText;
	public Text StarsText;
	public GameObject LockedGroup;

	private PVECircuitSelectController mController;
	private CircuitTileCell mCell;

	public void Populate(PVECircuitSelectController controller, CircuitTileCell cell)
	{
		mController = controller;
		mCell = cell;
		NameText.text = LORNETIALocalization.Get(cell.Book ? cell.League.BookName : cell.League.Name);
		StarsText.text = string.Format("{0} / {1}", cell.Progress.CurrentStars, cell.Progress.TotalStars);
		LockedGroup.SetActive(!cell.Unlocked);
	}

	public void OnClick()
	{
		if (mController != null)
		{
			mController.OpenCircuit(mCell);
		}
	}
}
