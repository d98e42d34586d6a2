using System.IO;

/// <summary>
/// The gem modifier table (Blueprints/db_GemModifier.json), keyed by the GemModifier name
/// ("Multiplier", "Trap", ...), and which modifiers a player may see.
/// </summary>
public class GemModifierDataManager : DataManager<GemModifierData>
{
	private static GemModifierDataManager _instance;

	public GemModifierDataManager(string path)
	{
		FilePath = path;
	}

	public static GemModifierDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GemModifierDataManager(Path.Combine("Blueprints", "db_GemModifier.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// Whether a modifier placed by the player at ownerPlayerIndex is shown on the board (its icon,
	/// stamp and match effect). A trap is hidden when the opponent (index 1) set it, so the player
	/// cannot see where it lies; every other modifier is shown.
	/// </summary>
	public static bool IsGemModifierVisible(GemModifier gemModifier, int ownerPlayerIndex)
	{
		return gemModifier != GemModifier.Trap || ownerPlayerIndex <= 0;
	}
}
