using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The league map drawn around a cylinder: a grid of cells wraps around it (columns around,
/// rows up), each node of the league's map layout sits on its cell, and the cylinder turns to
/// bring a node to the front. It builds the nodes from the player's progress (or the league's
/// fight card), refreshes their look, and tells portraits and stars whether their node faces the
/// camera.
/// </summary>
public class MapCylinderController : Singleton<MapCylinderController>
{
	/// <summary>
	/// Turns the cylinder while the player drags across it, when touch input is on; a tap on one
	/// of its nodes picks that node's quest.
	/// </summary>
	public class CylinderSpin : MonoBehaviour, IDragHandler, IPointerClickHandler
	{
		public bool useTouchInput = true;

		/// <summary>
		/// Degrees turned per pixel dragged.
		/// </summary>
		public float DegreesPerPixel = 0.25f;

		/// <summary>
		/// The object turned; this object when empty.
		/// </summary>
		public Transform Target;

		public void OnDrag(PointerEventData eventData)
		{
			if (!useTouchInput || eventData == null)
			{
				return;
			}
			Transform target = Target != null ? Target : transform;
			target.Rotate(Vector3.up, -eventData.delta.x * DegreesPerPixel);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			GameObject tapped = eventData != null ? eventData.pointerCurrentRaycast.gameObject : null;
			MapCylinderNodeScript node = tapped != null ? tapped.GetComponentInParent<MapCylinderNodeScript>() : null;
			if (node != null && node.MapNodeData != null && node.MapNodeData.Quest != null)
			{
				node.OnClickQuestNode();
			}
		}
	}

	[Header("Spawning")]
	public GameObject PortraitSpawnParent;
	public GameObject StarSpawnParent;
	public GameObject PortraitPrefab;
	public GameObject StarPrefab;

	/// <summary>
	/// Made for each node; a bare object with a MapCylinderNodeScript when empty.
	/// </summary>
	public GameObject NodePrefab;

	/// <summary>
	/// What turns (the nodes and grid sit under it); this object when empty.
	/// </summary>
	public Transform CylinderRoot;

	public Camera MapCam;
	public CylinderSpin CylinderSpinScript;

	[Header("Grid")]
	public int GridColumns = 24;
	public float GridRadius = 5f;
	public float GridRowHeight = 1f;

	[Header("Lines")]
	public float LineWidth = 0.1f;
	public float LineSegmentPerMeter = 1f;
	public Material BaseLineMaterial;
	public Material WalkLineMaterial;

	/// <summary>
	/// Seconds an unlock line takes to walk to its next quest.
	/// </summary>
	public float TravelSpeed = 1f;

	/// <summary>
	/// Seconds the cylinder takes to turn to a node.
	/// </summary>
	public float CylinderMoveDuration = 0.5f;

	/// <summary>
	/// Where portraits and stars sit from their node's projected position.
	/// </summary>
	public Vector2 PortraitOffset;

	/// <summary>
	/// How much a node must face the camera (the cosine of its angle from it) to show its portrait;
	/// below HideFacing it hides, and in between it stays as it is.
	/// </summary>
	public float ShowFacing = 0.3f;
	public float HideFacing = 0f;

	[Header("Effects")]
	public GameObject QuestClickVFX;
	public GameObject BossQuestClickVFX;
	public GameObject QuestUnlockVFX;
	public GameObject BossQuestUnlockVFX;
	public GameObject BossQuestClearVFX;

	[Header("Sounds")]
	public AudioClip QuestClickSound;
	public AudioClip LineLoopSound;

	private readonly List<MapCylinderNodeScript> mNodeScripts = new List<MapCylinderNodeScript>();
	private readonly Dictionary<long, GameObject> mGrid = new Dictionary<long, GameObject>();
	private Coroutine mMoveRoutine;
	private int mDifficulty;

	/// <summary>
	/// Set once a quest has been picked to fight, so further clicks on the map are ignored; a new
	/// map clears it.
	/// </summary>
	public bool QuestSelected { get; set; }

	/// <summary>
	/// The league on the map; null before the first Populate.
	/// </summary>
	public LeagueData CurrentLeague { get; private set; }

	/// <summary>
	/// The fight card over the league on the map; null when it has none.
	/// </summary>
	public FightCard currentFightCard { get; private set; }

	/// <summary>
	/// The map's nodes, in layout order.
	/// </summary>
	public List<MapCylinderNodeScript> MapNodeScripts
	{
		get { return mNodeScripts; }
	}

	private Transform Root
	{
		get { return CylinderRoot != null ? CylinderRoot : transform; }
	}

	/// <summary>
	/// Builds the league's map on the player's difficulty (the first difficulty's map when it has
	/// none for it): one node per layout node, placed on its grid cell, with its progress; then
	/// turns to the quest played last, or the first open one.
	/// </summary>
	public void Populate(LeagueData league)
	{
		ClearMap();
		CurrentLeague = league;
		QuestSelected = false;
		if (league == null)
		{
			currentFightCard = null;
			return;
		}
		currentFightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(league.ID);

		mDifficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
		LeagueManager leagues = Singleton<LeagueManager>.Instance;
		MapNodeTemplateData template = leagues.GetLeagueMapTemplateData(league.ID, mDifficulty);
		if (template == null)
		{
			mDifficulty = 0;
			template = leagues.GetLeagueMapTemplateData(league.ID, 0);
		}
		if (template == null)
		{
			Debug.LogWarning("MapCylinderController: league " + league.ID + " has no map");
			return;
		}

		foreach (MapNodeClass node in template.MapNodesAssignDict.Values)
		{
			GameObject nodeObj = NodePrefab != null ? Root.InstantiateAsChild(NodePrefab) : new GameObject();
			nodeObj.name = "Node_" + node.NodeIndex;
			if (NodePrefab == null)
			{
				nodeObj.transform.SetParent(Root, false);
			}
			GameObject cell = GetGridObject(node.Col, node.Row);
			nodeObj.transform.position = cell.transform.position;

			MapCylinderNodeScript script = nodeObj.GetComponent<MapCylinderNodeScript>();
			if (script == null)
			{
				script = nodeObj.AddComponent<MapCylinderNodeScript>();
			}
			script.MapNodeData = node;
			QuestData quest = node.Quest;
			script.linearIndex = quest != null ? league.Quests.FindIndex(q => q.ID == quest.ID) : -1;
			mNodeScripts.Add(script);
		}

		UpdateProgression();
		foreach (MapCylinderNodeScript script in mNodeScripts)
		{
			script.Populate();
		}
		RefreshMapVisualForAll();

		MapCylinderNodeScript focus = GetQuestNode(Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.LastActiveQuest);
		if (focus == null)
		{
			focus = mNodeScripts.Find(n => n.MapNodeData.NodeType == MapNodeClass.MapNodeType.NODE
				&& n.MapNodeData.ProgressionStatus == MapProgression.Unlocked);
		}
		if (focus != null)
		{
			TurnTo(focus, 1f);
		}
	}

	/// <summary>
	/// Refreshes every node's look, lines and selection; after progress changed (progressChanged)
	/// the nodes' progress is read again and their portraits refreshed too.
	/// </summary>
	public void RefreshMapVisualForAll(bool progressChanged = false)
	{
		if (progressChanged)
		{
			UpdateProgression();
		}
		foreach (MapCylinderNodeScript script in mNodeScripts)
		{
			if (script == null || script.MapNodeData == null)
			{
				continue;
			}
			script.RefreshOverlay();
			script.RefreshLineStatus();
			script.RefreshQuestSelectedStatus();
			if (progressChanged)
			{
				script.RefreshPortraitTile();
			}
		}
	}

	/// <summary>
	/// Turns the cylinder over CylinderMoveDuration seconds so the node faces the camera.
	/// </summary>
	public void StartCylinderMoveAnimation(MapCylinderNodeScript node)
	{
		if (node == null)
		{
			return;
		}
		if (mMoveRoutine != null)
		{
			StopCoroutine(mMoveRoutine);
		}
		mMoveRoutine = StartCoroutine(MoveRoutine(node));
	}

	/// <summary>
	/// The node holding the quest, or null.
	/// </summary>
	public MapCylinderNodeScript GetQuestNode(string questID)
	{
		if (string.IsNullOrEmpty(questID))
		{
			return null;
		}
		return mNodeScripts.Find(n => n != null && n.MapNodeData != null && n.MapNodeData.qid == questID);
	}

	/// <summary>
	/// The quest nodes the node's paths lead to (none, one or two), in path order.
	/// </summary>
	public List<MapCylinderNodeScript> GetNextNodes(MapCylinderNodeScript node)
	{
		List<MapCylinderNodeScript> next = new List<MapCylinderNodeScript>();
		if (node == null || node.MapNodeData == null)
		{
			return next;
		}
		foreach (string nodeID in new string[] { node.MapNodeData.NextQuestNode1, node.MapNodeData.NextQuestNode2 })
		{
			if (string.IsNullOrEmpty(nodeID))
			{
				continue;
			}
			MapCylinderNodeScript found = mNodeScripts.Find(n => n.MapNodeData.NodeIndex == nodeID);
			if (found != null && !next.Contains(found))
			{
				next.Add(found);
			}
		}
		return next;
	}

	/// <summary>
	/// The grid cell at column col (around the cylinder, wrapping) and row row (up it), made on
	/// first use.
	/// </summary>
	public GameObject GetGridObject(int col, int row)
	{
		int columns = Mathf.Max(1, GridColumns);
		col = ((col % columns) + columns) % columns;
		long key = ((long)row << 32) | (uint)col;
		GameObject cell;
		if (mGrid.TryGetValue(key, out cell) && cell != null)
		{
			return cell;
		}

		cell = new GameObject("Grid_" + col + "_" + row);
		cell.transform.SetParent(Root, false);
		float angle = col * 2f * Mathf.PI / columns;
		cell.transform.localPosition = new Vector3(Mathf.Sin(angle) * GridRadius, row * GridRowHeight, Mathf.Cos(angle) * GridRadius);
		mGrid[key] = cell;
		return cell;
	}

	/// <summary>
	/// Whether the node's portrait and star show: Selected for the node whose info panel is open,
	/// Show when it faces the camera, Hide when it faces away, Stay in between.
	/// </summary>
	public PortraitShowStatus IsQuestNodeVisible(MapCylinderNodeScript node)
	{
		if (node == null)
		{
			return PortraitShowStatus.Hide;
		}
		if (node == MapCylinderNodeScript.ClickedTile && node.MapNodeData != null && Singleton<UIManager>.HasInstance)
		{
			PVEQuestInfoTileScript info = Singleton<UIManager>.Instance.TryGetScreen<PVEQuestInfoTileScript>();
			if (info != null && info.IsQuestSelected(node.MapNodeData.qid))
			{
				return PortraitShowStatus.Selected;
			}
		}

		float facing = GetFacing(node.transform.position);
		if (facing >= ShowFacing)
		{
			return PortraitShowStatus.Show;
		}
		return facing < HideFacing ? PortraitShowStatus.Hide : PortraitShowStatus.Stay;
	}

	public void PlayMapSound(AudioClip clip)
	{
		if (clip != null)
		{
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clip);
		}
	}

	public void PlayQuestClickSound()
	{
		PlayMapSound(QuestClickSound);
	}

	/// <summary>
	/// Starts or stops the loop heard while an unlock line walks.
	/// </summary>
	public void PlayLineLoopSound(bool play)
	{
		if (LineLoopSound == null)
		{
			return;
		}
		if (play)
		{
			Singleton<LORNETIASoundPlayer>.Instance.PlayLoopSound(LineLoopSound);
		}
		else
		{
			Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(LineLoopSound);
		}
	}

	private void ClearMap()
	{
		if (mMoveRoutine != null)
		{
			StopCoroutine(mMoveRoutine);
			mMoveRoutine = null;
		}
		foreach (MapCylinderNodeScript script in mNodeScripts)
		{
			if (script != null)
			{
				script.RemoveDependencies();
				Destroy(script.gameObject);
			}
		}
		mNodeScripts.Clear();
		MapCylinderNodeScript.ClickedTile = null;
	}

	/// <summary>
	/// Sets each node's progress: quest nodes from the fight card (won, next, later) or from the
	/// player's progress (won, open, locked; open quests of a league closed now cannot be played);
	/// path points count as locked.
	/// </summary>
	private void UpdateProgression()
	{
		WPPVEProgressionData progress = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
		bool leagueOpen = LeagueDataManager.IsLeagueActive(CurrentLeague);
		int nextCardQuest = currentFightCard != null ? currentFightCard.GetNextUnlockedQuestIndex() : 0;

		foreach (MapCylinderNodeScript script in mNodeScripts)
		{
			MapNodeClass node = script.MapNodeData;
			QuestData quest = node.Quest;
			if (node.NodeType != MapNodeClass.MapNodeType.NODE || quest == null)
			{
				node.ProgressionStatus = MapProgression.Locked;
				continue;
			}

			if (currentFightCard != null)
			{
				if (script.linearIndex < 0 || script.linearIndex > nextCardQuest)
				{
					node.ProgressionStatus = MapProgression.Locked;
				}
				else if (script.linearIndex < nextCardQuest)
				{
					node.ProgressionStatus = MapProgression.Completed;
				}
				else
				{
					node.ProgressionStatus = currentFightCard.GetTimeRemaining() > 0 ? MapProgression.Unlocked : MapProgression.UnlockedCantPlay;
				}
				continue;
			}

			int stars;
			progress.GetQuestStarCount(mDifficulty, quest, out stars);
			if (stars > 0)
			{
				node.ProgressionStatus = MapProgression.Completed;
			}
			else if (stars == 0 || progress.IsQuestUnlocked(mDifficulty, quest, CurrentLeague))
			{
				node.ProgressionStatus = leagueOpen ? MapProgression.Unlocked : MapProgression.UnlockedCantPlay;
			}
			else
			{
				node.ProgressionStatus = MapProgression.Locked;
			}
		}
	}

	/// <summary>
	/// How squarely a point faces the camera around the cylinder's axis: 1 straight on, -1 behind.
	/// </summary>
	private float GetFacing(Vector3 point)
	{
		Vector3 axis = Root.position;
		Vector3 toPoint = new Vector3(point.x - axis.x, 0f, point.z - axis.z);
		Vector3 toCamera = MapCam != null
			? new Vector3(MapCam.transform.position.x - axis.x, 0f, MapCam.transform.position.z - axis.z)
			: Vector3.back;
		if (toPoint.sqrMagnitude < 0.0001f || toCamera.sqrMagnitude < 0.0001f)
		{
			return 1f;
		}
		return Vector3.Dot(toPoint.normalized, toCamera.normalized);
	}

	/// <summary>
	/// The turn of the cylinder (degrees about its axis) that puts the node in front of the camera.
	/// </summary>
	private float GetTargetYaw(MapCylinderNodeScript node)
	{
		Vector3 local = Root.InverseTransformPoint(node.transform.position);
		float nodeAngle = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
		float cameraAngle = 180f;
		if (MapCam != null)
		{
			Vector3 toCamera = MapCam.transform.position - Root.position;
			cameraAngle = Mathf.Atan2(toCamera.x, toCamera.z) * Mathf.Rad2Deg;
		}
		return cameraAngle - nodeAngle;
	}

	private void TurnTo(MapCylinderNodeScript node, float t)
	{
		Vector3 euler = Root.eulerAngles;
		euler.y = Mathf.LerpAngle(euler.y, GetTargetYaw(node), t);
		Root.eulerAngles = euler;
	}

	private IEnumerator MoveRoutine(MapCylinderNodeScript node)
	{
		float startYaw = Root.eulerAngles.y;
		float targetYaw = GetTargetYaw(node);
		float elapsed = 0f;
		while (elapsed < CylinderMoveDuration && node != null)
		{
			elapsed += Time.deltaTime;
			Vector3 euler = Root.eulerAngles;
			euler.y = Mathf.LerpAngle(startYaw, targetYaw, Mathf.SmoothStep(0f, 1f, elapsed / CylinderMoveDuration));
			Root.eulerAngles = euler;
			yield return null;
		}
		if (node != null)
		{
			Vector3 euler = Root.eulerAngles;
			euler.y = targetYaw;
			Root.eulerAngles = euler;
		}
		mMoveRoutine = null;
	}
}
