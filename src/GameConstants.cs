/// <summary>
/// Build-wide switches of the game's server use.
/// </summary>
public static class GameConstants
{
	/// <summary>
	/// The server answers the login's data fetch with one merged request (get_user_data) instead of
	/// the chain of currency, XP, posters, tokens, PVE progress, wrestlers, colour TP and offers.
	/// </summary>
	public const bool ENABLE_GEARINC_MERGE_LOAD_DATA_REQUEST = true;
}
