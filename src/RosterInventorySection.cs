using UnityEngine;

/// <summary>
/// One section of the roster inventory screen, listing one kind of the player's items. The
/// section type indexes SharedSpritesHolder.RosterSectionIcons, so the icon array must follow this
/// order.
/// </summary>
public class RosterInventorySection : MonoBehaviour
{
	public enum sectionType
	{
		Superstars,
		Posters,
		Tokens,
		Consumables,
	}
}
