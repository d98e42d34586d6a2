using UnityEngine;

/// <summary>
/// Empty singleton class.
/// </summary>
public class FrontEndMapController : Singleton<FrontEndMapController>
{
	/// <summary>
	/// Parent of the spawned league maps.
	/// </summary>
	public Transform SpawnPoint;

	private PVELeagueTileScript mMapTile;

	/// <summary>
	/// Remembers the league tile whose map is shown.
	/// </summary>
	public void SetMapObject(PVELeagueTileScript tile)
	{
		mMapTile = tile;
	}
}
