using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A map theme (a city skyline, e.g. "Orlando"): the colour of each path on the map, the two
/// colours of each path's click effect, and the colour of the theme's tour tile.
/// </summary>
public class MapThemeData : ILoadableData
{
	private static readonly Color DEFAULT_PATH_COLOR = Color.white;

	// By MapNodeClass.MapPathType value.
	private List<Color> mPathColors = new List<Color>();
	private List<Color[]> mVFXColors = new List<Color[]>();
	private Color mTourTileColor = Color.white;

	/// <summary>
	/// The theme's name, as map templates name it in BGTheme.
	/// </summary>
	public string ID { get; private set; }

	/// <summary>
	/// Reads ID, PathColors (HTML colours by path type), VFXColors (per path type a list of HTML
	/// colours for the click effect's parts) and TourTileColor.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		mTourTileColor = UnityUtils.ParseHtmlColor(TFUtils.LoadString(dict, "TourTileColor", string.Empty), Color.white);

		mPathColors.Clear();
		List<object> pathColors = TFUtils.LoadList<object>(dict, "PathColors");
		if (pathColors != null)
		{
			foreach (object color in pathColors)
			{
				mPathColors.Add(UnityUtils.ParseHtmlColor(color as string, DEFAULT_PATH_COLOR));
			}
		}

		mVFXColors.Clear();
		List<object> vfxColors = TFUtils.LoadList<object>(dict, "VFXColors");
		if (vfxColors != null)
		{
			foreach (object perPath in vfxColors)
			{
				List<Color> colors = new List<Color>();
				System.Collections.IEnumerable list = perPath as System.Collections.IEnumerable;
				if (list != null && !(perPath is string))
				{
					foreach (object color in list)
					{
						colors.Add(UnityUtils.ParseHtmlColor(color as string, DEFAULT_PATH_COLOR));
					}
				}
				mVFXColors.Add(colors.ToArray());
			}
		}
	}

	/// <summary>
	/// The colour of a path's lines and nodes; white for a path the theme gives no colour.
	/// </summary>
	public Color GetPathColor(MapNodeClass.MapPathType pathType)
	{
		int index = (int)pathType;
		return index >= 0 && index < mPathColors.Count ? mPathColors[index] : DEFAULT_PATH_COLOR;
	}

	/// <summary>
	/// The colour of part index of a path's click effect; the path's own colour when the theme
	/// gives none.
	/// </summary>
	public Color GetVFXColor(MapNodeClass.MapPathType pathType, int index)
	{
		int path = (int)pathType;
		if (path >= 0 && path < mVFXColors.Count && index >= 0 && index < mVFXColors[path].Length)
		{
			return mVFXColors[path][index];
		}
		return GetPathColor(pathType);
	}

	public Color GetTourTileColor()
	{
		return mTourTileColor;
	}
}
