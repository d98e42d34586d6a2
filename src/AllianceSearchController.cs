/*
 * Lists alliances for browsing or searching as tiles stacked 120 units apart under
 * allianceListRootObject. Pushing the screen hooks two multiplayer events, and popping or
 * destroying it unhooks them. PostPush shows a random window of cached open alliances, or requests
 * them first. A text search looks for an exact name among the other alliances and asks the server
 * when the cache lacks it. When that reply is null, it falls back to a name search of open
 * alliances; an empty search reloads the open alliances.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class AllianceSearchController : UIScreen 
{
	public InputField SearchBoxInputField;
	public GameObject AllianceTilePrefab;
	public RectTransform allianceListRootObject;
	public Button mainAllianceButton;
	public const string prefabName = "frontEnd_allianceSearch";

	/// <summary>
	/// Records whether the two handlers are attached, so repeated HookComms calls with the same
	/// value change nothing.
	/// </summary>
	private bool mIsCommHooked = false;

	public int initNumAlliances = 5;
	/// <summary>
	/// Set on each search click; while empty, the open-alliance reply shows a random selection
	/// instead of filtering.
	/// </summary>
	private string currentSearchString = string.Empty;

	void Awake()
	{
		AllianceTilePrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(AllianceTilePrefab, false) as GameObject;
	}

	public static bool isOpen
	{
		get {
			AllianceSearchController controller = Singleton<UIManager>.Instance.TryGetScreen<AllianceSearchController>();
			return controller != null;
		}
	}

	public override void Setup()
	{
	}
	
	#region transitions
	
	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		HookComms(true);
		
		yield return null;
	}

	public override void PostPush()
	{
		base.PostPush();

		// Uses cached open alliances when any exist; otherwise it requests them and lets
		// OnProcessOpenAlliances build the list.
		if (Singleton<AllianceManager>.Instance.OpenAlliances.Count == 0)
		{
			
			TFServerOp op = Multiplayer.Multiplayer.GetOpenAlliances(Singleton<SessionManager>.Instance.theSession);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_OPEN_ALLIANCES, null, op);
			op.Execute();
		}
		else
		{
			OnOpenAlliancesCompleted();
		}
	}
	
	public override IEnumerator PopRoutine()
	{
		HookComms(false);
		yield return null;
	}
	
	#endregion
	
	private void HookComms(bool hook)
	{
		if(mIsCommHooked != hook)
		{
			if(hook)
			{
				Singleton<ICMultiplayer>.Instance.onProcessOtherAlliances += OnProcessOtherAlliances;
				Singleton<ICMultiplayer>.Instance.onProcessOpenAlliances += OnProcessOpenAlliances;
			}
			else if(Singleton<ICMultiplayer>.HasInstance)
			{
				Singleton<ICMultiplayer>.Instance.onProcessOtherAlliances -= OnProcessOtherAlliances;
				Singleton<ICMultiplayer>.Instance.onProcessOpenAlliances -= OnProcessOpenAlliances;
			}
			mIsCommHooked = hook;
		}
	}
	
	void OnDestroy()
	{
		HookComms(false);
	}

	/// <summary>
	/// An empty box always re-requests open alliances instead of reusing the cache.
	/// </summary>
	public void OnSearchButtonClicked()
	{
		ClearResults();
		currentSearchString = SearchBoxInputField.text;

		if (string.IsNullOrEmpty(currentSearchString))
		{
			TFServerOp op = Multiplayer.Multiplayer.GetOpenAlliances(Singleton<SessionManager>.Instance.theSession);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_OPEN_ALLIANCES, null, op);
			op.Execute();
		}
		else
		{
			CheckForPrivateAlliance(currentSearchString);
		}
	}

	/// <summary>
	/// Compares whole names case-insensitively; only a cache miss asks the server for that single
	/// name.
	/// </summary>
	private void CheckForPrivateAlliance(string searchString)
	{
		bool containsAllianceByName = false;
		if (Singleton<AllianceManager>.Instance.OtherAlliances.Count > 0)
		{
			List<AllianceData> alliances = Singleton<AllianceManager>.Instance.OtherAlliances;
			foreach (AllianceData alliance in alliances)
			{
				if (alliance.Name.ToLower() == searchString.ToLower())
				{
					containsAllianceByName = true;
					break;
				}
			}
		}

		if (!containsAllianceByName)
		{
			List<string> names = new List<string>();
			names.Add(searchString);

			TFServerOp op = Multiplayer.Multiplayer.GetOtherAlliances(Singleton<SessionManager>.Instance.theSession, names);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_OTHER_ALLIANCES, null, op);
			op.Execute();
		}
		else
		{
			OnPrivateAllianceCheck();
		}
	}

	public void OnPrivateAllianceCheck()
	{
		List<AllianceData> alliances = Singleton<AllianceManager>.Instance.OtherAlliances;
		float offset = 0;
		foreach (AllianceData alliance in alliances)
		{
			if(alliance.Name.ToLower() == currentSearchString.ToLower())
			{
				AddAllianceSearchResult(alliance, offset);
				offset -= 120;
			}
		}

		// Content height grows by 120 per tile: three matches leave offset at -360, so the height
		// becomes 360.
		allianceListRootObject.sizeDelta = new Vector2(allianceListRootObject.sizeDelta.x, offset*-1);
	}

	public void OnPrivateAllianceCheckFailed()
	{
		TFServerOp op = Multiplayer.Multiplayer.GetOpenAlliancesByName(Singleton<SessionManager>.Instance.theSession, currentSearchString);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_OPEN_ALLIANCES_BY_NAME, null, op);
		op.Execute();
	}

	/// <summary>
	/// Case-insensitive substring match over the open alliances.
	/// </summary>
	private void FindAlliancesWithSearchString(string search)
	{
		ClearResults();
		
		
		List<AllianceData> alliances = Singleton<AllianceManager>.Instance.OpenAlliances;
		float offset = 0;
		foreach (AllianceData alliance in alliances)
		{
			if(alliance.Name.ToLower().Contains(search.ToLower()))
			{
				AddAllianceSearchResult(alliance, offset);
				offset -= 120;
			}
		}
		
		allianceListRootObject.sizeDelta = new Vector2(allianceListRootObject.sizeDelta.x, offset*-1);
	}
	
	/// <summary>
	/// Shows num consecutive alliances from a random start. Random.Range with ints excludes its
	/// maximum, so with 8 alliances and num 5 the start is 0 to 2. With fewer alliances than num,
	/// all are shown from index 0.
	/// </summary>
	private void PopulateRandomAlliances(int num)
	{
		ClearResults();
		
		List<AllianceData> alliances = Singleton<AllianceManager>.Instance.OpenAlliances;
		float offset = 0;
		
		int startingIndex = 0;
		if (alliances.Count >= num)
		{
			startingIndex = Random.Range(0,alliances.Count-num);
		}
		else
		{
			num = alliances.Count;
		}
		
		for (int i = 0; i < num; i++)
		{
			AllianceData alliance = alliances[i+startingIndex];
			
			AddAllianceSearchResult(alliance, offset);
			offset -= 120;
		}
		
		allianceListRootObject.sizeDelta = new Vector2(allianceListRootObject.sizeDelta.x, offset*-1);
	}
	
	/// <summary>
	/// Parents the tile under the list root, resets its scale after parenting, and places it at x 0
	/// and the given y.
	/// </summary>
	private void AddAllianceSearchResult(AllianceData alliance, float offset)
	{
		float xOffset = 0f;
		float yOffset = offset;
		Vector3 allianceInitPos = new Vector3(xOffset, yOffset, AllianceTilePrefab.transform.position.z);
		
		GameObject newListing = Instantiate(AllianceTilePrefab, AllianceTilePrefab.transform.position, AllianceTilePrefab.transform.rotation) as GameObject;
		newListing.transform.SetParent(allianceListRootObject.gameObject.transform);
		newListing.transform.localScale = Vector3.one;
		newListing.transform.localPosition = allianceInitPos;
		
		
		AllianceAllianceTileController tileController = newListing.GetComponent<AllianceAllianceTileController>();
		
		tileController.UpdateAllianceInfo(alliance);
	}
	
	/// <summary>
	/// Unity destroys the children at the end of the frame, so the loop can walk the transform
	/// while queuing them.
	/// </summary>
	private void ClearResults()
	{
		
		foreach (Transform child in allianceListRootObject.transform)
		{
			Destroy(child.gameObject);
		}
	}

	public void OnOpenAlliancesCompleted()
	{
		if ( string.IsNullOrEmpty(currentSearchString) )
		{
			PopulateRandomAlliances(initNumAlliances);
		}
		else
		{
			FindAlliancesWithSearchString(currentSearchString);
		}
	}
		
	private void OnEnable()
	{

	}

	#region Communications
	/// <summary>
	/// A non-null reply lets the other-alliance cache be filtered for the exact name; null falls
	/// back to a server name search over open alliances.
	/// </summary>
	private void OnProcessOtherAlliances(List<AllianceData> data)
	{
		if (data != null)
		{
			OnPrivateAllianceCheck();
		}
		else
		{
			OnPrivateAllianceCheckFailed();
		}
	}

	private void OnProcessOpenAlliances(List<AllianceData> data)
	{
		OnOpenAlliancesCompleted();
	}
	#endregion
}
