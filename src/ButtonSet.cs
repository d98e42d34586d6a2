using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One buy button of a loot tile: the currency it pays with and its cost, the number of packs it
/// buys (GachaPackCount, for pull option 1 to 3; 0 for the token button), and its parts.
/// </summary>
[Serializable]
public class ButtonSet
{
	/// <summary>
	/// Which of the event's pull options the button buys: 1, 2 or 3 (the third adds a free pack).
	/// </summary>
	public int GachaPullOption;

	public GameObject ButtonParent;
	public Image CurrencyIcon;
	public Text CostLabel;
	public Text CountLabel;

	[NonSerialized] public CurrencyData Currency;
	[NonSerialized] public int Cost;
	[NonSerialized] public int GachaPackCount;
}
