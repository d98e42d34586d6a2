public partial class WPGame
{
	/// <summary>
	/// What ended the match: nothing yet (none), a gem match, a move (ability), a finisher, or the
	/// player leaving (quit). The names are sent to analytics as they are.
	/// </summary>
	public enum OutcomeTrigger
	{
		none,
		match,
		ability,
		finisher,
		quit,
	}
}
