/*
 * Star tile that follows a map cylinder node and shows the stars earned on its quest, its
 * localized name, and an optional faction XP popup. Populate binds the node, looks up a fight card
 * for the quest's league, colours the first StarCount star images white and the rest dark grey,
 * and parks the tile off-screen. For fight card quests it also hides the stars and picks between
 * two name keys. Show and Hide force-end the opposite tween before playing their own. Active
 * records which one ran, so UpdateVisibility plays a tween only on a change.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapStarTileScript : MonoBehaviour {
	public UITweenController ShowTween;
	public UITweenController HideTween;
	public bool Active = true;
	public Image[] StarImages;
    public GameObject QuestNameParent;
	public LORNETIAText QuestName;
    [SerializeField] private GameObject FactionXP_prefab;
    [SerializeField] private GameObject FactionXP_RootNode;
    [SerializeField] private UITweenController XP_Animation;

    MapCylinderNodeScript mMapNodeToAlign;
    public FightCard currentFightCard;
    int StarCount;
    bool isFightCard = false;

	public bool ShouldFollow;

	public void Populate(MapCylinderNodeScript nodeToAlign = null)
	{
		// A null argument keeps the node bound earlier; hasQuest then guards every later use of
		// the quest.
		if(nodeToAlign != null)
		{
			mMapNodeToAlign = nodeToAlign;
		}
        bool hasQuest = mMapNodeToAlign != null
                && mMapNodeToAlign.MapNodeData != null
                && mMapNodeToAlign.MapNodeData.Quest != null;
        if (FightCardManager.Instance != null && hasQuest)
        {
            currentFightCard = FightCardManager.Instance.GetFightCardOfLeagueID(mMapNodeToAlign.MapNodeData.Quest.League.ID);
            // Assigned only when the manager exists and there is a quest; otherwise isFightCard
            // keeps its earlier value.
            isFightCard = currentFightCard == null ? false : true;
        }
        int gameDiff = PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty();
        WPPVEProgressionData pveData = PlayerInfoScript.Instance.SaveData.PVEProgressionData;

        // Reset first, so a node without a quest shows zero stars.
        StarCount = 0;
        if (hasQuest)
            pveData.GetQuestStarCount(gameDiff, mMapNodeToAlign.MapNodeData.Quest, out StarCount);
        int i = 0;

        // With StarCount 2 and three images, the first two turn white and the third dark grey;
        // StarCount must not exceed StarImages.Length.
        for (; i < StarCount; i++)
        {
            StarImages[i].color = Color.white;
        }
        for (; i < StarImages.Length; i++)
        {
            StarImages[i].color = new Color(0.2f, 0.2f, 0.2f);
        }

        ShouldFollow = true;
        gameObject.transform.position = new Vector3(5000f, 5000f, 5000f);
        // The quest name is visible only while the top title bar is enabled.
        QuestNameParent.SetActive(TopMenuTitleBarController.Instance.IsTitlebarEnabled());
		if (mMapNodeToAlign != null
                && mMapNodeToAlign.MapNodeData != null
                && mMapNodeToAlign.MapNodeData.Quest != null)
        {
            QuestName.text = LORNETIALocalization.Get(mMapNodeToAlign.MapNodeData.Quest.LevelNo);
        }

        if (isFightCard && hasQuest)
        {
            UpdateFightClubVisibility();
        }
	}

	public void Show()
	{
        // Force-ending the hide tween first keeps it from fighting the show tween.
        HideTween.ForceEnd();
		ShowTween.Play();
        Active = true;
	}

	public void Hide()
	{
        ShowTween.ForceEnd();
		HideTween.Play();
        Active = false;
	}

	public void ForceHide()
	{
		// Deactivates the object with no tween, which also stops Update from following the node.
		gameObject.SetActive(false);
        Active = false;
	}

    public void ShowXPPresentation(int _xp)
    {
        GameObject xp = UnityExtensions.InstantiateAsChild(FactionXP_RootNode.transform, FactionXP_prefab);
        LORNETIAText dfXPText = xp.GetComponentInChildren<LORNETIAText>();
        if (dfXPText != null)
        {
            // Groups digits with the current culture's separator and shows zero as 0; under an
            // English culture 1234567 becomes 1,234,567.
            dfXPText.text = _xp.ToString("#,###,###,###,##0");
        }


        if (XP_Animation != null)
        {
            XP_Animation.PlayWithCallback(new EventDelegate.Callback(ShowXPAnimationDoneCallback), true);
        }
    }

    private void ShowXPAnimationDoneCallback()
    {
        FactionXP_RootNode.SetActive(false);
    }

    public void SetInitialStatus(PortraitShowStatus _stats)
	{
		// Unlike UpdateVisibility, this always plays a tween, whatever Active was before.
		switch(_stats)
		{
			case PortraitShowStatus.Show: 
            Active = true;
            Show();
			break;

            case PortraitShowStatus.Hide:
            Active = false;
            Hide();
                break;

            // Stay and Selected both start hidden.
            default: 
                Active = false;
                Hide(); 
                break;
		}
	}

	public void UpdateVisibility(PortraitShowStatus _stats)
	{
		switch(_stats)
		{
            
			case PortraitShowStatus.Show: 
			if(!Active)
			{
				Show();
			}
			break;
			case PortraitShowStatus.Hide: 
                if (Active)
                {
                    Hide();
                }
			break;
			case PortraitShowStatus.Stay:
			break;
            

            // Selected is treated like Show, because the star tile has no selected look.
            case PortraitShowStatus.Selected:
             if(!Active)
             {
                  Show();
             }
            break;
        }
    }

    void Update()
    {
        if (mMapNodeToAlign != null)
        {
            if(ShouldFollow)
            {
                Vector2 cylPos = mMapNodeToAlign.GetProjectedUIPos();
                cylPos += Singleton<MapCylinderController>.Instance.PortraitOffset;
                transform.position = cylPos;
            }
        }
    }
    /// <summary>
    /// Hides the stars of a fight card quest and shows the level name once the quest is unlocked
    /// </summary>
    private void UpdateFightClubVisibility()
    {
        Image imgContainer = StarImages[0];
        // Hides the parent of the first star image, along with every sibling under that parent.
        imgContainer.transform.parent.gameObject.SetActive(false);
        var index = currentFightCard.GetNextUnlockedQuestIndex();
        // With a next unlocked index of 3, a node at linear index 4 shows LevelNo, while nodes at
        // 3 or below show LevelName.
        if (mMapNodeToAlign.linearIndex > index)
            QuestName.text = LORNETIALocalization.Get(mMapNodeToAlign.MapNodeData.Quest.LevelNo);
        else
            QuestName.text = LORNETIALocalization.Get(mMapNodeToAlign.MapNodeData.Quest.LevelName);
    }
}
