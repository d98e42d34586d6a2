using System;

namespace Commands
{
	/// <summary>
	/// Completes the first time an event is raised after Start. The command is handed how to add
	/// and how to remove a handler on the event (for example a => someEvent += a and
	/// a => someEvent -= a), and removes its handler again when it completes, is skipped or is
	/// stopped.
	/// </summary>
	public class WaitForEventCommand : Command
	{
		private Action<Action> subscribe;
		private Action<Action> unsubscribe;
		private Action handler;
		private bool subscribed;

		public WaitForEventCommand(Action<Action> subscribe, Action<Action> unsubscribe)
		{
			this.subscribe = subscribe;
			this.unsubscribe = unsubscribe;
			handler = OnEvent;
		}

		protected override void Execute()
		{
			subscribed = true;
			subscribe(handler);
		}

		protected override void OnSkipToEnd()
		{
			Unsubscribe();
		}

		protected override void OnStop()
		{
			Unsubscribe();
		}

		private void OnEvent()
		{
			Unsubscribe();
			Complete();
		}

		private void Unsubscribe()
		{
			if (subscribed)
			{
				subscribed = false;
				unsubscribe(handler);
			}
		}
	}
}
