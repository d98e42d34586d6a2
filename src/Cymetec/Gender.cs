namespace Cymetec
{
	/// <summary>
	/// The player's gender as the analytics connect event reports it; Unknown is the default.
	/// </summary>
	public enum Gender
	{
		Unknown,
		Male,
		Female,
		Other
	}
}
