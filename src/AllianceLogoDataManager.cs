using System.IO;
using UnityEngine;

/// <summary>
/// The faction logo table (Blueprints/db_AllianceLogo.json), in the order the logo pickers show
/// it, and the logos' sprites. A faction stores its logo by name (its Symbol), and the sprite is
/// the resource of that name under UI/FactionLogos/.
/// </summary>
public class AllianceLogoDataManager : DataManager<AllianceLogoData>
{
	private const string SPRITE_FOLDER = "UI/FactionLogos/";

	private static AllianceLogoDataManager _instance;

	public AllianceLogoDataManager(string path)
	{
		FilePath = path;
	}

	public static AllianceLogoDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new AllianceLogoDataManager(Path.Combine("Blueprints", "db_AllianceLogo.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The sprite of the logo with this name; null for an empty name.
	/// </summary>
	public Sprite GetSprite(string logoName)
	{
		if (string.IsNullOrEmpty(logoName))
		{
			return null;
		}
		return LORNETIAResourceManager.Instance.LoadResource(SPRITE_FOLDER + logoName, typeof(Sprite)) as Sprite;
	}

	/// <summary>
	/// The sprite of the logo at this position in the table; null when the index is out of range.
	/// </summary>
	public Sprite GetSprite(int index)
	{
		return GetSprite(GetData(index));
	}

	public Sprite GetSprite(AllianceLogoData data)
	{
		return data == null ? null : GetSprite(data.Name);
	}

	/// <summary>
	/// The first logo of the table, shown for a faction whose logo has no sprite.
	/// </summary>
	public Sprite GetDefaultSprite()
	{
		return GetSprite(0);
	}

	/// <summary>
	/// The logo of the player's own faction, or the default logo when it has none.
	/// </summary>
	public Sprite GetSelfSprite()
	{
		AllianceData alliance = Singleton<AllianceManager>.Instance.PlayerAlliance;
		Sprite sprite = alliance != null ? GetSprite(alliance.Symbol) : null;
		return sprite != null ? sprite : GetDefaultSprite();
	}
}
