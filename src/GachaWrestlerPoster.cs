/// <summary>
/// The gacha's view of a won wrestler poster: the sticker it shows (localization key and colour)
/// and its display rarity tier.
/// </summary>
public class GachaWrestlerPoster
{
	/// <summary>
	/// Localization key of the sticker text.
	/// </summary>
	public string stickerName;

	public TagName tagName;

	public DisplayTier displayTier;
}
