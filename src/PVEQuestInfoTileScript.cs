using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The quest info panel over the cylinder map (frontEnd_event_info): the picked quest's name, its
/// stars and its opponents' talent, with the button that goes on to the prep screen. Picking
/// another quest while the panel is open swaps it; picking the same one keeps it.
/// </summary>
public class PVEQuestInfoTileScript : UIScreen
{
	private static PVEQuestInfoTileScript sInstance;

	public UITweenController ShowTween;
	public UITweenController HideTween;
	public Text QuestNameText;
	public Text TalentText;
	public Image[] StarImages;

	/// <summary>
	/// True from the panel's show until its hide tween has ended.
	/// </summary>
	public bool mInfoWindowActive = false;

	private MapNodeClass mNode;

	/// <summary>
	/// The live panel; when there is none, a blank one (not on the screen stack) is made so
	/// callers can always close it.
	/// </summary>
	public static PVEQuestInfoTileScript Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = FindObjectOfType<PVEQuestInfoTileScript>();
			}
			if (sInstance == null)
			{
				sInstance = new GameObject(typeof(PVEQuestInfoTileScript).Name).AddComponent<PVEQuestInfoTileScript>();
			}
			return sInstance;
		}
	}

	private void Awake()
	{
		if (sInstance == null)
		{
			sInstance = this;
		}
	}

	private void OnDestroy()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		sInstance = this;
		MapNodeClass node = info != null ? info.TryGet<MapNodeClass>("MapNodeData") : null;
		if (node != null)
		{
			PopulatePVEPrep(node);
		}
		return base.PushRoutine(info);
	}

	/// <summary>
	/// Shows the node's quest. While the panel shows another quest it is closed and reopened on
	/// this one; the same quest leaves it as it is.
	/// </summary>
	public void PopulatePVEPrep(MapNodeClass node)
	{
		if (node == null)
		{
			return;
		}
		if (mInfoWindowActive)
		{
			if (mNode == null || mNode.Quest != node.Quest)
			{
				StartCoroutine(CloseAndReopen(node));
			}
			return;
		}

		mNode = node;
		mInfoWindowActive = true;
		Fill(node.Quest);
		if (ShowTween != null)
		{
			ShowTween.Play();
		}
	}

	/// <summary>
	/// The quest shown last (kept after the panel closes); null before any.
	/// </summary>
	public QuestData GetLastSelectedQuest()
	{
		return mNode != null ? mNode.Quest : null;
	}

	/// <summary>
	/// True while the panel's show or hide tween plays.
	/// </summary>
	public bool IsAnyTweenActive()
	{
		return (ShowTween != null && ShowTween.AnyTweenPlaying()) || (HideTween != null && HideTween.AnyTweenPlaying());
	}

	/// <summary>
	/// True while the panel is open on this quest.
	/// </summary>
	public bool IsQuestSelected(string questID)
	{
		QuestData quest = GetLastSelectedQuest();
		return mInfoWindowActive && quest != null && quest.ID == questID;
	}

	/// <summary>
	/// Hides the panel when it is open; closeScreen also takes the screen off the stack, back to
	/// the map.
	/// </summary>
	public void CloseEventInfo(bool closeScreen = true)
	{
		if (mInfoWindowActive)
		{
			if (HideTween != null)
			{
				HideTween.PlayWithCallback(OnHidden);
			}
			else
			{
				OnHidden();
			}
		}
		if (closeScreen && Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.TryGetScreen<PVEQuestInfoTileScript>() == this)
		{
			CloseScreen();
		}
	}

	/// <summary>
	/// The panel's fight button: the quest is locked in on the map and its prep screen opens. A
	/// quest not open yet says so and opens nothing.
	/// </summary>
	public void OnClickFight()
	{
		QuestData quest = GetLastSelectedQuest();
		if (quest == null)
		{
			return;
		}
		if (mNode.ProgressionStatus == MapProgression.Locked)
		{
			Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
			Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!LOCKED"), LORNETIALocalization.Get("!!QUEST_LOCKED_BODY"));
			return;
		}
		MapCylinderController map = Singleton<MapCylinderController>.Instance;
		if (map.QuestSelected)
		{
			return;
		}
		map.QuestSelected = true;

		GameStateData state = Singleton<PlayerInfoScript>.Instance.StateData;
		state.SetActiveQuest(quest, map.CurrentLeague ?? quest.League);
		state.IsPVP = false;
		state.IsFactionFeud = false;
		state.IsFightCard = map.currentFightCard != null;

		ScreenInfo info = new ScreenInfo();
		info.Add("isPVE", true);
		info.Add("Quest", quest);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_event", info);
	}

	public override void Back()
	{
		CloseEventInfo();
	}

	private void OnHidden()
	{
		mInfoWindowActive = false;
	}

	private IEnumerator CloseAndReopen(MapNodeClass node)
	{
		CloseEventInfo(false);
		while (IsAnyTweenActive())
		{
			yield return null;
		}
		mInfoWindowActive = false;
		PopulatePVEPrep(node);
	}

	private void Fill(QuestData quest)
	{
		if (quest == null)
		{
			return;
		}
		if (QuestNameText != null)
		{
			QuestNameText.text = string.IsNullOrEmpty(quest.LevelNo)
				? LORNETIALocalization.Get(quest.LevelName)
				: quest.LevelNo + " - " + LORNETIALocalization.Get(quest.LevelName);
		}
		if (TalentText != null)
		{
			TalentText.text = quest.GetRecommendedTalentScore().ToString();
		}
		if (StarImages != null)
		{
			int stars;
			int difficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
			Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(difficulty, quest, out stars);
			for (int i = 0; i < StarImages.Length; i++)
			{
				if (StarImages[i] != null)
				{
					StarImages[i].color = i < stars ? Color.white : Color.black;
				}
			}
		}
	}
}
