/// <summary>
/// One wrestler assigned as a trainer to another wrestler: the trainer's wrestler ID and level.
/// </summary>
public class Trainer
{
	/// <summary>
	/// The row ID of the wrestler doing the training.
	/// </summary>
	public string wrestlerID;

	public int level;

	/// <summary>
	/// Whether the trainer belongs to the player (false for an opponent's trainer).
	/// </summary>
	public bool isPlayerOwned;

	/// <summary>
	/// Whether the trainer is on an opponent's wrestler, as read from a PVP opponent's loadout.
	/// </summary>
	public bool isOpponent;

	public Trainer(string wrestlerID, int level, bool isPlayerOwned, bool isOpponent)
	{
		this.wrestlerID = wrestlerID;
		this.level = level;
		this.isPlayerOwned = isPlayerOwned;
		this.isOpponent = isOpponent;
	}
}
