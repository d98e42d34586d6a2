/// <summary>
/// One player's save: the player data, what the player owns, the story progress and the PVP
/// line-ups. A new one holds a player with nothing yet; PlayerInfoScript writes it to JSON and
/// reads it back.
/// </summary>
public class PlayerSaveData
{
	public WPPlayerData PlayerData { get; private set; }

	public WPResourceData ResourcesData { get; private set; }

	public WPPVEProgressionData PVEProgressionData { get; private set; }

	public WPMultiplayerData MultiplayerData { get; private set; }

	public PlayerSaveData()
	{
		PlayerData = new WPPlayerData();
		ResourcesData = new WPResourceData(PlayerData);
		PVEProgressionData = new WPPVEProgressionData();
		MultiplayerData = new WPMultiplayerData(ResourcesData);
	}
}
