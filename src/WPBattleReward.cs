/// <summary>
/// What a PVP match changed for the player, as the server's match result reports it: win streak,
/// rank points (elo) and fame with their changes, the opponent's rank points, and XP.
/// </summary>
public class WPBattleReward
{
	public int winstreak;

	/// <summary>
	/// Server time when the win streak resets (0 unless the v2 PVP hub is on).
	/// </summary>
	public int winstreakresettime;

	public int rankpoint;

	public int rankpointdelta;

	public int rankpointopponent;

	public int rankpointdeltaopponent;

	public int famepoint;

	public int famepointdelta;

	public int xp;
}
