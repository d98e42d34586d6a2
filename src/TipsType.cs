/// <summary>
/// The sets of tips the loading slide show can cycle through.
/// </summary>
public enum TipsType
{
	Common
}
