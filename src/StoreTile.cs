using UnityEngine;

/// <summary>
/// Base of the store's tiles (cash packs, currency exchanges, offers, ads): remembers the tile's
/// place in its list and hands a click to the screen that made it.
/// </summary>
public class StoreTile : MonoBehaviour
{
	/// <summary>
	/// What the screen does with a clicked tile.
	/// </summary>
	public delegate void OnProcess(StoreTile tile);

	private OnProcess m_Process;

	/// <summary>
	/// The tile's place in its list, from 0 (for analytics).
	/// </summary>
	public int itemIndex { get; private set; }

	public virtual void Setup(OnProcess process, int itemIndex)
	{
		m_Process = process;
		this.itemIndex = itemIndex;
	}

	/// <summary>
	/// The tile was clicked: the screen's handler gets it.
	/// </summary>
	public void OnClick()
	{
		if (m_Process != null)
		{
			m_Process(this);
		}
	}
}
