using System;

namespace Commands
{
	/// <summary>
	/// Asks its condition when it executes (not when it is built) and then runs the command for
	/// true or the one for false, completing when that one completes. A missing command completes
	/// at once. Skipping it before it has executed still asks the condition, so whatever the
	/// condition sets up happens, and then skips the chosen command.
	/// </summary>
	public class ConditionalCommand : Command
	{
		private Func<bool> condition;
		private Command ifTrue;
		private Command ifFalse;
		private Command chosen;
		private bool decided;

		public ConditionalCommand(Func<bool> condition, Command ifTrue, Command ifFalse = null)
		{
			this.condition = condition;
			this.ifTrue = ifTrue;
			this.ifFalse = ifFalse;
		}

		public override void Start()
		{
			if (!inProgress)
			{
				decided = false;
				chosen = null;
			}
			base.Start();
		}

		protected override void Execute()
		{
			Decide();
			if (chosen == null)
			{
				Complete();
				return;
			}
			chosen.onComplete += OnChosenComplete;
			chosen.Start();
		}

		protected override void OnSkipToEnd()
		{
			Decide();
			if (chosen != null)
			{
				chosen.onComplete -= OnChosenComplete;
				chosen.SkipToEnd();
			}
		}

		protected override void OnStop()
		{
			if (chosen != null)
			{
				chosen.onComplete -= OnChosenComplete;
				chosen.Stop();
			}
		}

		private void Decide()
		{
			if (decided)
			{
				return;
			}
			decided = true;
			chosen = condition() ? ifTrue : ifFalse;
		}

		private void OnChosenComplete(Command command)
		{
			command.onComplete -= OnChosenComplete;
			Complete();
		}
	}
}
