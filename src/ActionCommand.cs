using System;

namespace Commands
{
	/// <summary>
	/// Runs its action and completes at once. Skipping it still runs the action, once per run, so
	/// the state the action sets up is never lost to a skip.
	/// </summary>
	public class ActionCommand : Command
	{
		private Action action;
		private bool actionDone;

		public ActionCommand(Action action) : this(0f, action)
		{
		}

		/// <summary>
		/// The action runs delay seconds after Start.
		/// </summary>
		public ActionCommand(float delay, Action action) : base(delay)
		{
			this.action = action;
		}

		public override void Start()
		{
			if (!inProgress)
			{
				actionDone = false;
			}
			base.Start();
		}

		protected override void Execute()
		{
			RunAction();
			Complete();
		}

		protected override void OnSkipToEnd()
		{
			RunAction();
		}

		private void RunAction()
		{
			if (actionDone)
			{
				return;
			}
			actionDone = true;
			if (action != null)
			{
				action();
			}
		}
	}
}
