using System;
using System.Collections;
using UnityEngine;

namespace Commands
{
	/// <summary>
	/// One step of a sequence that runs over frames. Start begins it (after its start delay, if it
	/// has one), and it raises onComplete once it has finished. SkipToEnd forces it to its end at
	/// once, leaving what it would have left, and also raises onComplete; Stop abandons it without
	/// completing. A finished command may be started again.
	/// A subclass does its work in Execute and calls Complete when done; OnSkipToEnd and OnStop let
	/// it force or abandon that work.
	/// </summary>
	public abstract class Command
	{
		public event Action<Command> onComplete;

		/// <summary>
		/// True from Start until the command completes or is stopped, the start delay included.
		/// </summary>
		protected bool inProgress;

		private bool finished;
		private float delay;
		private Coroutine delayRoutine;

		protected Command()
		{
		}

		/// <summary>
		/// The command waits delay seconds of game time after Start before it executes.
		/// </summary>
		protected Command(float delay)
		{
			this.delay = delay;
		}

		/// <summary>
		/// Runs the command coroutines (start delays, waits, coroutine commands) on an object that
		/// lives across scene loads.
		/// </summary>
		protected static MonoBehaviour Host
		{
			get { return LORNETIASingleton<LORNETIACoroutineManager>.Instance; }
		}

		/// <summary>
		/// Does nothing while the command is already running.
		/// </summary>
		public virtual void Start()
		{
			if (inProgress)
			{
				return;
			}
			inProgress = true;
			finished = false;
			if (delay > 0f)
			{
				delayRoutine = Host.StartCoroutine(ExecuteAfterDelay());
			}
			else
			{
				Execute();
			}
		}

		/// <summary>
		/// Abandons a running command: it does not complete and raises nothing.
		/// </summary>
		public void Stop()
		{
			if (!inProgress)
			{
				return;
			}
			StopDelay();
			OnStop();
			inProgress = false;
		}

		/// <summary>
		/// Forces the command to its end now, whether it is running or was never started, and
		/// completes it. A command that has already finished is left as it is.
		/// </summary>
		public void SkipToEnd()
		{
			if (finished)
			{
				return;
			}
			StopDelay();
			OnSkipToEnd();
			Complete();
		}

		/// <summary>
		/// Begins the command's work, once Start and its delay are past.
		/// </summary>
		protected abstract void Execute();

		/// <summary>
		/// Leaves at once what the command would have left at its end.
		/// </summary>
		protected virtual void OnSkipToEnd()
		{
		}

		/// <summary>
		/// Abandons the work that Execute began.
		/// </summary>
		protected virtual void OnStop()
		{
		}

		/// <summary>
		/// Marks the command finished and raises onComplete, once per run.
		/// </summary>
		protected void Complete()
		{
			if (finished)
			{
				return;
			}
			StopDelay();
			inProgress = false;
			finished = true;
			if (onComplete != null)
			{
				onComplete(this);
			}
		}

		private IEnumerator ExecuteAfterDelay()
		{
			yield return new WaitForSeconds(delay);
			delayRoutine = null;
			Execute();
		}

		private void StopDelay()
		{
			if (delayRoutine != null)
			{
				Host.StopCoroutine(delayRoutine);
				delayRoutine = null;
			}
		}
	}
}
