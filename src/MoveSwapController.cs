/*
 * Runs a panel that trades four copies of a lower poster for one copy of a target poster.
 * ShowSwapPanel plays the show tween and fills the panel: the target appears in a display-only
 * tile and each candidate from RosterCustomizeController gets a Swap-mode tile. SelectedFusePoster
 * holds the chosen candidate and gates the swap button.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MoveSwapController : Singleton<MoveSwapController> {

	public UITweenController ShowTween;
	public UITweenController HideTween;
	public UITweenController UpgradeTween;

	// Input
	public PosterData TargetPoster;

	// Spawn Prefabs
	GameObject mSpawnedPosterObj;

	public GameObject PosterTilePrefab;
	public Transform TargetPosterSpawnNode;

	// Fuse Objects
	public HorizontalLayoutGroup FusingPostersTileGrid;

	// Fuse Button
	public GameObject SwapButtonDisable;
	
	public PosterTileScript SelectedFusePoster;

	public void ShowSwapPanel( PosterData targetPoster)
	{
		ShowTween.Play();

		Populate(targetPoster);
	}

	public void Populate(PosterData targetPoster)
	{
		TargetPoster = targetPoster;

		// The target tile is created once and repopulated on later calls, while candidate tiles
		// are rebuilt each time.
		if (mSpawnedPosterObj == null)
		{
			mSpawnedPosterObj = TargetPosterSpawnNode.InstantiateAsChild( PosterTilePrefab );
		}

		PosterTileScript tileMainPoster = mSpawnedPosterObj.GetComponent<PosterTileScript>();
		tileMainPoster.TileMode = PosterTileMode.DisplayOnly;
		tileMainPoster.Populate( TargetPoster, 1 );
		
		FusingPostersTileGrid.transform.DestroyAllChildren();
		
		List<PosterData> lowPosters = Singleton<RosterCustomizeController>.Instance.FindLowPostersToSwap( TargetPoster );
		
		foreach (PosterData data in lowPosters)
		{
			var tileObject = FusingPostersTileGrid.transform.InstantiateAsChild(PosterTilePrefab);
			var tile = tileObject.GetComponent<PosterTileScript>();
			tile.TileMode = PosterTileMode.Swap;
			tile.Populate(data, 1);
		}

		UpdateSwapButtonStatus();
	}

	public void UpdateSwapButtonStatus()
	{
		// The disabling overlay is shown while no candidate is chosen.
		SwapButtonDisable.SetActive( SelectedFusePoster == null );
	}

	public void OnClickSwap()
	{
		if( SelectedFusePoster == null)
		{
			Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
			return;
		}
		
		UpgradeTween.Play();
		
		UpgradePoster();	
		
		// Runs after the selection was cleared, so the swap button shows as disabled again.
		Populate(TargetPoster);
	}

	/// <summary>
	/// Removes four of the chosen poster, adds one target poster through a reward entry, clears the
	/// selection and repopulates the upgrade screen via OnClickBack, then saves.
	/// </summary>
	public void UpgradePoster()
	{
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RemovePoster( SelectedFusePoster.Poster, 4 );

		RewardEntry re = new RewardEntry(TargetPoster.ID, 1, 0, -1, string.Empty);
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.AddRewardInventoryItem(re);

		OnClickBack();

		Singleton<PlayerInfoScript>.Instance.SaveWP ();
	}

	public void RefreshOverlayAll()
	{
		PosterTileScript[] spawnedScripts = FusingPostersTileGrid.GetComponentsInChildren<PosterTileScript>();
		
		foreach( var script in spawnedScripts )
		{
			script.RefreshOverlay();
		}
	}

	public void OnClickBack()
	{
		// Restore
		SelectedFusePoster = null;

		Singleton<MoveUpgradeController>.Instance.Populate();
	}

}
