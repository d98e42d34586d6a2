/*
 * Screen listing the current missions and the grab-bag reward for completing them. While pushed or
 * focused it listens to MissionManager reward updates. Each update loads the reward art and name,
 * sets the progress checkmarks, and reconciles the tile list in a coroutine. Tiles are removed
 * when a mission leaves the list or when a tile raises OnRemoved. New missions get a tile at their
 * list position. The claim buttons push a grab-bag screen described by a ScreenInfo.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MissionMainController : UIScreen
{
	[Header("Mission Main")]
	[SerializeField]LORNETIAText completionRewardText = null;
	[SerializeField]LORNETIAText rewardNameText = null;
	[SerializeField]Image rewardImage = null;
	[SerializeField]Image textureImage = null;

	[SerializeField]GameObject progressGroup = null;
	[SerializeField]GameObject[] progressCheckmarks = null;

	[SerializeField]string missionTilePrefabName = null;
	[SerializeField]GameObject missionListGrid = null;

	[SerializeField]UITweenController showClaimTween = null;
	[SerializeField]UITweenController hideClaimTween = null;

	/// <summary>
	/// Tiles currently shown. A tile leaves this list as soon as its remove tween starts, before
	/// its GameObject is destroyed.
	/// </summary>
	List<MissionTileController> tileCtrls = new List<MissionTileController>();
	public AudioClip CheckMarkSound = null;
	public AudioClip clickSound = null;
	public const string MIssionSpriteCache = "mission";

	public override void Setup()
	{
		
	}
	/// <summary>
	/// Requests fresh missions; the reward image stays hidden until its texture finishes loading
	/// and ShowRewardImage runs.
	/// </summary>
	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		Singleton<MissionManager>.Instance.OnRewardUpdate += OnRewardUpdate;
		Singleton<MissionManager>.Instance.GetMissionsNow();
		rewardImage.gameObject.SetActive(false);
		Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud = false;
		return base.PushRoutine(info);
	}
	/// <summary>
	/// Detaches the tile handlers and forgets the tiles; it does not destroy their GameObjects.
	/// </summary>
	public override IEnumerator PopRoutine()
	{
		foreach (MissionTileController tileCtrl in tileCtrls)
		{
			tileCtrl.OnRemoved -= RemoveMissionTile;
		}
		tileCtrls.Clear();
		Singleton<MissionManager>.Instance.OnRewardUpdate -= OnRewardUpdate;
		return base.PopRoutine();
	}
	public override void OnFocus()
	{
		// Refreshes from the cached mission info before listening for further updates.
		Refresh();
		Singleton<MissionManager>.Instance.OnRewardUpdate += OnRewardUpdate;
		if (hideOnFocusLost && hideFocusRoot)
			hideFocusRoot.SetActive(true);
		base.OnFocus();
	}
	public override void OnLostFocus()
	{
		Singleton<MissionManager>.Instance.OnRewardUpdate -= OnRewardUpdate;
		base.OnLostFocus();
	}
	public void Refresh()
	{
		OnRewardUpdate(Singleton<MissionManager>.Instance.currentMissionInfo);
	}
	/// <summary>
	/// Ignored entirely while any tile waits for a server reply, so the list is not rebuilt under a
	/// pending tile.
	/// </summary>
	void OnRewardUpdate(MissionRewardInfo e)
	{
		if (IsAnyTileWaitingForServerCallback())
			return;

		GrabBagData gBagData = GrabBagDataManager.Instance.GetData(e.RewardID, true);
		if (gBagData != null)
		{
			if (rewardImage && !string.IsNullOrEmpty(gBagData.BagTexture))
				LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(gBagData.BagTextureStore, rewardImage, ShowRewardImage);
			rewardNameText.text = LORNETIALocalization.Get(gBagData.DisplayName);
		}
		UpdateCompletionProgress(e.Progress);
		StartCoroutine(UpdateMissionList(e.Missions));
	}

	void ShowRewardImage(object obj)
	{
		rewardImage.gameObject.SetActive(true);
	}

	bool IsAnyTileWaitingForServerCallback()
	{
		foreach (MissionTileController tileCtrl in tileCtrls)
		{
			if (tileCtrl.isWaitingForServerCallback)
				return true;
		}
		return false;
	}
	/// <summary>
	/// Example: tiles [A,B,C] with missions [B,D]. A and C are removed, then the coroutine waits
	/// until the grid has 1 child. B is repopulated, and D is added at sibling index 1.
	/// </summary>
	IEnumerator UpdateMissionList(List<MissionInfo> missions)
	{
		// First remove from display all missions that are not in the list
		int tileIndex = 0;
		while (tileIndex < tileCtrls.Count)
		{
			MissionTileController tileCtrl = tileCtrls[tileIndex];
			// The index advances only when a tile is kept, because RemoveMissionTile shrinks the
			// list in place.
			if (missions.Find((MissionInfo m) => { return m.ID == tileCtrl.mission.ID; }) == null)
				RemoveMissionTile(tileCtrl);
			else tileIndex++;
		}
		// Wait for the deleted tiles to be released
		while (missionListGrid.transform.childCount != tileCtrls.Count)
			yield return null;
		// Update all currently displayed tiles and add new tile for new missions
		for(int i = 0; i < missions.Count; i++)
		{
			MissionInfo mInfo = missions[i];
			int index = FindMissionTileIndex(mInfo.ID);
			if (index >= 0)
				tileCtrls[index].Populate(mInfo);
			else
				AddMissionTile(mInfo, i);
		}
	}

	/// <summary>
	/// Returns -1 when no tile matches; string.Equals compares ordinally.
	/// </summary>
	public int FindMissionTileIndex(string id)
	{
		int index = 0;
		foreach(MissionTileController ctrl in tileCtrls)
		{
			if (string.Equals(ctrl.mission.ID, id))
				return index;
			index++;
		}
		return -1;
	}

	public void AddMissionTile(MissionInfo mission, int newPos)
	{
		GameObject go = missionListGrid.InstantiateAsChild(UIPrefabs.GetPrefab(missionTilePrefabName));
		// Puts the new tile at the mission's position in the incoming list.
		go.transform.SetSiblingIndex(newPos);
		MissionTileController tileCtrl = go.GetComponent<MissionTileController>();
		tileCtrls.Add(tileCtrl);
		// Lets the tile remove itself; RemoveMissionTile unsubscribes it again.
		tileCtrl.OnRemoved += RemoveMissionTile;
		tileCtrl.Populate(mission);
		tileCtrl.PlayInsertTween();
	}

	public void RemoveMissionTile(MissionTileController tile)
	{
		// Remove returns false for a tile already removed, so a repeated call does nothing.
		if (tileCtrls.Remove(tile))
		{
			tile.OnRemoved -= RemoveMissionTile;
			tile.PlayRemoveTween(()=>
			{
				// Destroy is deferred to the end of the frame, so detaching first drops the grid's
				// child count at once for UpdateMissionList's wait.
				tile.transform.parent = null;
				Destroy(tile.gameObject);
			});
		}
	}
	/// <summary>
	/// Checkmark i is on when i &lt; progress. For example, with 3 checkmarks and progress 2, the
	/// first two are on and the claim tween is not played. Progress of 3 or more plays the claim
	/// tween.
	/// </summary>
	public void UpdateCompletionProgress(int progress)
	{
		completionRewardText.text = LORNETIALocalization.Get("!!QUEST_REWARD_COMP");
		for(int i = 0; i < progressCheckmarks.Length; i++)
		{
			if (progressCheckmarks[i] != null)
				progressCheckmarks[i].SetActive(i < progress);
		}
		if(progress >= progressCheckmarks.Length)
		{
			if (progressGroup.activeInHierarchy)
				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(CheckMarkSound);
			showClaimTween.Play();
			Singleton<LORNETIASoundPlayer>.Instance.Play(CheckMarkSound); // play audio 
		}
		else
		{
			if (!progressGroup.activeInHierarchy)
				hideClaimTween.Play();
		}
	}

	void Update()
	{}

	//button click
	public void OnClickClaimGrabBagInfo()
	{
		ShowGrabBagInfo(false);
	}

	//button click
	public void OnClickClaimGrabBag()
	{
		ShowGrabBagInfo(false);
	}

	/// <summary>
	/// Builds a single grab bag from the current reward ID and generates its pool before pushing
	/// the screen.
	/// </summary>
	void ShowGrabBagInfo(bool _auto_claim)
	{
		GrabBagData gbData = GrabBagDataManager.Instance.GetData(Singleton<MissionManager>.Instance.currentMissionInfo.RewardID);
		GrabBag bag = new GrabBag();
		bag.Populate(gbData.ID, gbData, 1);
		GrabBagInfo gbInfo = new GrabBagInfo();
		
		gbInfo.SetAvailableGrabBag(bag);
		gbInfo.GeneratePool();

		ScreenInfo info = new ScreenInfo();

		// Uses the same threshold as UpdateCompletionProgress: progress at least the checkmark
		// count.
		bool reward_available = Singleton<MissionManager>.Instance.currentMissionInfo.Progress >= progressCheckmarks.Length;

		info.Add("grabbag_mode", GrabBagMode.MissionReward);

		// True only when the reward is available and _auto_claim is true; both button handlers
		// pass false.
		bool auto_claim = false;
		if( reward_available )
		{
			if( _auto_claim == true )
				auto_claim = true;
		}

		info.Add("grabbag_auto_claim", auto_claim);
		info.Add("grabbag_progress_description", completionRewardText.text);
		info.Add("grabbag_reward_available", reward_available);
		info.Add("grabbag_progress", Singleton<MissionManager>.Instance.currentMissionInfo.Progress);
		info.Add("grabbag", gbInfo);

		Singleton<UIManager>.Instance.QueuePush("frontEnd_grabBag", info);
	}
}
