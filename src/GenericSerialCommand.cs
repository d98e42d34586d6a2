using System.Collections.Generic;

namespace Commands
{
	/// <summary>
	/// Runs its commands one after another: each starts when the one before it has completed, and
	/// the serial command completes after the last. commands[completeCount] is the one running.
	/// Subclasses may reorder the list or drive it themselves, hooking OnSubcommandComplete onto the
	/// command they start.
	/// </summary>
	public class GenericSerialCommand<T> : Command where T : Command
	{
		protected List<T> commands;

		/// <summary>
		/// The number of commands already completed in this run, which is also the index of the one
		/// running.
		/// </summary>
		protected int completeCount;

		public GenericSerialCommand(float delay, params T[] commands) : base(delay)
		{
			this.commands = new List<T>(commands);
		}

		public override void Start()
		{
			if (!inProgress)
			{
				completeCount = 0;
			}
			base.Start();
		}

		protected override void Execute()
		{
			StartCurrent();
		}

		/// <summary>
		/// Moves on from the command that completed to the next one, or completes the sequence.
		/// </summary>
		protected void OnSubcommandComplete(Command command)
		{
			command.onComplete -= OnSubcommandComplete;
			completeCount++;
			StartCurrent();
		}

		/// <summary>
		/// Forces the running command and every one after it to its end, in order.
		/// </summary>
		protected override void OnSkipToEnd()
		{
			if (completeCount < commands.Count)
			{
				commands[completeCount].onComplete -= OnSubcommandComplete;
			}
			while (completeCount < commands.Count)
			{
				commands[completeCount].SkipToEnd();
				completeCount++;
			}
		}

		protected override void OnStop()
		{
			if (completeCount < commands.Count)
			{
				commands[completeCount].onComplete -= OnSubcommandComplete;
				commands[completeCount].Stop();
			}
		}

		private void StartCurrent()
		{
			if (completeCount < commands.Count)
			{
				T command = commands[completeCount];
				command.onComplete += OnSubcommandComplete;
				command.Start();
			}
			else
			{
				Complete();
			}
		}
	}
}
