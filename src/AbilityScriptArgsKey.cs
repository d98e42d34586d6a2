/// <summary>
/// The keys of the values dictionary a trigger script receives, used as key.ToString(). TriggerType is the
/// ScriptTriggerType that ran the script; AbilityName and Instructions are the texts of the help panel;
/// AbilityState is the move being used and Secondly whether it runs as a secondary effect; GemMatch is the
/// match that set off a passive ability. TriggerMinValN and TriggerMaxValN are the move's Nth pair of
/// bounds as written in its data (an int, a GemType, a GemModifier, ...), and valN the value picked
/// between them.
/// </summary>
public enum AbilityScriptArgsKey
{
	TriggerType,
	AbilityName,
	Instructions,
	AbilityState,
	Secondly,
	GemMatch,
	val1,
	val2,
	val3,
	val4,
	val5,
	TriggerMinVal1,
	TriggerMaxVal1,
	TriggerMinVal2,
	TriggerMaxVal2,
	TriggerMinVal3,
	TriggerMaxVal3,
	TriggerMinVal4,
	TriggerMaxVal4,
	TriggerMinVal5,
	TriggerMinVal6,
	TriggerMaxVal6
}
