/*
 * Shared gacha and grab bag enums, a featured-feature record and a click observer interface.
 */
using UnityEngine;

public enum FeatureType
{
	MOVE,
	SS_LINK,
	TITLE,
	HP,
	TALENT,
	GEM,
	CLASS,
	ERA,
	IMAGE,
	TRAINER_SKILL,
	LT_BOOST,
}

public enum GachaBonusConditionType
{
	TOTAL,
}

public enum GachaBonusRecurrenceType
{
	ONE_TIME,
}

public enum GachaCellIndexInGroup
{
	None,
	Top,
	Middle,
	Bottom,
}

public enum GachaContainerTileMode
{
	Gacha,
	PostMatch,
	NewGachaTray,
}

public struct GachaFeaturedFeature
{
	public FeatureType type;
	public int move_index;
	public int trainer_talent;
	public string logo_texture;
	public GemType stats_type;
}

public enum GachaMode
{
	Store,
	MissionReward,
	InfoView,
	CashContractBag,
}

public enum GachaRewardLayout
{
	Tile,
	Cell,
	Header,
}

/// <summary>
/// Has the same four members in the same order as GachaMode, but is a separate type, so converting
/// between them needs an explicit cast.
/// </summary>
public enum GrabBagMode
{
	Store,
	MissionReward,
	InfoView,
	CashContractBag,
}

public enum DisplayTier
{
	RARITY1,
	RARITY2,
	RARITY3,
	RARITY4,
	RARITY5,
	RARITY6,
	RARITY7,
	RARITYFEATURED,
}

/// <summary>
/// Implemented by objects that react when a gacha area is clicked.
/// </summary>
public interface GachaClickAreaObserver
{
	void OnClickGacha();
}
