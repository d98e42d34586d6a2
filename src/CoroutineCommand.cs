using System;
using System.Collections;
using UnityEngine;

namespace Commands
{
	/// <summary>
	/// Runs a coroutine and completes when it ends. The coroutine is made from its function when
	/// the command executes. When the command is skipped, the coroutine is stopped (or never made)
	/// and the skip action, if given, sets at once what the coroutine would have left at its end.
	/// </summary>
	public class CoroutineCommand : Command
	{
		private Func<IEnumerator> coroutine;
		private Action skipAction;
		private Coroutine routine;

		public CoroutineCommand(Func<IEnumerator> coroutine, Action skipAction = null)
		{
			this.coroutine = coroutine;
			this.skipAction = skipAction;
		}

		protected override void Execute()
		{
			routine = Host.StartCoroutine(Run());
		}

		protected override void OnSkipToEnd()
		{
			StopRoutine();
			if (skipAction != null)
			{
				skipAction();
			}
		}

		protected override void OnStop()
		{
			StopRoutine();
		}

		private IEnumerator Run()
		{
			IEnumerator work = coroutine != null ? coroutine() : null;
			if (work != null)
			{
				yield return work;
			}
			routine = null;
			Complete();
		}

		private void StopRoutine()
		{
			if (routine != null)
			{
				Host.StopCoroutine(routine);
				routine = null;
			}
		}
	}
}
