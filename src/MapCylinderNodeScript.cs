/*
 * Drives one quest node on the cylinder map. Populate builds the node's portrait and star tiles
 * through MapCylinderController, and for non-boss Generator nodes it draws up to two LineRenderer
 * paths through grid objects toward the next Generator nodes. OnClickQuestNode handles clicks: it
 * records the active quest in PlayerInfoScript state, opens or fills the PVE info screen, and
 * tracks the selection in the static ClickedTile. RefreshOverlay, RefreshLineStatus and
 * RefreshQuestSelectedStatus recolor and toggle child objects from ProgressionStatus, and
 * UnlockWalkLine animates a second line along each stored path before showing the reached nodes'
 * tiles. DrawLine fills LinePath and LineSegmentCounts, which must stay index-aligned because
 * Update and TriggerWalkLine read them together.
 */
using MapNodeTypes = MapNodeClass.MapNodeType;
using MapNodePathTypes = MapNodeClass.MapPathType;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class MapCylinderNodeScript : MonoBehaviour {

    /// <summary>
    /// Scaled to 200 over half a second while this node is ClickedTile, and snapped back to 100
    /// otherwise, in RefreshQuestSelectedStatus.
    /// </summary>
    public GameObject										ObjectToScaleWhenSelected;
    /// <summary>
    /// RefreshOverlay makes these active only while the node is not locked, and enables or disables
    /// their UITweeners to match.
    /// </summary>
    public GameObject[]										ObjectsToEnableWhenUnlocked;
    /// <summary>
    /// Active only while this node is ClickedTile and not locked; for fight-card nodes, only when
    /// StarCount is zero or less.
    /// </summary>
    public GameObject[]										ObjectsToEnableWhenSelected;
    /// <summary>
    /// RefreshOverlay shows these only when the node is Completed, with their UITweeners enabled to
    /// match.
    /// </summary>
    public GameObject[]										ObjectsToEnableWhenCleared;
    /// <summary>
    /// One LineRenderer per outgoing path: index 0 follows NextNode1 and index 1 follows NextNode2.
    /// DrawLine creates them and RemoveDependencies destroys them.
    /// </summary>
    public LineRenderer[]									Lines = new LineRenderer[2];
    /// <summary>
    /// Per path, the grid-object transforms the line passes through, starting at this node's own
    /// grid object. A slot stays null when DrawLine returns before reaching that index.
    /// </summary>
    public List<Transform>[]								LinePath = new List<Transform>[2];
    /// <summary>
    /// Per path, the vertex count of each segment, where entry k is the segment from LinePath[i][k]
    /// to LinePath[i][k+1]. Populate recreates these lists and DrawLine appends to them.
    /// </summary>
    public List<int>[]	 									LineSegmentCounts = new List<int>[2];

    /// <summary>
    /// Quests of the Generator nodes reached along each path. RefreshLineStatus fills this without
    /// duplicates, and a click copies it into the player's state.
    /// </summary>
    public List<QuestData>									NextQuests = new List<QuestData>();
    public MapNodeClass										MapNodeData;
	
    /// <summary>
    /// Gray while the node is locked; otherwise the survival color, the theme's path color, or
    /// white for a boss. RefreshOverlay sets it.
    /// </summary>
    public Color PathColor
	{
        get; private set;		
    }
    
    private MapPortraitTileScript							PortraitScript = null;
    private MapStarTileScript								StarScript = null;
    /// <summary>
    /// Used only by the DebugUnlock toggle in RefreshOverlay, and flips on every use.
    /// </summary>
    private bool 											currentLockState = true;

    /// <summary>
    /// While set, Update calls RefreshOverlay, which flips the shown lock state once and clears
    /// this flag.
    /// </summary>
    public bool 											DebugUnlock = false;
    /// <summary>
    /// OnClickQuestNode compares this with the fight card's next unlocked quest index.
    /// </summary>
    public int												linearIndex;

    /// <summary>
    /// While true, UpdateVisibility stops pushing visibility status to the tiles, so the caller can
    /// drive them directly.
    /// </summary>
    private bool 											mVisibilityAutoUpdateLock = false;

    /// <summary>
    /// Filled from PVE progression for the current difficulty on each click, and read by
    /// RefreshQuestSelectedStatus.
    /// </summary>
    private int												StarCount;
    public bool												isFightCard;
    private FightCard										currentFightCard;

    /// <summary>
    /// Two theme colors, indexes 0 and 1, read through GetVFXColor.
    /// </summary>
    private List<Color>										VFXColor = new List<Color>();
    /// <summary>
    /// Shared by all nodes, so at most one node counts as selected at a time.
    /// </summary>
    public static MapCylinderNodeScript						ClickedTile = null;

    // Hidden Member
	private List<WrestlerItem>								mWrestlers = new List<WrestlerItem>();
    /// <summary>
    /// One walk line per path, or null when that path has no target. It stays index-aligned with
    /// mEndNodes, and UnlockWalkLine clears both lists.
    /// </summary>
    private List<LineRenderer>								mWalkLines = new List<LineRenderer>();
	private List<MapCylinderNodeScript> 					mEndNodes = new List<MapCylinderNodeScript>();

    [SerializeField]
    private GameObject ClearVfxObject()
    {
        // ActivateClearVFX spawns this only when the controller returns a non-null object.
        return MapCylinderController.Instance.BossQuestClearVFX;
    }

    /// <summary>
    /// When nodeData is null, the current MapNodeData is kept. The tiles are created before
    /// SetInitialStatus because that method pushes the first visibility status to them.
    /// </summary>
    public void Populate(MapNodeClass nodeData = null)
    {
        if(nodeData != null)
            MapNodeData = nodeData;
        // Reset so that a repeated Populate does not keep quests gathered earlier.
        NextQuests = new List<QuestData>();
        PopulateMapPortrait();
        PopulateMapStar();

        // Fresh lists are created on every call, because DrawLine only appends to them.
        for(int i = 0; i < LineSegmentCounts.Length; ++i)
            LineSegmentCounts[i] = new List<int>();
        
        // Boss and non-Generator nodes draw no path lines.
        if(MapNodeData.NodeType == MapNodeTypes.Generator && !MapNodeData.IsBoss)
            DrawLine();
		
		SetInitialStatus ();
    }
    
    /// <summary>
    /// 클리어 시 보스의 이펙트 처리.
    /// </summary>
    public void ActivateClearVFX() {
        GameObject obj = ClearVfxObject();
        if( obj != null ) {
            // Spawned as a child, so the effect follows the node's transform.
            this.transform.InstantiateAsChild( obj );
        }
    }

    /// <summary>
    /// Populates the map portrait.
    /// </summary>
    public void PopulateMapPortrait()
    {
        // && binds tighter than ||, so a Completed node gets a portrait whatever its type, while
        // Unlocked and UnlockedCantPlay need a Generator. Locked nodes get none here;
        // TriggerWalkLine calls this again once they are reached.
        if(MapNodeData.NodeType == MapNodeTypes.Generator &&
            (MapNodeData.ProgressionStatus == MapProgression.Unlocked ||
                MapNodeData.ProgressionStatus == MapProgression.UnlockedCantPlay) ||
            MapNodeData.ProgressionStatus == MapProgression.Completed
          )
        {
            // The tile is spawned under the controller's shared parent, not this node, so
            // RemoveDependencies has to destroy it explicitly.
            GameObject portraitObj = MapCylinderController.Instance.PortraitSpawnParent.transform.InstantiateAsChild( MapCylinderController.Instance.PortraitPrefab );
            MapPortraitTileScript portraitTileObj = portraitObj.GetComponent<MapPortraitTileScript>();
            portraitTileObj.Populate(this);
            PortraitScript = portraitTileObj;
        }
    }

    /// <summary>
    /// Populates the map star.
    /// </summary>
    public void PopulateMapStar()
    {
        // Every Generator node gets a star tile, whatever its progression.
        if (MapNodeData.NodeType == MapNodeTypes.Generator)
        {
            GameObject starObj
                = MapCylinderController.Instance.StarSpawnParent.transform.InstantiateAsChild( MapCylinderController.Instance.StarPrefab );

            MapStarTileScript starTileObj = starObj.GetComponent<MapStarTileScript>();
            starTileObj.Populate(this);
            StarScript = starTileObj;
        }
    }
    
    public void ShowXPPresentation(int _xp){
        // Relies on StarScript, which PopulateMapStar creates only for Generator nodes.
        StarScript.ShowXPPresentation(_xp);
    }

    /// <summary>
    /// Raises the click quest node event.
    /// </summary>
	public void OnClickQuestNode(bool isAutoSelecting = false, bool shouldRotateCylinder = true)
    {
        // Clicks are ignored while the controller has a quest selected, or while the UI is busy or
        // has queued screens.
        if (MapCylinderController.Instance.QuestSelected)
            return;
        
        if (UIManager.HasInstance && (UIManager.Instance.isScreenBusy || UIManager.Instance.QueueCount > 0))
            return;


        PVEQuestInfoTileScript infoScreen = UIManager.Instance.TryGetScreen<PVEQuestInfoTileScript>();
        if( infoScreen != null ) {
            QuestData selectedQuest = infoScreen.GetLastSelectedQuest();
            // A repeated click on the quest already shown is ignored while the info screen is
            // still tweening.
            if( MapNodeData.Quest.ID == selectedQuest.ID && infoScreen.IsAnyTweenActive() ) {
                return;
            }
        }

        // fight card
        if (FightCardManager.Instance != null && MapNodeData != null && MapNodeData.Quest != null)
        {
			// Looked up by league. isFightCard then decides which branch the click logic below
			// takes.
			currentFightCard = FightCardManager.Instance.GetFightCardOfLeagueID(MapNodeData.Quest.League.ID);
            isFightCard = currentFightCard != null;

            int gameDiffculty = PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty();
            var pveProgressionData = PlayerInfoScript.Instance.SaveData.PVEProgressionData;

			// Stores the star count for this quest at the current difficulty, which
			// RefreshQuestSelectedStatus uses later.
			pveProgressionData.GetQuestStarCount( gameDiffculty, MapNodeData.Quest, out StarCount );
        }

        // True only when the info window is already open for this same node, so a second click on
        // it goes to the closing branch.
        bool isInfoWindowActive
            = infoScreen != null && infoScreen.mInfoWindowActive && ClickedTile == this;
		bool isAutoSelectWrong = false;
		// For fight-card nodes, a manual click or an auto-select at the wrong index blocks the
		// prep screen. For example, with a next unlocked index of 3, only an auto-select of a node
		// with linearIndex 3 gets through. Non-fight-card nodes are never blocked here.
		if ((isFightCard && !isAutoSelecting) || isFightCard && linearIndex != currentFightCard.GetNextUnlockedQuestIndex())
        {
            isAutoSelectWrong = true;
        }
        
        // display card pre match screen when nonAutoSelect or AutoSelect with correct index
        if (!isAutoSelectWrong)
        {
            if (!isInfoWindowActive)
            {
                UIScreen screen = UIManager.Instance.TopScreen();
                // Continues only when the top screen is one of these three map screens. Returning
                // here also skips the visual refresh and the cylinder rotation.
                if ((screen.m_PrefabShortName != "frontEnd_cylinder"
						&& screen.m_PrefabShortName != "frontEnd_event_info"
					&& screen.m_PrefabShortName != "frontEnd_pve_sidebar"
						) || UIManager.Instance.isScreenBusy)
                    return;
                
                // The list is rebuilt, not appended, so quests from a previous selection do not
                // remain.
                PlayerInfoScript.Instance.StateData.SetActiveQuest(MapNodeData.Quest, MapCylinderController.Instance.CurrentLeague);
                PlayerInfoScript.Instance.StateData.NextQuests = new List<QuestData>();
                foreach (var quest in NextQuests)
                    PlayerInfoScript.Instance.StateData.NextQuests.Add(quest);

                // Reuses an open info screen; otherwise it queues the event info screen and passes
                // it the node data.
                if(infoScreen != null)
					infoScreen.PopulatePVEPrep(MapNodeData);
                else
				{
					UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
					info.Add( "MapNodeData", MapNodeData );
					UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_event_info"), info);
				}
                    
                ClickedTile = this;

                // Locked nodes still open the info screen, but play no click sound.
                if(MapNodeData.ProgressionStatus != MapProgression.Locked)
                    MapCylinderController.Instance.PlayQuestClickSound();
            }
			else if (!isAutoSelecting && !isFightCard) // Hide the info window (only by clicking another node)
            {
				if (infoScreen != null)
					infoScreen.CloseEventInfo(false);
                ClickedTile = null;
            }
        }

		// Runs on every path past the early returns, so selection scaling and overlays update even
		// when nothing opened.
		MapCylinderController.Instance.RefreshMapVisualForAll ();

		if (shouldRotateCylinder) {
			MapCylinderController.Instance.StartCylinderMoveAnimation (this);
		}
    }

    /// <summary>
    /// Only accessible nodes proceed, and only when no quest is selected yet. It spawns a boss or
    /// normal click effect at ClickedTile's projected UI position, so ClickedTile must already be
    /// set. It then sets the active quest as PVE and queues the event screen.
    /// </summary>
    private void GoToFightCardPreMatch()
    {
        var questAccesible = MapNodeData.ProgressionStatus == MapProgression.UnlockedCantPlay ||
            MapNodeData.ProgressionStatus == MapProgression.Unlocked ||
                              MapNodeData.ProgressionStatus == MapProgression.Completed;
        if (!questAccesible)
            return;

        if (!MapCylinderController.Instance.QuestSelected)
        {
            bool isBoss = false;
            GameObject clickVfx = null;
            // The node found by quest ID supplies the boss flag and the effect colors.
            var sample = MapCylinderController.Instance.GetQuestNode(MapNodeData.Quest.ID);
            if (sample != null && sample.MapNodeData != null)
                isBoss = sample.MapNodeData.IsBoss;
            if (isBoss)
                clickVfx = gameObject.transform.InstantiateAsChild( MapCylinderController.Instance.BossQuestClickVFX );
            else
            {
                clickVfx = gameObject.transform.InstantiateAsChild( MapCylinderController.Instance.QuestClickVFX );
                var diskVFXs = clickVfx.GetComponentsInChildren< ParticleSystem >();
                if (sample != null)
                {
                    int count = 0;
                    foreach (var vfx in diskVFXs)
                    {
                        // Particle systems are colored in child order from that node's VFXColor; a
                        // third or later system gets black.
                        vfx.startColor = sample.GetVFXColor(count++);
                    }
                }
            }

			clickVfx.transform.position = ClickedTile.GetProjectedUIPos ();
			clickVfx.ChangeLayer ( gameObject.layer);
			
            PlayerInfoScript.Instance.StateData.SetActiveQuest(MapNodeData.Quest, MapCylinderController.Instance.CurrentLeague);
            PlayerInfoScript.Instance.StateData.IsPVP = false;

            var info = new UIScreen.ScreenInfo();
            info.Add("isPVE", true);
            info.Add("Quest", MapNodeData.Quest);
            UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_event"), info);
        }
    }
    
    /// <summary>
    /// Projects from world to screen with the map camera, then from screen to world with the UI
    /// camera, so an object on the UI layer sits over the node; z is dropped in the Vector2.
    /// </summary>
    public Vector2 GetProjectedUIPos(){
        Vector2 temp = MapCylinderController.Instance.MapCam.WorldToScreenPoint(transform.position);
        return FrontEndCameraController.Instance.FrontEndUICam.ScreenToWorldPoint(temp);
    }


    /// <summary>
    /// Path lists are cleared rather than replaced, so Update's loops over them run zero times.
    /// </summary>
    public void RemoveDependencies()
    {
        foreach (var line in Lines)
        {
            if (line != null)
				Destroy( line.gameObject );
        }

        foreach (var path in LinePath)
            if (path != null)
                path.Clear();

        foreach (var segment in LineSegmentCounts)
            if (segment != null)
                segment.Clear();
        
        if(PortraitScript != null)
			Destroy( PortraitScript.gameObject );
        
        if(StarScript != null)
			Destroy( StarScript.gameObject );
    }

    /// <summary>
    /// Repopulates only an existing portrait and never creates one.
    /// </summary>
    public void RefreshPortraitTile()
    {
        if (PortraitScript != null)
        {
            PortraitScript.Populate(this);
        }
    }

    /// <summary>
    /// An empty NextNode1 returns at once, so path 2 is never drawn without path 1. Each segment
    /// gets (int)(distance * 10 * LineSegmentPerMeter) vertices; for example, a distance of 1.5
    /// with LineSegmentPerMeter 2 gives 30. Points are sampled at j/vertsCount, so a segment's end
    /// point is supplied by the next segment's first point, and the path's last point is not drawn.
    /// </summary>
    public void DrawLine()
    {
        var cyController = MapCylinderController.Instance;
        var lineWidth = cyController.LineWidth;
        for (int i = 0; i < 2; i++)
        {
            string nextName = i == 0 ? MapNodeData.NextNode1 : MapNodeData.NextNode2;
            if (nextName == string.Empty)
                return;

            LinePath[i] = GetAllGridNodesUntilNextQuest(i);

            // A null or empty path skips only this index; the other path is still tried.
            if (LinePath[i] == null)
                continue;

            if (LinePath[i].Count == 0)
                continue;
		
            Transform currentSegment = LinePath[i][0];
            
            var lineObj = new GameObject();
            lineObj.name = "Line " + MapNodeData.NodeIndex + "_" + i;
            // Parented beside the node rather than under it.
            lineObj.transform.SetParent(transform.parent);
            Lines[i] = lineObj.AddComponent<LineRenderer>();
            
            int totalVertsCount = 0;
            int arrayCount = 0;
            for (int pathIndex = 0; pathIndex < LinePath[i].Count - 1; pathIndex++)
            {
                Transform[] segmentPath = new Transform[2];
                segmentPath[0] = LinePath[i][pathIndex];
                segmentPath[1] = LinePath[i][pathIndex + 1];
                
                float distance = Vector3.Distance(segmentPath[0].position, segmentPath[1].position);
				int vertsCount = (int)(distance * 10f * MapCylinderController.Instance.LineSegmentPerMeter);
                

                LineSegmentCounts[i].Add(vertsCount);

                totalVertsCount += vertsCount;
                // The vertex count grows before each segment's positions are written, and
                // arrayCount keeps a running index across segments.
                Lines[i].SetVertexCount(totalVertsCount);
                
                for (int j = 0; j < vertsCount; j++)
                {
                    Vector3 pos = iTween.PointOnPath(segmentPath, j / (float)vertsCount);
                    Lines[i].SetPosition(arrayCount, pos);
                    arrayCount++;
                }
            }
            
            // Reading .material gives this renderer its own material instance, so the texture
            // scale set next affects only this line.
            Lines[i].material = cyController.BaseLineMaterial;
            // The x scale equals the total vertex count, so the texture repeats once per vertex;
            // UnlockWalkLine uses the same rule.
            Lines[i].material.mainTextureScale = new Vector2(totalVertsCount, 1);
            Lines[i].SetWidth(cyController.LineWidth, cyController.LineWidth);
            
            Lines[i].gameObject.ChangeLayer(gameObject.layer);
        }
    }
	
	/// <summary>
	/// Starting from this node's grid object, follows the chain of node names through the league's
	/// template 0, preferring NextNode1 over NextNode2, and adds each node's grid object. It stops
	/// after the first Generator, at an unknown name, or after six hops, so the list holds at most
	/// seven transforms.
	/// </summary>
	private List<Transform> GetAllGridNodesUntilNextQuest(int nthPath)
    {
        var gridNodePaths = new List<Transform>();
        var gridNodeToGrab = MapCylinderController.Instance.GetGridObject(MapNodeData.Col, MapNodeData.Row);
        
        // The start is added before the Quest check, but a null Quest returns null anyway, and
        // DrawLine then skips this path.
        gridNodePaths.Add(gridNodeToGrab.transform);
		if (MapNodeData.Quest == null)
			return null;
        LeagueData leagueData = MapNodeData.Quest.League;


        bool loopBreak = false;
        int count = 0;
        
        
        string nextNodeName = nthPath == 0 ? MapNodeData.NextNode1 : MapNodeData.NextNode2;
        MapNodeClass nextNode = null;
        MapNodeTemplateData templateData = LeagueManager.Instance.GetLeagueMapTemplateData(leagueData.ID, 0);
        while (!loopBreak)
        {
            // On a miss, TryGetValue sets nextNode to null, which ends the loop.
            templateData.MapNodesAssignDict.TryGetValue(nextNodeName, out nextNode);

            if (nextNode == null)
            {
                loopBreak = true;
                continue;
            }
            
            nextNodeName = nextNode.NextNode1 != string.Empty ? nextNode.NextNode1 : nextNode.NextNode2;
            
            if (nextNode.NodeType == MapNodeTypes.Generator)
                loopBreak = true;

            gridNodeToGrab = MapCylinderController.Instance.GetGridObject(nextNode.Col, nextNode.Row);
            
            // Missing grid objects are skipped, so two consecutive transforms can belong to
            // non-adjacent nodes.
            if (gridNodeToGrab != null)
                gridNodePaths.Add(gridNodeToGrab.transform);

            if (count >= 5)
                loopBreak = true;
            count++;
        }
        return gridNodePaths;
    }

    public void HidePortraitTile()
    {
        if (PortraitScript != null)
            PortraitScript.ForceHide();
    }

    /// <summary>
    /// Pairs with HidePortraitTile: lock first, then hide, so the per-frame UpdateVisibility does
    /// not show the tile again.
    /// </summary>
    public void LockPortraitTileVisibilityUpdate(bool _tf)
    {
        this.mVisibilityAutoUpdateLock = _tf;
    }
    
    /// <summary>
    /// Only Generator nodes change. The star animation stops while locked and otherwise plays, and
    /// the child renderers take PathColor. Unlock and clear objects are then toggled.
    /// </summary>
    public void RefreshOverlay()
    {
        if (MapNodeData.NodeType != MapNodeTypes.Generator)
            return;
        var isCompleted = MapNodeData.ProgressionStatus == MapProgression.Completed;
        var isLocked = MapNodeData.ProgressionStatus == MapProgression.Locked;
        var isUnlocked = MapNodeData.ProgressionStatus == MapProgression.Unlocked;
        var isUnlockedButCant = MapNodeData.ProgressionStatus == MapProgression.UnlockedCantPlay;
        
        // The first use shows the node unlocked, because currentLockState starts true; the next
        // use shows it locked. The flag is cleared, so each set applies only once.
        if (DebugUnlock)
        {
            isLocked = !currentLockState;
            isUnlocked = currentLockState;
            currentLockState = !currentLockState;
            DebugUnlock = false;
        }
        
        // Restart star animation
        var anim = GetComponentInChildren<Animation>();
        if (anim != null)
        {
            if (isLocked)
            {
                anim.Stop();
            }
            else
            {
                // Play is called only when nothing is playing, so a running animation is not
                // restarted on every refresh.
                if (!anim.isPlaying)
                    anim.Play();
            }
        }
        

        // Change color of tile
        if (MapNodeData.Quest == null)
            return;

        var templateData = LeagueManager.Instance.GetLeagueMapTemplateData(MapNodeData.Quest.League.ID, 0);
		var theme = MapThemeDataManager.Instance.GetData( templateData.BGTheme, true );
        PathColor = Color.gray;

		if (!isLocked)
        {
			if (MapNodeData.Quest.ListSubMatchType.Contains(SpecialSubMatchType.Survival))
				PathColor = MiscParams.SurvivalPathColor;
			else 
				PathColor = !MapNodeData.IsBoss ? theme.GetPathColor(MapNodeData.PathType) : Color.white;
        }

		// The effect colors are set even for locked nodes.
		VFXColor = new List<Color>();
        VFXColor.Add(theme.GetVFXColor(MapNodeData.PathType, 0));
        VFXColor.Add(theme.GetVFXColor(MapNodeData.PathType, 1));

        //Change tile color
        var objectRenderers = GetComponentsInChildren<Renderer>();
        foreach (var rend in objectRenderers)
        {
            // Both color properties are set because child materials may expose either one.
            if (rend.material.HasProperty("_Color"))
                rend.material.SetColor("_Color", PathColor);
            if (rend.material.HasProperty("_TintColor"))
                rend.material.SetColor("_TintColor", PathColor);
        }


        // Tweeners are switched with their objects so hidden objects do not keep animating.
        foreach (var t in ObjectsToEnableWhenUnlocked)
        {
            t.SetActive(!isLocked);
            // Reset Tweeners
            var tweens = t.GetComponentsInChildren<UITweener>();
            foreach (var tween in tweens)
            {
                tween.enabled = !isLocked;
            }
        }
        
        foreach (var t in ObjectsToEnableWhenCleared)
        {
            t.SetActive(isCompleted);
            // Reset Tweeners
            var tweens = t.GetComponentsInChildren<UITweener>();
            foreach (var tween in tweens)
            {
                tween.enabled = isCompleted;
            }
        }
    }

    /// <summary>
    /// Any index at or past the end gives black, including before RefreshOverlay first fills the
    /// list.
    /// </summary>
    public Color GetVFXColor(int _index)
    {
        if (VFXColor.Count <= _index)
            return Color.black;
        return VFXColor[_index];
    }
    
    /// <summary>
    /// The selected node scales up with iTween over 0.5 seconds; every other node snaps back to
    /// scale 100 at once.
    /// </summary>
    public void RefreshQuestSelectedStatus()
    {
        if (this == ClickedTile)
        {
            if (ObjectToScaleWhenSelected !=null)
                iTween.ScaleTo(ObjectToScaleWhenSelected, Vector3.one * 200f, 0.5f);
            // only enableling when star count is 0
            if (!isFightCard || StarCount <= 0)
            {
                foreach (var t in ObjectsToEnableWhenSelected)
                {
					// A locked node keeps these objects hidden even when it is selected.
					if (MapNodeData.ProgressionStatus != MapProgression.Locked)
						t.SetActive( true );
                }
            }
        }
        else
        {
            if (ObjectToScaleWhenSelected !=null)
                ObjectToScaleWhenSelected.transform.localScale = Vector3.one * 100f;
            foreach (var t in ObjectsToEnableWhenSelected)
            {
                t.SetActive(false);
            }
        }
    }    

    /// <summary>
    /// Each line's color and scrolling follow the status of the next Generator on that path, not
    /// this node's status. An unlocked target scrolls the texture at (-3, 0) and a locked one stops
    /// it. An empty NextNode1 returns before path 2 is handled.
    /// </summary>
    public void RefreshLineStatus()
    {
        if (MapNodeData.NodeType != MapNodeTypes.Generator)
            return;
        if (MapNodeData.Quest == null)
            return;
        var templateData = LeagueManager.Instance.GetLeagueMapTemplateData(MapNodeData.Quest.League.ID, 0);
        var theme = MapThemeDataManager.Instance.GetData(templateData.BGTheme, true);

        var color = Color.gray;
        
        // currently, this class has only two elements
        for (var iPath = 0; iPath < 2; iPath++)
        {
            var nextNodeIndex = iPath == 0 ? MapNodeData.NextNode1 : MapNodeData.NextNode2;
            if( nextNodeIndex == string.Empty )
                return;

            var quest = GetNextQuest(iPath);

            if (quest.MapNodeData.ProgressionStatus != MapProgression.Locked)
            {
				if (quest.MapNodeData.Quest.ListSubMatchType.Contains(SpecialSubMatchType.Survival))
					color = MiscParams.SurvivalPathColor;
				else
					color = theme.GetPathColor(quest.MapNodeData.PathType);
            }

            Lines[iPath].SetColors(color, color);
            var scroll = Lines[iPath].gameObject.GetComponent<UVScrollScript>();
            if (quest.MapNodeData.ProgressionStatus != MapProgression.Locked)
            {
                // The scroll component is added once and reused on later refreshes.
                if (scroll == null)
				{
                    scroll = Lines[iPath].gameObject.AddComponent<UVScrollScript>();
				}
                scroll.uvAnimationRate = new Vector2(-3, 0);
            }
            else
            {
                if (scroll != null)
				{
                    scroll.uvAnimationRate = new Vector2(0, 0);
				}
            }

            // Contains keeps each quest listed only once across repeated refreshes.
            if( NextQuests.Contains( quest.MapNodeData.Quest ) == false )
                NextQuests.Add( quest.MapNodeData.Quest );
        }
    }

	/// <summary>
	/// Finds node scripts by NodeIndex and walks through non-Generator nodes until it reaches a
	/// Generator, returning null if the chain ends first. Only the first hop uses nthPath; later
	/// hops prefer NextNode1. The lambda captures nextNodeName, so reassigning it changes what the
	/// next Find looks for.
	/// </summary>
	public MapCylinderNodeScript GetNextQuest(int nthPath)
    {
        var nodes = MapCylinderController.Instance.MapNodeScripts;
        MapCylinderNodeScript currentNode = this;

        string nextNodeName = nthPath == 0 ? currentNode.MapNodeData.NextNode1 : currentNode.MapNodeData.NextNode2;
        var result = nodes.Find(m => nextNodeName == m.MapNodeData.NodeIndex);

        if (result==null)
            return null;

        while (result!=null)
        {
            // Ended on a Generator
            if (result.MapNodeData.NodeType == MapNodeTypes.Generator)
                return result;

            currentNode = result;
            // Reset the name to check
            nextNodeName = currentNode.MapNodeData.NextNode1;
            if (nextNodeName == string.Empty)
                nextNodeName = currentNode.MapNodeData.NextNode2;

            result = nodes.Find(m => nextNodeName == m.MapNodeData.NodeIndex);
        }
        return null;
    }
    
    /// <summary>
    /// Looks for an Unlocked node ahead. With two next nodes, index 0 wins when its PathType is
    /// less than or equal to index 1's and it is Unlocked; otherwise index 1 wins if it is
    /// Unlocked. If neither qualifies, a non-Primary node moves to this node's GetPrevQuest result,
    /// and a Primary node moves on to a Primary next node.
    /// </summary>
    public MapCylinderNodeScript GetNextPrimalyQuest()
    {
        var nodeList = new List<MapCylinderNodeScript>();
        var currentNode = this;

        do
        {
            var allNextNodes = MapCylinderController.Instance.GetNextNodes(currentNode);

            var prevNode = currentNode;

            switch (allNextNodes.Count)
            {
                case 0:
                    if (currentNode.MapNodeData.IsBoss)
                        return null;

                    break;
                case 1:
                    if (allNextNodes[0].MapNodeData.ProgressionStatus == MapProgression.Unlocked)
                        return allNextNodes[0];
                    break;
                case 2:
                    if (allNextNodes[0].MapNodeData.PathType <= allNextNodes[1].MapNodeData.PathType
                        && allNextNodes[0].MapNodeData.ProgressionStatus == MapProgression.Unlocked)
                        return allNextNodes[0];

                    if (allNextNodes[1].MapNodeData.ProgressionStatus == MapProgression.Unlocked)
                        return allNextNodes[1];
                    break;
            }

            // If nothing is returned, we need to climb back to find Node whose type is primary
            // If this is the root of it then give up
            if (currentNode.MapNodeData.PathType != MapNodePathTypes.Primary)
                currentNode = GetPrevQuest();
            else //Primary Checker
            // If reached last node, try to go back
            {
                if (allNextNodes.Count == 0)
                    return null;

                // Node进行primary的null check
                for (int i = 0; i < allNextNodes.Count; ++i)
                {
                    if(allNextNodes[i] != null && allNextNodes[i].MapNodeData.PathType == MapNodePathTypes.Primary)
                        currentNode = allNextNodes[i];
                }
                
            }

            // prevent infinite loop
            if (prevNode == currentNode)
                return null;

        } while (currentNode != null);

        return null;
    }

	/// <summary>
	/// Finds a node that names this one as NextNode1 or NextNode2, then walks backward through
	/// non-Generator nodes to a Generator. When several nodes point at the same node, the first one
	/// found is used.
	/// </summary>
	public MapCylinderNodeScript GetPrevQuest()
    {
        var allNodes = MapCylinderController.Instance.GetComponentsInChildren<MapCylinderNodeScript>();
        MapCylinderNodeScript currentNode = this;

        MapCylinderNodeScript result = allNodes.Find(m => m.MapNodeData.NextNode1==currentNode.MapNodeData.NodeIndex 
                                                       || m.MapNodeData.NextNode2==currentNode.MapNodeData.NodeIndex);
        if (result == null)
            return null;
        
        while (result != null)
        {
            // Ended on a Generator
            if (result.MapNodeData.NodeType == MapNodeTypes.Generator)
                return result;

            currentNode = result;
           
            result = allNodes.Find(m => m.MapNodeData.NextNode1 == currentNode.MapNodeData.NodeIndex
                                        || m.MapNodeData.NextNode2 == currentNode.MapNodeData.NodeIndex);
        }
        return null;
    }
	
	/// <summary>
	/// Creates one walk line for each path that has a next Generator, colors it by that node's path
	/// type, and starts TriggerWalkLine for all of them together. It then waits TravelSpeed seconds
	/// and refreshes every node's visuals. Null placeholders keep index i aligned with path i,
	/// because TriggerWalkLine(i) reads LinePath[i] and LineSegmentCounts[i].
	/// </summary>
	public IEnumerator UnlockWalkLine()
    {
        mWalkLines.Clear();
        mEndNodes.Clear();
        
        // Get All line that needs to be unlocked
        var unlockNodes = new List<MapCylinderNodeScript>();
        var lineObjects = new List<GameObject>();
        for (int i = 0; i < 2; i++)
        {
            var nextNode = GetNextQuest(i);
            if (nextNode != null)
            {
                unlockNodes.Add(nextNode);
                
                var walkLine = new LineRenderer();
                
                var lineObj = new GameObject();
                lineObj.name = "Obj_Unlock_Walkline";
                // A MissingReferenceException is swallowed here, so the coroutine carries on
                // building the line.
                try
                {
                    lineObj.transform.SetParent(transform.parent);
                }
                catch (MissingReferenceException)
                {
                }
                walkLine = lineObj.AddComponent<LineRenderer>();

                walkLine.material = MapCylinderController.Instance.WalkLineMaterial;
                
                int totalSegment = 0;
                foreach (var segment in LineSegmentCounts[i])
                    totalSegment += segment;
                
                walkLine.material.mainTextureScale = new Vector2(totalSegment, 1);
                
                try
                {
                    lineObj.ChangeLayer(gameObject.layer);
                }
                catch (MissingReferenceException)
                {
                }
                
                mWalkLines.Add(walkLine);
                // One loop sound is started per line; each TriggerWalkLine stops it when its line
                // finishes.
                MapCylinderController.Instance.PlayLineLoopSound(true);
                mEndNodes.Add(nextNode);
                walkLine.SetWidth(MapCylinderController.Instance.LineWidth, MapCylinderController.Instance.LineWidth);

				#region using color
				var leagueData = LeagueManager.Instance.GetLeagueMapTemplateData(MapNodeData.Quest.League.ID, 0);
				// Green is used when no template data is found. A Survival quest overrides the
				// theme color.
				Color color = Color.green;
				MapThemeData theme = null;
				if (leagueData != null)
					theme = MapThemeDataManager.Instance.GetData(leagueData.BGTheme, true);

                if (theme != null)
					color = theme.GetPathColor(mEndNodes[i].MapNodeData.PathType);
				if (nextNode.MapNodeData.Quest.ListSubMatchType.Contains(SpecialSubMatchType.Survival))
					color = MiscParams.SurvivalPathColor;
                
                mWalkLines[i].SetColors(color, color);
				#endregion
            }
            else
            {
                mWalkLines.Add(null);
                mEndNodes.Add(null);
            }
        }
        
        float travelDuration = MapCylinderController.Instance.TravelSpeed;

        for( int i = 0; i < mWalkLines.Count; ++i )
            if (mWalkLines[i] != null)
                StartCoroutine(TriggerWalkLine(i));

        // Waits the nominal travel time but not the TriggerWalkLine coroutines themselves.
        yield return new WaitForSeconds(travelDuration);

        MapCylinderController.Instance.RefreshMapVisualForAll( true );
    }

	/// <summary>
	/// Grows the walk line one vertex per step, waiting TravelSpeed divided by the total vertex
	/// count each step. For example, with TravelSpeed 1.5 and counts [30, 20], each step waits 0.03
	/// seconds. Each segment adds count minus one points, 29 and 19 here, giving 48 steps. The line
	/// is then destroyed, and the end node gets its unlock effect, portrait and star.
	/// </summary>
	private IEnumerator TriggerWalkLine(int n)
    {
        float travelDuration = MapCylinderController.Instance.TravelSpeed;
        int currentVertCount = 0;

        int totalVertsCount = 0;
        foreach (var count in LineSegmentCounts[n])
            totalVertsCount += count;

        float timeIncrement = travelDuration / totalVertsCount;
        float timePast = 0;
        
        float actualTimePast = Time.realtimeSinceStartup;
        
        for (int pathIndex = 0; pathIndex < LinePath[n].Count - 1; pathIndex++)
        {
            Transform[] segmentPath = new Transform[2];
            segmentPath[0] = LinePath[n][pathIndex];
            segmentPath[1] = LinePath[n][pathIndex + 1];

            for (int i = 0; i < LineSegmentCounts[n][pathIndex] - 1; i++)
            {
                currentVertCount++;
                mWalkLines[n].SetVertexCount(currentVertCount);

                Vector3 pos = iTween.PointOnPath(segmentPath, (float)i / LineSegmentCounts[n][pathIndex]);
                mWalkLines[n].SetPosition(currentVertCount - 1, pos);

                yield return new WaitForSeconds(timeIncrement);

                timePast += timeIncrement;
            }
        }
        
        actualTimePast = Time.realtimeSinceStartup - actualTimePast;
        
        Destroy(mWalkLines[n].gameObject);
        MapCylinderController.Instance.PlayLineLoopSound(false);
		GameObject fxObj2 = null;
		if (mEndNodes [n] != null) 
		{
			if (mEndNodes[n].MapNodeData.IsBoss)
			{
				fxObj2 = mEndNodes[n].transform.InstantiateAsChild( MapCylinderController.Instance.BossQuestUnlockVFX );
				// The boss unlock effect is scaled to 0.01 on every axis relative to the end node.
				fxObj2.transform.localScale = new Vector3(.01f, .01f, .01f);
			}
			else
			{
			fxObj2 = mEndNodes [n].transform.InstantiateAsChild( MapCylinderController.Instance.QuestUnlockVFX );
			}
		}
		
		fxObj2.ChangeLayer ( mEndNodes [n].gameObject.layer);
		
		// An end node that was locked at Populate has no portrait yet; this creates one if its
		// status now qualifies.
		if (mEndNodes [n].PortraitScript == null)
			mEndNodes [n].PopulateMapPortrait ();
		if (mEndNodes [n].PortraitScript != null)
			mEndNodes [n].PortraitScript.Show ();
		if (mEndNodes [n].StarScript != null)
			mEndNodes [n].StarScript.Show ();
    }

    /// <summary>
    /// Re-samples every line from the grid objects' current positions each frame, so the lines
    /// follow the map as it moves. The vertex layout from DrawLine is reused unchanged.
    /// </summary>
    private void Update()
    {
        if (DebugUnlock)
        {
            RefreshOverlay();
        }

        for( int i = 0; i < Lines.Length; ++i )    // < 2
        {
            var line = Lines[i];
            if (line != null)
            {
                int currentVertCount = 0;
                for (int pathIndex = 0; pathIndex < LinePath[i].Count-1; pathIndex++)
                {
                    Transform[] segmentPath = new Transform[2];
                    segmentPath[0] = LinePath[i][pathIndex];
                    segmentPath[1] = LinePath[i][pathIndex + 1];

                    // j runs over the same range as in DrawLine, so each vertex index matches the
                    // one set there.
                    for (int j = 0; j < LineSegmentCounts[ i ][pathIndex]; j++)
                    {
                        Vector3 pos = iTween.PointOnPath (segmentPath, (float)j / (float)LineSegmentCounts[ i ][pathIndex]);
                        Lines [ i ].SetPosition (currentVertCount, pos);
                        currentVertCount++;
                    }
                }
                line.SetWidth (MapCylinderController.Instance.LineWidth, MapCylinderController.Instance.LineWidth);
            }
        }
			
        this.UpdateVisibility();
    }

    public void SetInitialStatus()
    {
        // Asks the controller how visible this node is and applies that as the starting state of
        // whichever tiles exist.
        PortraitShowStatus showStatus = MapCylinderController.Instance.IsQuestNodeVisible( this );
        if (PortraitScript != null)
        {
            PortraitScript.SetInitialStatus (showStatus);
        }
        if (StarScript != null)
        {
            StarScript.SetInitialStatus (showStatus);
        }
    }

	/// <summary>
	/// Called from Update every frame; it is skipped while LockPortraitTileVisibilityUpdate holds
	/// the lock.
	/// </summary>
	public void UpdateVisibility()
    {
        if (!this.mVisibilityAutoUpdateLock)
        {
            PortraitShowStatus showStatus = MapCylinderController.Instance.IsQuestNodeVisible( this );
            if (StarScript != null)
            {
                StarScript.UpdateVisibility (showStatus);
            }
            if (PortraitScript != null)
            {
                PortraitScript.UpdateVisibility (showStatus);
            }
        }
    }
}
