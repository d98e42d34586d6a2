namespace Commands
{
	/// <summary>
	/// Plays a UITweenController (after an optional start delay) and completes when the play has
	/// finished. Skipping puts the tweens at their end; stopping leaves them running but no longer
	/// completes the command. A missing controller completes at once.
	/// </summary>
	public class UITweenCommand : Command
	{
		private UITweenController tween;

		/// <summary>
		/// Counts the plays, so the callback of an abandoned or skipped play is ignored.
		/// </summary>
		private int playCount;

		public UITweenCommand(UITweenController tween) : this(0f, tween)
		{
		}

		public UITweenCommand(float delay, UITweenController tween) : base(delay)
		{
			this.tween = tween;
		}

		protected override void Execute()
		{
			if (tween == null)
			{
				Complete();
				return;
			}
			int thisPlay = ++playCount;
			tween.PlayWithCallback(delegate
			{
				if (thisPlay == playCount)
				{
					Complete();
				}
			}, true);
		}

		protected override void OnSkipToEnd()
		{
			playCount++;
			if (tween != null)
			{
				tween.End();
			}
		}

		protected override void OnStop()
		{
			playCount++;
		}
	}
}
