using System.Collections.Generic;

namespace Commands
{
	/// <summary>
	/// Starts all its commands together and completes once every one of them has completed.
	/// </summary>
	public class ParallelCommand : Command
	{
		private List<Command> commands;

		/// <summary>
		/// The commands of this run that have not completed yet.
		/// </summary>
		private List<Command> running;

		private bool starting;

		public ParallelCommand(params Command[] commands) : this(0f, commands)
		{
		}

		/// <summary>
		/// The commands start together delay seconds after Start.
		/// </summary>
		public ParallelCommand(float delay, params Command[] commands) : base(delay)
		{
			this.commands = new List<Command>(commands);
			running = new List<Command>(commands);
		}

		public override void Start()
		{
			if (!inProgress)
			{
				running = new List<Command>(commands);
			}
			base.Start();
		}

		protected override void Execute()
		{
			// A command may complete inside its own Start, so completion is only checked once all
			// of them have been started.
			starting = true;
			foreach (Command command in commands)
			{
				command.onComplete += OnSubcommandComplete;
			}
			foreach (Command command in commands)
			{
				command.Start();
			}
			starting = false;
			CompleteIfDone();
		}

		protected override void OnSkipToEnd()
		{
			UnhookAll();
			List<Command> unfinished = running;
			running = new List<Command>();
			foreach (Command command in unfinished)
			{
				command.SkipToEnd();
			}
		}

		protected override void OnStop()
		{
			UnhookAll();
			foreach (Command command in running)
			{
				command.Stop();
			}
		}

		private void OnSubcommandComplete(Command command)
		{
			command.onComplete -= OnSubcommandComplete;
			running.Remove(command);
			CompleteIfDone();
		}

		private void CompleteIfDone()
		{
			if (!starting && running.Count == 0)
			{
				Complete();
			}
		}

		private void UnhookAll()
		{
			foreach (Command command in commands)
			{
				command.onComplete -= OnSubcommandComplete;
			}
		}
	}
}
