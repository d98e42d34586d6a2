/// <summary>
/// Where a move's stamp effect flies to when it does not target the board: the move meters, the
/// pin meter or the pin count.
/// </summary>
public enum StampTargetEnum
{
	Ability,
	PinMeter,
	PinCount
}
