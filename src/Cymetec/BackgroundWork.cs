using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cymetec
{
	/// <summary>
	/// Runs the platform's slow work (serializing and storing event batches) off the main thread,
	/// and queues actions that must run on the main thread (starting coroutines) until
	/// RunMainThreadActions is called from the platform's Update. Log lines from worker threads go
	/// through here too.
	/// </summary>
	public class BackgroundWork
	{
		private readonly Queue<Action> mainThreadActions = new Queue<Action>();

		/// <summary>
		/// Runs work on a worker thread, then onComplete (when given) on that thread. An exception
		/// in work is logged and onComplete still runs.
		/// </summary>
		public void ScheduleBackgroundWork(Action work, Action onComplete)
		{
			ThreadPool.QueueUserWorkItem(delegate(object state)
			{
				try
				{
					work();
				}
				catch (Exception e)
				{
					LogWarning("Background work failed: " + e);
				}
				if (onComplete != null)
				{
					onComplete();
				}
			});
		}

		/// <summary>
		/// Queues the action for the next RunMainThreadActions on the main thread.
		/// </summary>
		public void ExecuteInMainThread(Action action)
		{
			lock (mainThreadActions)
			{
				mainThreadActions.Enqueue(action);
			}
		}

		/// <summary>
		/// Runs the actions queued so far, in order. Called on the main thread.
		/// </summary>
		public void RunMainThreadActions()
		{
			while (true)
			{
				Action action;
				lock (mainThreadActions)
				{
					if (mainThreadActions.Count == 0)
					{
						return;
					}
					action = mainThreadActions.Dequeue();
				}
				action();
			}
		}

		public void Log(string message)
		{
			Debug.Log(message);
		}

		public void LogWarning(string message)
		{
			Debug.LogWarning(message);
		}
	}
}
