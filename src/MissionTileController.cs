/*
 * Shows one mission as a list tile and forwards the player's actions on it to MissionManager.
 * Populate stores the MissionInfo, fills the texts, icon and reward item, then picks a view state;
 * assigning the state property switches buttons and timers and recolours the tile. Update redraws
 * the countdown and asks for a refresh when it runs out. Every server request passes one shared
 * guard that OnMissionCallback releases.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissionTileController : MonoBehaviour 
{
	#region LORNETIA ITEM MEMBERS
	[SerializeField]
	Image[] typeColoredImages;

	[SerializeField]
	Image[] typeColoredBarImages;
	
	[SerializeField]
	LORNETIAText title;

	[SerializeField]
	LORNETIAText description;

	[SerializeField]
	LORNETIAText progress;

	[SerializeField]
	LORNETIAText missionType;

	[SerializeField]
	GameObject limitedTimerObject;

	[SerializeField]
	LORNETIAText limitedTimerValue;

	[SerializeField]
	GameObject timerObject;

	[SerializeField]
	LORNETIAText timerValue;

	[SerializeField]
	Image tileTypeImage;

	[SerializeField]
	GameObject rewardSpawnPoint;

	[SerializeField]
	Button trashButton;

	[SerializeField]
	Button completeButton;

	[SerializeField]
	Color limitedTimeColor;

	[SerializeField]
	Color completeColor;

	[SerializeField]
	Color defaultColor;

	[SerializeField]
	Color missionDisabledColor;

	[SerializeField]
	Color limitedTimeBarColor;

	[SerializeField]
	Color completeBarColor;

	[SerializeField]
	Color defaultBarColor;

	[SerializeField]
	GameObject progressGO;

	[Header("Rush Refresh Button")]
	[SerializeField]
	Button rushRefreshButton;

	[SerializeField]
	LORNETIAText rushRefreshCost;

	[Header("List Animation")]
	[SerializeField]
	UITweenController removeTileTween;

	[SerializeField]
	UITweenController insertTileTween;


	/// <summary>
	/// The token found here is written straight into the type label; a type missing from the map
	/// leaves that label's previous text as it was.
	/// </summary>
	public static readonly Dictionary<MissionType, string> MISSION_TYPE_LABELS = new Dictionary<MissionType, string>()
	{
		{ MissionType.Victory,			"!!MISSION_TYPE_VICTORY"	},
		{ MissionType.SS_Levelup,		"!!MISSION_TYPE_SS_LEVELUP"},
		{ MissionType.Loot,				"!!MISSION_TYPE_LOOT"	},
		{ MissionType.UseItem,			"!!MISSION_TYPE_USE_ITEM"},
		{ MissionType.Enhance,			"!!MISSION_TYPE_ENHANCE"	},
		{ MissionType.Moves,			"!!MISSION_TYPE_MOVES"	},
		{ MissionType.Moves_Levelup,	"!!MISSION_TYPE_MOVES_LEVELUP"	},
		{ MissionType.Posters,			"!!MISSION_TYPE_POSTERS"	},
		{ MissionType.FactionJoin,		"!!MISSION_TYPE_FACTION_JOIN"	},
		{ MissionType.FactionBeg,		"!!MISSION_TYPE_FACTION_BEG"		},
		{ MissionType.FactionHelp,		"!!MISSION_TYPE_FACTION_HELP"	},
		{ MissionType.Talent,			"!!MISSION_TYPE_TALENT"	},
		{ MissionType.Rarity,			"!!MISSION_TYPE_RARITY"	},
	};
	#endregion


	/// <summary>
	/// Populate picks COMPLETED when the mission can be claimed, TIMEOUT while a dump timer is set,
	/// and PROGRESS otherwise.
	/// </summary>
	private enum MissionTileState
	{
		PROGRESS,
		COMPLETED,
		TIMEOUT
	}

	//Sounds 

	public AudioClip ClaimSound;
	public AudioClip InventorySound;


	// Current View State
	private MissionTileState m_CurrState;

	/// <summary>
	/// Assigning this property is what redraws the tile. m_Mission must be set before the first
	/// assignment, because TIMEOUT reads SpeedupCost and the colour step reads IsLimitedTime.
	/// </summary>
	private MissionTileState currState
	{
		get
		{
			return m_CurrState;
		}
		set
		{
			m_CurrState = value;

			switch(m_CurrState)
			{
				case MissionTileState.PROGRESS:
					progressGO.SetActive(true);

					completeButton.gameObject.SetActive(false);
					rushRefreshButton.gameObject.SetActive(false);
					timerObject.SetActive(false);

					//if mission is a member of the base category then no trashing
					trashButton.gameObject.SetActive(IsTrashable());
					break;
				case MissionTileState.COMPLETED:
					progressGO.SetActive(false);

					completeButton.gameObject.SetActive(true);
					rushRefreshButton.gameObject.SetActive(false);
					trashButton.gameObject.SetActive(false);
					timerObject.SetActive(false);
					break;
				case MissionTileState.TIMEOUT:
					progressGO.SetActive(false);

					completeButton.gameObject.SetActive(false);
					rushRefreshButton.gameObject.SetActive(true);
					trashButton.gameObject.SetActive(false);
					timerObject.SetActive(true);
					rushRefreshCost.text = m_Mission.SpeedupCost.ToString();
					break;
			}

			UpdateMissionTypeColor();
		}
	}

	private MissionInfo m_Mission;

	public MissionInfo mission
	{
		get
		{
			return m_Mission;
		}
	}

	/// <summary>
	/// Raised only from OnMissionCallback, after a request succeeds.
	/// </summary>
	public event Action<MissionTileController> OnRemoved;

	/// <summary>
	/// Limited time outranks the state, so a claimable limited-time mission still gets
	/// limitedTimeColor. Null entries in either array are skipped.
	/// </summary>
	void UpdateMissionTypeColor()
	{
		Color typeColor = defaultColor;
		Color typeBarColor = defaultBarColor;
		if(m_Mission.IsLimitedTime)
		{
			typeColor = limitedTimeColor;
			typeBarColor = limitedTimeBarColor;
		}
		else if(currState == MissionTileState.COMPLETED)
		{
			typeColor = completeColor;
			typeBarColor = completeBarColor;
		}
		else if(currState == MissionTileState.TIMEOUT)
		{
			typeColor = missionDisabledColor;
			typeBarColor = Color.white;
		}

		foreach(Image img in typeColoredImages)
		{
			if(img != null)
			{
				img.color = typeColor;
			}
		}

		foreach(Image img in typeColoredBarImages)
		{
			if(img != null)
			{
				img.color = typeBarColor;
			}
		}
	}

	/// <summary>
	/// Only limited-time tiles in PROGRESS and tiles in TIMEOUT tick; any other tile does nothing
	/// here.
	/// </summary>
	void Update()
	{
		if(currState == MissionTileState.PROGRESS)
		{
			if(m_Mission.IsLimitedTime)
			{
				//Refresh Time
				limitedTimerObject.SetActive(true);
				timerObject.SetActive(false);

				// Remaining time is the target timestamp minus the current server Unix time. For
				// example, a TimeLimit of 1000 against a server time of 940 leaves 60, and at 0 or
				// below a refresh is requested.
				int timer = (int)(m_Mission.TimeLimit - TFUtils.ServerTimeUtc.UnixTimestamp());
				limitedTimerValue.text = PlayerInfoScript.BuildSeasonDaysString(timer);

				//Check if this mission has expired
				if(timer <= 0 && ReadyForServerCall())
				{
					// ReadyForServerCall sets the waiting flag, so later frames with an expired
					// timer send nothing more until OnMissionCallback clears it.
					MissionManager.Instance.GetMissionsNow(new MessageCallback(OnMissionCallback));
				}
			}
		}
		else if (currState == MissionTileState.TIMEOUT)
		{
			//Refresh Timer
			limitedTimerObject.SetActive(false);
			timerObject.SetActive(true);

			int timer = (int)(m_Mission.DumpTimer - TFUtils.ServerTimeUtc.UnixTimestamp());
			// Cleared on every frame in this state, so only another Populate restores the
			// description.
			description.text = string.Empty;
			timerValue.text = PlayerInfoScript.BuildSeasonDaysString(timer);

			//Check if this timer has expired
			if(timer <= 0 && ReadyForServerCall())
			{
				MissionManager.Instance.GetMissionsNow(new MessageCallback(OnMissionCallback));
			}
		}
	}

	/// <summary>
	/// The tile can be populated again, because the reward slot is emptied before a new item is
	/// spawned into it.
	/// </summary>
	public void Populate(MissionInfo mission)
	{
		m_Mission = mission;

		if(m_Mission.IsLimitedTime)
		{
			limitedTimerObject.SetActive(true);
		}
		else
		{
			limitedTimerObject.SetActive(false);
		}

		title.text = mission.Title;
		description.text = mission.Description;
		progress.text = string.Format("{0}/{1}", mission.Progress, mission.Target);

		string missionTypeToken = null;
		if(MISSION_TYPE_LABELS.TryGetValue(mission.Type, out missionTypeToken))
		{
			missionType.text = missionTypeToken;
		}

		tileTypeImage.sprite = mission.IsLimitedTime ? 
			SharedSpritesHolder.Instance.MissionLimitedTimeIcon :
			SharedSpritesHolder.Instance.GetMissionTypeIcon(mission.Type);

		tileTypeImage.enabled = tileTypeImage.sprite != null;

		limitedTimerObject.SetActive(mission.IsLimitedTime);

		//Display reward item
		rewardSpawnPoint.transform.DestroyAllChildren();

		// The spawned object may carry a poster tile or a currency tile, and the parameter type
		// picks the OnClickReward overload. Any other kind, or a null result, gets no click
		// handler.
		GameObject tileGO = ItemManager.Instance.PopulateItemPanel(rewardSpawnPoint, mission.rewardEntry,  
			PosterTileMode.PostMatch, CurrencyTileScript.TileMode.WithAmount, false, false);

		if(tileGO != null)
		{
			PosterTileScript posterTile = tileGO.GetComponent<PosterTileScript>();
			CurrencyTileScript currencyTile = tileGO.GetComponent<CurrencyTileScript>();
			if(posterTile != null)
			{
				posterTile.OnClickCallback = OnClickReward;
			}
			else if(currencyTile != null)
			{
				currencyTile.OnClickCallback = OnClickReward;
				currencyTile.ButtonActive(true);
			}
		}

		//Update Buttons depending on status of mission
		if(mission.CanClaim)
		{
			// Claimable wins over a dump timer. With CanClaim false, a DumpTimer above 0 gives
			// TIMEOUT, and a DumpTimer of 0 gives PROGRESS.
			currState = MissionTileState.COMPLETED;
		}
		else
		{
			if(mission.DumpTimer > 0)
			{
				currState = MissionTileState.TIMEOUT;
			}
			else
			{
				currState = MissionTileState.PROGRESS;
			}
		}

		// Fills the timer text straight away, for the state just set.
		Update();
	}

	public void PlayInsertTween()
	{
		insertTileTween.Play();
	}

	public void PlayRemoveTween(EventDelegate.Callback onFinished)
	{
		removeTileTween.PlayWithCallback(onFinished, true);
	}

	void OnClickReward(PosterTileScript _sc)
	{
		RewardEntry awardEntry = _sc.mReward;
		UIScreen.ScreenInfo popupInfo = new UIScreen.ScreenInfo();
		
		if(awardEntry.ItemRewarded.Poster != null)
		{
			popupInfo.Add("poster", awardEntry.ItemRewarded.Poster);
			Singleton<UIManager>.Instance.QueuePush
				(UIPrefabs.GetPrefab<UIScreen>("frontEnd_poster_detail"), popupInfo);	
		}
	}
	
	/// <summary>
	/// Shows a token modal, or failing that a loot modal, with the reward amount; the inventory
	/// sound plays in either case.
	/// </summary>
	void OnClickReward(CurrencyTileScript _ct)
	{
		RewardEntry awardEntry = _ct.CurrencyReward;
		
		//Show Detail Inventory Boxes
		if(awardEntry.ItemRewarded.Token != null)
		{
			InventoryModalsScript.ShowToken(awardEntry.ItemRewarded.Token,
																			  awardEntry.Amount, true);
		}
		else if (awardEntry.ItemRewarded.Currency != null)
		{
			InventoryModalsScript.ShowLoot(awardEntry.ItemRewarded.Currency,
			                               awardEntry.Amount, true);
		}

		LORNETIASoundPlayer.Instance.PlayOneShot(InventorySound);
	}

	/// <summary>
	/// Limited-time missions and missions whose category is exactly "base" cannot be trashed.
	/// </summary>
	bool IsTrashable()
	{
		if(m_Mission.IsLimitedTime)
		{
			return false;
		}

		MissionDataData data = MissionDataDataManager.Instance.GetData(m_Mission.ID);
		if(string.Equals(data.Category, "base"))
		{
			return false;
		}
		return true;
	}

	private bool m_IsWaitingForServerCallback;
	public bool isWaitingForServerCallback
	{
		get
		{
			return m_IsWaitingForServerCallback;
		}
	}
	/// <summary>
	/// Test-and-set guard shared by every request from this tile: the first caller gets true and
	/// sets the flag, and later callers get false until it is cleared again.
	/// </summary>
	bool ReadyForServerCall()
	{
		if(m_IsWaitingForServerCallback)
		{
			return false;
		}
		m_IsWaitingForServerCallback = true;
		return true;
	}

	public void OnClickDump()
	{
		if(ReadyForServerCall())
		{
			MissionManager.Instance.DumpMission(m_Mission.ID, new MessageCallback(OnMissionCallback));
		}
	}

	/// <summary>
	/// The claim sound plays on every click, even when no request is sent.
	/// </summary>
	public void OnClickClaim()
	{
		if(ReadyForServerCall())
		{
			MissionManager.Instance.ClaimMission(m_Mission.ID, new MessageCallback(OnMissionCallback));
		}

		LORNETIASoundPlayer.Instance.PlayOneShot(ClaimSound);
	}

	public void OnClickRushRefresh()
	{
		if(!ReadyForServerCall())
		{
			return;
		}

		// SpeedupCost is checked against the HardCurrency balance. A cost of 50 with 30 held opens
		// a pack offer for the missing 20 and passes RushMission to continue afterwards; holding
		// 50 or more rushes at once.
		string currencyId = "HardCurrency";
		string currencyName = CurrencyDataManager.Instance.GetData(currencyId).CurrencyName;
		int playerCurrencyAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(currencyId);

		if(playerCurrencyAmount < m_Mission.SpeedupCost)
		{
			int difference = m_Mission.SpeedupCost - playerCurrencyAmount;
			// The last callback clears the waiting flag so the tile can send requests again.
			StorePackOfferPopup.ShowCashPackOffer(difference,
				LORNETIALocalization.Get("!!CURRENCY_CASH_ACCESS_LOOT"), RushMission, new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.loot, "loot"),
				() => { m_IsWaitingForServerCallback = false;});
		} 
		else 
		{
			RushMission();
		}
	}

	/// <summary>
	/// The guard was already taken in OnClickRushRefresh, so it is not checked here.
	/// </summary>
	private void RushMission()
	{
		MissionManager.Instance.RushMission(m_Mission.ID, new MessageCallback(OnMissionCallback));

	}

	/// <summary>
	/// The flag is cleared first, then OnRemoved fires on success or a critical error is logged,
	/// and in both cases the mission screen is refreshed.
	/// </summary>
	void OnMissionCallback(bool success, Dictionary<string, object> dict)
	{
		m_IsWaitingForServerCallback = false;

		if(success)
		{
			if (OnRemoved != null)
			{
				OnRemoved(this);
			}
		}
		else
		{
			LORNETIADebug.LogCriticalError("Mission call failed");
		}

		MissionMainController missionScreen = Singleton<UIManager>.Instance.GetScreen<MissionMainController>();
		missionScreen.Refresh();
	}
}
