/// <summary>
/// A wrestler's stats, one for each gem colour (Black, Red, Blue, Green, Yellow, Purple).
/// </summary>
public enum WrestlerStat
{
	ATK,
	PWR,
	AGI,
	TEC,
	RES,
	CHT
}
