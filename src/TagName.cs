/// <summary>
/// The coloured sticker a gacha poster can carry; None shows no sticker.
/// </summary>
public enum TagName
{
	None,
	Blue,
	Gold,
	Purple,
	Red
}
