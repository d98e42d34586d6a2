/*
 * Builds the list of poster entries for the inventory from the player's saved resources, and
 * exposes display values for each entry. GetAvailablePosters first goes through the recruited
 * wrestlers and then through the gem colors. Each wrestler entry carries either TP or a fuse flag.
 * Color entries carry only a poster and TP. The name is looked up once and cached. The other
 * properties prefer the poster over the wrestler and fall back to None, 0 or an empty string.
 */
using System.Collections.Generic;


public class InventoryPosterData
{
	public PosterData poster;
	public WrestlerItem wrestler;
	public int tp;
	public bool isFuse { get; private set; }

	public static List<InventoryPosterData> GetAvailablePosters()
	{
		List<InventoryPosterData> retList = new List<InventoryPosterData>();

		List<WrestlerItem> recruitedWrestlers = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers;

		foreach (WrestlerItem recruitedWrestler in recruitedWrestlers)
		{

			if (recruitedWrestler.SS_TP_Pool > 0)
			{
				retList.Add(new InventoryPosterData()
				{
					poster = PosterDataManager.Instance.GetDatabase().Find(m => string.Equals(m.WrestlerID, recruitedWrestler.Form.ID)),
					wrestler = recruitedWrestler,
					tp = recruitedWrestler.SS_TP_Pool
				});
			}

			// One wrestler can give two entries: a TP entry from its pool and a separate fuse
			// entry with zero TP.
			if (recruitedWrestler.CanFuse())
			{
				PosterData fusePoster = recruitedWrestler.GetFusePoster();
				if (fusePoster != null)
				{
					retList.Add(new InventoryPosterData()
					{
						poster = fusePoster,
						wrestler = recruitedWrestler,
						tp = 0,
						isFuse = true
					});
				}
			}
		}

		// This order sets the order of the color entries, which all come after every wrestler
		// entry.
		GemType[] colors = new GemType[]{
			GemType.Black,
			GemType.Red,
			GemType.Blue,
			GemType.Yellow,
			GemType.Green,
			GemType.Purple
		};

		for (int i = 0; i < colors.Length; i++)
		{
			int tpVal;
			if ((tpVal = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetColorTP(colors[i])) > 0)
			{
				PosterData poster = PosterDataManager.Instance.GetColorPoster(colors[i]);
				if (poster != null)
				{
					// Color entries leave wrestler null, so name, rarity and id come from the
					// poster.
					retList.Add(new InventoryPosterData()
					{
						poster = poster,
						tp = tpVal
					});
				}
			}
		}

		return retList;
	}

	private string mName;
	private bool mNameInit = false;

	public string name
	{
		get
		{
			// The name is resolved on the first read only, so later changes to wrestler or poster
			// don't change it.
			if (!mNameInit)
			{
				mNameInit = true;
				if (wrestler != null)
				{
					mName = LORNETIALocalization.Get(wrestler.Form.Name);
				}
				else if (poster != null)
				{
					mName = LORNETIALocalization.Get(poster.Name);
				}
				else
				{
					mName = string.Empty;
				}
			}
			return mName;
		}
	}

	public GemType abilityColor
	{
		get
		{
			if (poster != null)
			{
				return poster.AbilityColor;
			}
			return GemType.None;
		}
	}

	public int rarity
	{
		get
		{
			if (poster != null)
			{
				// A poster that names a wrestler to recruit reports that wrestler's rarity instead
				// of its own.
				return poster.WrestlerToRecruit == null ? poster.Rarity : poster.WrestlerToRecruit.Rarity;
			}
			else if (wrestler != null)
			{
				return wrestler.Form.Rarity;
			}
			return 0;
		}
	}

	public string id
	{
		get
		{
			if (poster != null)
			{
				return poster.ID;
			}
			else if (wrestler != null)
			{
				return wrestler.Form.ID;
			}
			return string.Empty;
		}
	}
}
