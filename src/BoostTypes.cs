/*
 * Enums naming what a boost changes, how its duration is counted, and whether it applies in PVE,
 * PVP or both.
 */
using UnityEngine;

public enum Boost_Bonus_Types
{
	Damage,
	Health,
	ColorDamage,
	ChanceToRegainHealth,
	ExtraMP,
	AbilityCostReduce,
	TagCounterReduce,
	PinBarMovementModifier,
	HPRegen,
	DangerPinBarMovementModifier,
	KickOutDamage,
	ExtraMPMatched,
}

public enum Boost_Duration_Type
{
	OneTime,
	Persistent,
	TimeLimited,
	FightCard,
	Trophy,
}

public enum Boost_Event_Type
{
	Both,
	PVE,
	PVP,
}
