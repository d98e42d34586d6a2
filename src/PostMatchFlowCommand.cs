/*
 * Runs post-match reveals in order through the GenericSerialCommand base. It raises UI events as
 * reveals finish: showSkipAllButton when the first reveal completes, and showSummaryButtons when
 * the second-to-last one does. Each reveal's onComplete is hooked once, at construction or
 * insertion, and unhooked in the handler. Both skip methods treat the base's completeCount as the
 * index of the reveal now running.
 */
using UnityEngine;
using System;
using Commands;

public class PostMatchFlowCommand : GenericSerialCommand<PostMatchRevealCommand> {
	public PostMatchFlowCommand (params PostMatchRevealCommand[] commands) : base(0f, commands) {
		foreach (PostMatchRevealCommand command in commands) {
			command.onComplete += onCommandComplete;
		}
	}
	
	public  event Action          showSkipAllButton;
	
	public  event Action          showSummaryButtons;
	
	public  int                         GetCompleteCount  () {
		return completeCount;
	}
	
	/// <summary>
	/// If the new reveal lands at or before the running position, completeCount moves up by one so
	/// it still points at the same reveal. For example, with index 2 running, inserting at 1 makes
	/// completeCount 3.
	/// </summary>
	public  void        InsertCommand     (int index, PostMatchRevealCommand command) {
		commands.Insert(index, command);
		command.onComplete += onCommandComplete;
		if (completeCount >= index) {
			completeCount++;
		}
	}
	
	/// <summary>
	/// Reveals are matched by reference against their list positions at completion time. An earlier
	/// InsertCommand therefore changes which reveal counts as first or second-to-last.
	/// </summary>
	private  void      onCommandComplete  (Command command) {
		command.onComplete -= onCommandComplete;
		if (command == commands[0] && showSkipAllButton != null) {
			showSkipAllButton();
		} else if (command == commands[commands.Count-2] && showSummaryButtons != null) {
			showSummaryButtons();
		}
	}
	
	/// <summary>
	/// The range guard returns early when completeCount is outside the list. Otherwise only the
	/// running reveal advances, up to its next skip point.
	/// </summary>
	public  void                        SkipToNextInCurrentReveal () {
		if (completeCount < 0 || commands.Count <= completeCount) { return; }
		commands[completeCount].SkipToNext();
	}
	
	/// <summary>
	/// Detaches the base's OnSubcommandComplete from the running reveal so that its forced end is
	/// not reported through it. It then ends every reveal before the last, and reattaches the hook
	/// on the last reveal and starts it. For example, with five reveals and index 1 running,
	/// reveals 1 to 3 are ended and reveal 4 starts.
	/// </summary>
	public  void                        SkipToSummary     () {
		if (completeCount < 0 || commands.Count <= completeCount) { return; }
		commands[completeCount].onComplete -= OnSubcommandComplete;
		while (completeCount < commands.Count-1) {
			commands[completeCount].SkipToEnd();
			completeCount++;
		}
		commands[completeCount].onComplete += OnSubcommandComplete;
		commands[completeCount].Start();
		if (showSummaryButtons != null) {
			showSummaryButtons();
		}
	}
}
