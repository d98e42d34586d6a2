/// <summary>
/// A PvP tournament the player takes part in, as the server last reported it: the tournament and
/// the season it runs in.
/// </summary>
public class PVPTournamentEntry
{
	public string TournamentID { get; set; }

	public string SeasonID { get; set; }
}
