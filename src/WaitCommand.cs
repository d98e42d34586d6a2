using System.Collections;
using UnityEngine;

namespace Commands
{
	/// <summary>
	/// Completes after its duration in game time (UnityEngine.Time); a duration of zero or less
	/// completes at once.
	/// </summary>
	public class WaitCommand : Command
	{
		private float duration;
		private Coroutine routine;

		public WaitCommand(float duration)
		{
			this.duration = duration;
		}

		protected override void Execute()
		{
			if (duration <= 0f)
			{
				Complete();
				return;
			}
			routine = Host.StartCoroutine(Wait());
		}

		protected override void OnSkipToEnd()
		{
			StopWaiting();
		}

		protected override void OnStop()
		{
			StopWaiting();
		}

		private IEnumerator Wait()
		{
			yield return new WaitForSeconds(duration);
			routine = null;
			Complete();
		}

		private void StopWaiting()
		{
			if (routine != null)
			{
				Host.StopCoroutine(routine);
				routine = null;
			}
		}
	}
}
