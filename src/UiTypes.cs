/*
 * Interface enums, observers and a dictionary callback: bloom options, bonus item alignment, card
 * pack opening steps, chat channels, consumable tile placement and contract panel modes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public enum BloomScreenBlendMode
{
	Screen,
	Add,
}

public enum HDRBloomMode
{
	Auto,
	On,
	Off,
}

public enum BonusItemAlign
{
	CENTER,
	TOP,
	BOTTOM,
	LEFT,
	RIGHT,
	TOP_LEFT,
	TOP_RIGHT,
	MIDDLE_LEFT,
	MIDDLE_RIGHT,
	BOTTOM_LEFT,
	BOTTOM_RIGHT,
}

/// <summary>
/// Nine crack-and-shake stages, each in will, doing and did steps, then the reveal;
/// WILL_CRACK_AND_SHAKE_n has the value 3n-2, so n=2 gives 4, and WILL_REVEAL is 28.
/// </summary>
public enum CardPackageState
{
	IDLE,
	WILL_CRACK_AND_SHAKE_1,
	CRACK_AND_SHAKE_1,
	DID_CRACK_AND_SHAKE_1,
	WILL_CRACK_AND_SHAKE_2,
	CRACK_AND_SHAKE_2,
	DID_CRACK_AND_SHAKE_2,
	WILL_CRACK_AND_SHAKE_3,
	CRACK_AND_SHAKE_3,
	DID_CRACK_AND_SHAKE_3,
	WILL_CRACK_AND_SHAKE_4,
	CRACK_AND_SHAKE_4,
	DID_CRACK_AND_SHAKE_4,
	WILL_CRACK_AND_SHAKE_5,
	CRACK_AND_SHAKE_5,
	DID_CRACK_AND_SHAKE_5,
	WILL_CRACK_AND_SHAKE_6,
	CRACK_AND_SHAKE_6,
	DID_CRACK_AND_SHAKE_6,
	WILL_CRACK_AND_SHAKE_7,
	CRACK_AND_SHAKE_7,
	DID_CRACK_AND_SHAKE_7,
	WILL_CRACK_AND_SHAKE_8,
	CRACK_AND_SHAKE_8,
	DID_CRACK_AND_SHAKE_8,
	WILL_CRACK_AND_SHAKE_9,
	CRACK_AND_SHAKE_9,
	DID_CRACK_AND_SHAKE_9,
	WILL_REVEAL,
	REVEAL,
	DID_REVEAL,
}

/// <summary>
/// Callbacks for the card box animation; DidOpenCardBox passes the tray and the middle and right
/// card objects.
/// </summary>
public interface CardBoxObserver
{
	void TheBoxReachTheBase();
	void StartOpenCardBox();
	void FinalCardDidStampOnScreen();
	void DidOpenCardBox(GameObject cardTray, GameObject middleCard, GameObject rightCard, bool forceOpen);
}

public enum ChatChannelType
{
	GLOBAL,
	FACTION,
	FACTION_FEUD,
}

/// <summary>
/// Implemented by a chat channel that pages its messages by time token, with one count for the
/// first load and another for each further load.
/// </summary>
public interface ChatChannelLoadMoreMessages
{
	int initialMessageCount { get; }
	int loadMoreMessageCount { get; }
	bool ShouldLoadMoreChatMessages(int direction);
	bool LoadMoreChatMessages(int direction, long timeToken, int count, Action<bool, int, int> callback);
	void GetStartEndTimes(out long? startTimeToken, out long? endTimeToken);
}

public enum ConsumableTileMode
{
	BattleHud,
	Battle,
	EquipSlot,
	PrepDisplay,
	PrepInventory,
}

public enum ContractDetailPanelMode
{
	Buy,
	ShowActiveContract,
}

public delegate void DictionaryCallback(Dictionary<string, object> data);
