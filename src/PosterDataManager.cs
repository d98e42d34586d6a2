using System.IO;

/// <summary>
/// The poster table, Blueprints/db_Poster.json.
/// </summary>
public class PosterDataManager : DataManager<PosterData>
{
	private static PosterDataManager _instance;

	public static PosterDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PosterDataManager(Path.Combine("Blueprints", "db_Poster.json"));
			}
			return _instance;
		}
	}

	public PosterDataManager(string path)
	{
		FilePath = path;
	}

	/// <summary>
	/// The training-point poster (one that recruits no wrestler) of this ability colour, or null.
	/// </summary>
	public PosterData GetColorPoster(GemType color)
	{
		foreach (PosterData poster in DatabaseArray)
		{
			if (poster.AbilityColor == color && string.IsNullOrEmpty(poster.WrestlerID))
			{
				return poster;
			}
		}
		return null;
	}

	/// <summary>
	/// Of the posters that recruit a wrestler of this superstar group, the one with the most
	/// stars (the first in table order among equals), or null when none does.
	/// </summary>
	public PosterData GetMostRarePoster(string ssGroupID)
	{
		PosterData best = null;
		foreach (PosterData poster in DatabaseArray)
		{
			WrestlerData wrestler = poster.WrestlerToRecruit;
			if (wrestler == null || wrestler.SSGroup == null || wrestler.SSGroup.ID != ssGroupID)
			{
				continue;
			}
			if (best == null || poster.GetPosterRarity() > best.GetPosterRarity())
			{
				best = poster;
			}
		}
		return best;
	}
}
