/*
 * A serial command whose steps can be skipped in chunks. Each step added through Add carries a
 * flag, and SkipToNext ends steps until it reaches and finishes a flagged one.
 */
using UnityEngine;
using System.Collections.Generic;
using Commands;

public class PostMatchRevealCommand : SerialCommand {
	/// <summary>
	/// Index-aligned with commands; Add appends to both together.
	/// </summary>
	private List<bool> skipPoints = new List<bool>();
	
	public PostMatchRevealCommand () : base() {}
	
	/// <summary>
	/// With flags [F, T, F, T] and step 0 running, this ends steps 0 and 1, stops at 1, and reports
	/// 1 as complete so the sequence moves on to step 2. If no flagged step lies ahead, every
	/// remaining step is ended and Complete runs.
	/// </summary>
	public  virtual void SkipToNext () {
		if (!inProgress) { return; }
		
		commands[completeCount].onComplete -= OnSubcommandComplete;
		while (completeCount < commands.Count) {
			commands[completeCount].SkipToEnd();
			if (skipPoints[completeCount]) {
				break;
			} else {
				completeCount++;
			}
		}

		if (completeCount < commands.Count) {
			OnSubcommandComplete(commands[completeCount]);
		} else {
			Complete();
		}
	}
	
	/// <summary>
	/// Ignored once the command is running, so the steps and flags stay fixed for that run.
	/// </summary>
	public  virtual void Add (Command command, bool isNextSkipPoint = false) {
		if (inProgress) { return; }
		
		commands.Add(command);
		skipPoints.Add(isNextSkipPoint);
	}
}
