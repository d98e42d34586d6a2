using System.Collections.Generic;

/// <summary>
/// One era or stable a wrestler can belong to (including the colour classes, such as
/// "Color_Red"), with the logo shown for it. The links between wrestlers (see
/// WrestlerLinksDataManager) are rows of this table too: a link's bonus, active while the linked
/// wrestlers fight on one team, is read by LinkBonusItem.
/// </summary>
public class EraAndStableData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the name.
	/// </summary>
	public string Name { get; private set; }

	/// <summary>
	/// Resource name of the logo sprite.
	/// </summary>
	public string LogoTexture { get; private set; }

	/// <summary>
	/// The kind of group or link, as an SSLinkCategory name ("Era", "Stable", "TagTeam", ...); when
	/// the row gives none, the ID's text before its first '_' (as link IDs are written: "Era_Modern").
	/// </summary>
	public string LinkCategory { get; private set; }

	/// <summary>
	/// The link's bonus: a Link_Bonus_Types name (empty when it gives none) and its two values,
	/// written as BoostData writes a boost's (a number, or a gem colour name).
	/// </summary>
	public string BonusType { get; private set; }

	public string BonusValue1 { get; private set; }

	public string BonusValue2 { get; private set; }

	/// <summary>
	/// Localization key of the bonus's description.
	/// </summary>
	public string Description { get; private set; }

	/// <summary>
	/// Reads ID, Name, LogoTexture, LinkCategory, BonusType, BonusValue1, BonusValue2 and
	/// Description.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
		LogoTexture = TFUtils.LoadString(dict, "LogoTexture", string.Empty);
		LinkCategory = TFUtils.LoadString(dict, "LinkCategory", string.Empty);
		if (string.IsNullOrEmpty(LinkCategory))
		{
			LinkCategory = ID.Split('_')[0];
		}
		BonusType = TFUtils.LoadString(dict, "BonusType", string.Empty);
		BonusValue1 = TFUtils.LoadString(dict, "BonusValue1", "0");
		BonusValue2 = TFUtils.LoadString(dict, "BonusValue2", "0");
		Description = TFUtils.LoadString(dict, "Description", string.Empty);
	}
}
