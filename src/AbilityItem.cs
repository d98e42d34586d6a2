/// <summary>
/// One move card a wrestler holds: an AbilityData row (its Form) at the level the owner has
/// raised it to. Level 1 is a fresh card.
/// </summary>
public class AbilityItem
{
	/// <summary>
	/// isActive tells whether the card can be used in the current match; isEquipCard whether it
	/// is an equippable card rather than one of the wrestler's innate moves.
	/// </summary>
	public AbilityItem(AbilityData form, bool isActive = false, bool isEquipCard = false)
	{
		Form = form;
		IsActive = isActive;
		IsEquipCard = isEquipCard;
		AbilityLevel = 1;
	}

	public AbilityData Form { get; private set; }

	public int AbilityLevel { get; set; }

	public bool IsActive { get; private set; }

	public bool IsEquipCard { get; private set; }
}
