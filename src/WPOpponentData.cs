/// <summary>
/// A PVP opponent offered by the server (REQUEST_OPPONENTS): who they are, their rank points and
/// the loadout of the wrestlers they fight with. Filled by ICMultiplayer.ParseOpponentData.
/// </summary>
public class WPOpponentData
{
	public string ID;

	public string playerName;

	public int talent;

	public int elo;

	/// <summary>
	/// The league the opponent is in (its id as the server sends it).
	/// </summary>
	public string currentLeagueName;

	/// <summary>
	/// Rank points the player gains by beating this opponent.
	/// </summary>
	public int rankpointWinDelta;

	/// <summary>
	/// Rank points the player loses (the server's delta, as sent) by losing to this opponent.
	/// </summary>
	public int rankpointLoseDelta;

	public int numWrestlers;

	public WPOpponentWrestlerData[] wrestlerData;
}
