/// <summary>
/// The bonus of one link between wrestlers (a tag team, a stable, an era, ...), read from the
/// link's EraAndStableData row: the kind of bonus, its two values (as a boost's: a number, or a gem
/// colour), the logo and the description shown for it.
/// </summary>
public class LinkBonusItem
{
	public string link_ID = string.Empty;
	public Link_Bonus_Types link_type;

	/// <summary>
	/// The amount: an int (a whole percent for the percent kinds).
	/// </summary>
	public object link_value1 = 0;

	/// <summary>
	/// The second value: the gem colour of ColorDamage and ExtraMP, the chance in percent of
	/// ChanceToRegainHealth.
	/// </summary>
	public object link_value2 = 0;

	public string link_logo = string.Empty;

	/// <summary>
	/// The description, localized.
	/// </summary>
	public string link_description = string.Empty;

	/// <summary>
	/// Fills the bonus from the link's row. A row without a known bonus kind gives a Damage bonus of
	/// 0, which adds nothing.
	/// </summary>
	public void RegisterData(EraAndStableData data)
	{
		if (data == null)
		{
			return;
		}
		link_ID = data.ID;
		link_logo = data.LogoTexture;
		link_description = string.IsNullOrEmpty(data.Description) ? string.Empty : LORNETIALocalization.Get(data.Description);
		link_value1 = BoostItem.ParseValData(data.BonusValue1);
		link_value2 = BoostItem.ParseValData(data.BonusValue2);
		if (!string.IsNullOrEmpty(data.BonusType) && System.Enum.IsDefined(typeof(Link_Bonus_Types), data.BonusType))
		{
			link_type = (Link_Bonus_Types)System.Enum.Parse(typeof(Link_Bonus_Types), data.BonusType);
		}
		else
		{
			link_type = Link_Bonus_Types.Damage;
			link_value1 = 0;
		}
	}
}
