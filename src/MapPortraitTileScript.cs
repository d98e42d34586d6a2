/*
 * Portrait tile that floats over one map cylinder node and shows the quest's opponent wrestler
 * tiles with their summed talent. Populate binds the node, checks for a fight card on the quest's
 * league, and reads the star count for the current difficulty. It then rebuilds the child tiles
 * and parks the object off-screen at zero scale. Update then tracks the node's projected UI
 * position plus the cylinder's portrait offset. SetInitialStatus and UpdateVisibility map a
 * PortraitShowStatus to show, selected or hide tweens. The last state is kept in mStatus, mActive
 * and mSelectedTween, so each transition picks the matching tween. Fight card quests that have
 * stars are crossed off and use fade tweens.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MapPortraitTileScript : MonoBehaviour {
	public UITweenController ShowTween;
	public UITweenController HideTween;
	public UITweenController SelectedTween;
	public UITweenController UnselectedTween;
	public UITweenController UnselectedToNothingTween;
	public UITweenController SelectedToShowTween;
	public UITweenController ShowFadeTween;
	public UITweenController HideFadeTween;
	public GameObject PortraitSpawnPoint;
	public Text TalentLabel;
	public GameObject WrestlerTilePrefab;
	public GameObject TalentGroup;

	/// <summary>
	/// Last status stored by SetInitialStatus or UpdateVisibility; UpdateVisibility compares the
	/// new status against it.
	/// </summary>
	PortraitShowStatus mStatus = PortraitShowStatus.Hide;

	MapCylinderNodeScript mMapNodeToAlign;

	public AudioClip PopupSound;

	bool mCleared = false;
	/// <summary>
	/// True after ShowSelected. While it is set, Hide plays UnselectedToNothingTween, and a Show
	/// status replays SelectedToShowTween.
	/// </summary>
	bool mSelectedTween = false;
	/// <summary>
	/// True while the tile is shown; Hide plays a tween only when it is set.
	/// </summary>
	bool mActive = false;
	public GameObject CrossOffX;

    int StarCount;
    bool isFightCard = false;
    bool isCrossedOff = false;
    public bool ShouldFollow;

	public bool IsCleared()
	{
		return mCleared;
	}

	public void Populate(MapCylinderNodeScript nodeToAlign = null)
	{
		// A null argument keeps the node bound earlier, so a node must already be bound, because
		// it is dereferenced right below.
		if(nodeToAlign != null)
		{
			mMapNodeToAlign = nodeToAlign;
		}
        if (FightCardManager.Instance != null && mMapNodeToAlign.MapNodeData.Quest != null)
        {
            // isFightCard is assigned only when the manager exists and the node has a quest;
            // otherwise it keeps its earlier value, which starts as false.
            isFightCard = FightCardManager.Instance.GetFightCardOfLeagueID(mMapNodeToAlign.MapNodeData.Quest.League.ID) == null ? false : true;
        }
        int gameDiff = PlayerInfoScript.Instance.SaveData.PlayerData.GetGameDifficulty();
        WPPVEProgressionData pveData = PlayerInfoScript.Instance.SaveData.PVEProgressionData;

        if (mMapNodeToAlign.MapNodeData.Quest != null)
            pveData.GetQuestStarCount(gameDiff, mMapNodeToAlign.MapNodeData.Quest, out StarCount);

        // mCleared is set before the early return, so nodes without a quest still report
        // completion through IsCleared.
        mCleared = (mMapNodeToAlign.MapNodeData.ProgressionStatus == MapProgression.Completed);

		if(mMapNodeToAlign.MapNodeData.Quest == null)
		{
			return;
		}
		
		int tallyTalent = 0;
		List<WrestlerItem> wrestlers = new List<WrestlerItem>();
        // Normal leagues build opponents from the non-null set loadouts. Fight card leagues take
        // the fight card's Opponents list for this quest ID, and the list stays empty when no
        // entry exists.
        if (!mMapNodeToAlign.MapNodeData.Quest.League.IsFightCard)
        {
            for (int i = 0; i < mMapNodeToAlign.MapNodeData.Quest.SetLoadouts.Count; i++)
            {
                if (mMapNodeToAlign.MapNodeData.Quest.SetLoadouts[i] != null)
                {
                    WrestlerItem wle = PVEPrepScreenController.BuildOpponentWrestler(mMapNodeToAlign.MapNodeData.Quest.SetLoadouts[i]);
                    wrestlers.Add(wle);
                }
            }
        }
        else
        {
            var fightCard = FightCardManager.Instance.GetFightCardOfLeagueID(mMapNodeToAlign.MapNodeData.Quest.League.ID);
            var quest = mMapNodeToAlign.MapNodeData.Quest;
            if (fightCard != null)
            {
                if (fightCard.Opponents != null)
                {
                    if (fightCard.Opponents.ContainsKey(quest.ID))
                        wrestlers = fightCard.Opponents[quest.ID];
                }
            }
        }

		// Clears the tiles from an earlier Populate so that repeated calls do not stack portraits.
		foreach(Transform oldTile in PortraitSpawnPoint.transform)
		{
			Destroy(oldTile.gameObject);
		}

		foreach(WrestlerItem wi in wrestlers)
		{
			GameObject wrestlerTile = UnityExtensions.InstantiateAsChild(PortraitSpawnPoint, WrestlerTilePrefab);
			wrestlerTile.transform.localScale = Vector3.one * 0.7f;
			
			WrestlerTileScript tileScript = wrestlerTile.GetComponent<WrestlerTileScript>();
			tileScript.TileMode = WrestlerTileMode.MapPortrait;
			tileScript.Populate(wi);
            // A fight card quest with at least one star shows the cross and tints every portrait.
            if (isFightCard && StarCount > 0)
            {
                CrossOffX.SetActive(true);
                tileScript.WrestlerPortrait.color = new Color(228.0f / 255.0f, 6.0f / 255.0f, 152.0f / 255.0f, 1.0f);
            }
            Button button = tileScript.GetComponent<Button>();
            // The tiles are display only, so their buttons are disabled.
            button.interactable = false;

			// Sums the talent of every opponent; for example, talents of 40 and 55 show 95 on the
			// label.
			tallyTalent += wi.Talent;

            

        }
		

		TalentLabel.text = tallyTalent.ToString();
		ShouldFollow = true;

        // Starts invisible and off-screen; Update moves it onto its node because ShouldFollow is
        // now true, and a show tween brings it into view.
        gameObject.transform.localScale = Vector3.zero;
        gameObject.transform.position = new Vector3(5000f, 5000f, 5000f);
	}

	/// <summary>
	/// Resets every playing tween except SelectedToShowTween and UnselectedTween, so the next tween
	/// starts from a clean state.
	/// </summary>
	private void StopTween()
	{
		if(ShowTween.AnyTweenPlaying())
			ShowTween.StopAndReset();

		if(SelectedTween.AnyTweenPlaying())
		   SelectedTween.StopAndReset();

		if(HideTween.AnyTweenPlaying())
		   HideTween.StopAndReset();

		if(UnselectedToNothingTween.AnyTweenPlaying())
		   UnselectedToNothingTween.StopAndReset();

        if (ShowFadeTween.AnyTweenPlaying())
            ShowFadeTween.StopAndReset();

        if (HideFadeTween.AnyTweenPlaying())
            HideFadeTween.StopAndReset();


    }

	public void Show()
	{
		StopTween();
        if (isFightCard && StarCount > 0)
        {
            // For crossed-off fight card tiles, which SetInitialStatus switches to the fade
            // tweens, the scale is restored directly from the zero set in Populate.
            gameObject.transform.localScale = Vector3.one;
        }
        ShowTween.Play();
		MapCylinderController cylinderController = Singleton<MapCylinderController>.Instance;
		cylinderController.PlayMapSound(PopupSound);
        mActive = true;
	}

	public void ShowFromSelected()
	{
		StopTween();
		
		SelectedToShowTween.Play();
		
		MapCylinderController cylinderController = Singleton<MapCylinderController>.Instance;
		cylinderController.PlayMapSound(PopupSound);
		
        mSelectedTween = false;
        mActive = true;
	}

	public void ShowSelected()
	{
		StopTween();
		
		mSelectedTween = true;
		SelectedTween.Play();
		
		MapCylinderController cylinderController = Singleton<MapCylinderController>.Instance;
		cylinderController.PlayMapSound(PopupSound);
		
        mActive = true;
	}
	
	public void Hide()
	{
		StopTween();
		
		// A tile that is not shown plays no tween; only its flags are reset.
		if(mActive)
		{
			if(mSelectedTween)
			{
				UnselectedToNothingTween.PlayWithCallback( new EventDelegate.Callback( HideTweenCallback ), true);
			}
			else
			{
				HideTween.PlayWithCallback( new EventDelegate.Callback( HideTweenCallback ), true);
			}
		}
        mSelectedTween = false;
        mActive = false;
	}
	
	public void SetInitialStatus(PortraitShowStatus _stats)
	{
		// Cleared quests start hidden, but a quest selected in the info tile still overrides this
		// below.
		if(mCleared)
		{
			_stats = PortraitShowStatus.Hide;
		}
        if (isFightCard && StarCount > 0)
        {
            // Replaces the show and hide tween fields for the rest of this instance's life, so
            // every later Show and Hide fades.
            ShowTween = ShowFadeTween;
            HideTween = HideFadeTween;

        }
		PVEQuestInfoTileScript info = UIManager.Instance.TryGetScreen<PVEQuestInfoTileScript>();
		if(info != null)
		{
			if(info.IsQuestSelected(mMapNodeToAlign.MapNodeData.qid))
			{
				_stats = PortraitShowStatus.Selected;
			}
		}
		
		mStatus = _stats;

		switch(_stats)
		{
			case PortraitShowStatus.Selected: ShowSelected();
				break;

			case PortraitShowStatus.Show: Show();
				break;

            case PortraitShowStatus.Hide:
                Hide();
                break;

            // Any other status, such as Stay, hides the tile and is stored as Hide.
            default: 
                Hide(); 
                mStatus = PortraitShowStatus.Hide;
                break;
		}
	}

	void HideTweenCallback()
	{
	}

	public void ForceHide()
	{
        Hide();
	    // Storing Hide means a later Hide update does nothing, while a Selected update replays
	    // ShowSelected.
	    mStatus = PortraitShowStatus.Hide;
	}

	void Update()
	{
		if(mMapNodeToAlign != null)
		{
            if(ShouldFollow)
            {
                Vector2 cylPos = mMapNodeToAlign.GetProjectedUIPos();
                cylPos += Singleton<MapCylinderController>.Instance.PortraitOffset;
                transform.position = cylPos;
            }
		}
	}

	public void UpdateVisibility(PortraitShowStatus _stats)
	{
		switch(_stats)
		{
			case PortraitShowStatus.Show:
            // Cleared quests are hidden unless they are fight cards with stars; for example, a
            // cleared fight card quest with 2 stars stays shown and crossed off. Otherwise an
            // inactive tile shows, a selected one returns through SelectedToShowTween, and an
            // already shown tile is left alone.
            if (mCleared && (!isFightCard || StarCount <= 0))
            {
                if (mActive)
                {
                    Hide();
                }
            }
            else if(!mActive)
			    {
				    Show();
			    }
			    else if(mSelectedTween)
			    {
				    ShowFromSelected();
			    }
                break;
			case PortraitShowStatus.Hide:
            // Hides only when the last status was Stay, Show or Selected; a repeated Hide does
            // nothing.
            switch(mStatus)
            {
                case PortraitShowStatus.Stay: Hide();
                break;

                case PortraitShowStatus.Show: Hide();
                break;

                case PortraitShowStatus.Selected: Hide();
                break;
            }
			break;
			case PortraitShowStatus.Stay:
            // Stay changes only a Selected tile, turning it back to shown, or hidden if cleared;
            // other earlier statuses stay as they are.
            switch(mStatus)
            {
                case PortraitShowStatus.Selected: 
                if(mCleared)
                {
                    Hide();
                }
                else
                {
                    Show();
                }
                break;
            }
			break;
            case PortraitShowStatus.Selected:
            // Plays the selected tween from any other status; a repeated Selected does not replay
            // it.
            switch(mStatus)
            {
                case PortraitShowStatus.Stay: ShowSelected();
                break;

                case PortraitShowStatus.Show: ShowSelected();
                break;

                case PortraitShowStatus.Hide: ShowSelected();
                break;
            }
            break;
		}

		// Stored even when no tween played, so the next call compares against this status.
		mStatus = _stats;
	}
}
