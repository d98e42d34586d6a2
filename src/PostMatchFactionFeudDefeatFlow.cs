/*
 * Defines the faction-feud defeat sequence. It runs the controller's initial reveal, then the
 * single-item reveal, then the summary, one after another through PostMatchFlowCommand.
 */
using UnityEngine;
using Commands;

public class PostMatchFactionFeudDefeatFlow : PostMatchFlowCommand {
	public PostMatchFactionFeudDefeatFlow (PostMatchController_r16 controller) : base(CreateCommands(controller)) {
	}
	
	/// <summary>
	/// This method is static because it runs inside the base constructor call, before this instance
	/// exists.
	/// </summary>
	private static PostMatchRevealCommand[] CreateCommands (PostMatchController_r16 controller) {
		return new PostMatchRevealCommand[] {
			controller.CreateInitialReveal(),
			controller.CreateReveal<PostMatchSingleItem>(),
			controller.CreateReveal<PostMatchSummary>()
		};
	}
}
