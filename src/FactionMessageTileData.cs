/*
 * Wraps a ChatEntryInfo as scroller data for faction chat, exposing its fields and picking a tile
 * prefab by message type. The constructor hooks PopulateCellView into DataPopulateCallback, which
 * hands this object to the cell's FactionMessageTileControllerBase; OnDestroy removes that hook. A
 * message counts as new when it was submitted less than three seconds before the current server
 * time, and the tile uses this to play its show animation.
 */
using System;
using EnhancedUI.EnhancedScroller;

public class FactionMessageTileData: ChatEntryData {
	private const int IS_NEW_THRESHOLD = 3;

	public FactionMessageTileData(ChatEntryInfo chatInfo) : base(chatInfo) {
		DataPopulateCallback += this.PopulateCellView;
		// For example, a message submitted 1.5 seconds ago is new, and one submitted 3 seconds ago
		// is not.
		isNew = (TFUtils.ServerTimeUtc - chatInfo.TimeOfSubmission).TotalSeconds < IS_NEW_THRESHOLD;
	}

	public ChatEntryInfo.EType type {
		get {
			return chatInfo.Type;
		}
	}
	
	public ChatEntryInfo.PolarityType polarity {
		get {
			return chatInfo.Polarity;
		}
	}
	
	public string UDID {
		get {
			return chatInfo.UDID;
		}
	}
	
	public bool isUser {
		get {
			return chatInfo.isUser;
		}
	}
	
	public string message {
		get {
			// When isUser is false, the text comes from GetMessageWithPlayerBlocking instead of
			// the raw message.
			return chatInfo.isUser ? chatInfo.Message : chatInfo.GetMessageWithPlayerBlocking();
		}
	}
	
	public string username {
		get {
			return chatInfo.UserName;
		}
	}
	
	public string timeAgo {
		get {
			return chatInfo.GetTimeAgo();
		}
	}
	
	public long timeStampSubmissionMS {
		get {
			return chatInfo.TimestampSubmissionMS;
		}
	}
	
	public bool isFromPlayer {
		get {
			return chatInfo.UDID == Singleton<SessionManager>.Instance.PlayerID;
		}
	}
	
	public string RoleInBrackets {
		get {
			AllianceUserData allianceUserData = Singleton<AllianceManager>.Instance.GetAllianceUserData(chatInfo.UDID);
			if (allianceUserData != null) {
				return string.Format("[{0}]", allianceUserData.GetRoleName());
			}
			// A sender missing from the alliance data yields an empty string, not empty brackets.
			return string.Empty;
		}
	}

	public WrestlerItem wrestler {
		get {
            // Each read builds a new WrestlerItem; chats that are not help requests return null.
            return (chatInfo is AllianceHelpChat) ? new WrestlerItem(WrestlerDataManager.Instance.GetData((chatInfo as AllianceHelpChat).WrestlerId, true), 0) : null;
		}
	}

	public bool isNew { get; set; }

	public void OnDestroy() {
		DataPopulateCallback -= this.PopulateCellView;
	}

	protected void PopulateCellView(EnhancedScrollerCellView cellview, ScrollerDataBase data, UnityEngine.GameObject go) {
		FactionMessageTileControllerBase controller = go.GetComponent<FactionMessageTileControllerBase>();
		controller.Populate(this);
	}
	
	public override string GetPrefabName() {
		switch ( type ) {
		case ChatEntryInfo.EType.MileStone_RosterSize:
		case ChatEntryInfo.EType.MileStone_PVE:
        case ChatEntryInfo.EType.MileStone_FC:
			return "Chat_faction_milestone";
		case ChatEntryInfo.EType.TrainerBuilds:
		case ChatEntryInfo.EType.TrainerBuilds_v2:
			return "Chat_faction_trainer_build";
		default:
			// All other types choose between the two generic chat prefabs by isUser.
			return isUser ? "ChatEntryUser" : "ChatEntry_v2";
		}
	}
}
