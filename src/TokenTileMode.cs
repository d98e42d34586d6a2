/// <summary>
/// How a token tile shows its count: Normal shows the player's stock; DisplayOnly leaves the count
/// to the screen showing it (a requirement, for example).
/// </summary>
public enum TokenTileMode
{
	Normal,
	DisplayOnly,
}
