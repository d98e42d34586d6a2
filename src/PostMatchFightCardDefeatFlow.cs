/*
 * Defines the shortest sequence: the initial reveal, then the summary. With only two reveals, the
 * first is also the second-to-last, so PostMatchFlowCommand raises showSkipAllButton for it rather
 * than showSummaryButtons.
 */
using UnityEngine;
using Commands;

public class PostMatchFightCardDefeatFlow : PostMatchFlowCommand {
	public PostMatchFightCardDefeatFlow (PostMatchController_r16 controller) : base(CreateCommands(controller)) {
	}
	
	private static PostMatchRevealCommand[] CreateCommands (PostMatchController_r16 controller) {
		return new PostMatchRevealCommand[] {
			controller.CreateInitialReveal(),
			controller.CreateReveal<PostMatchSummary>()
		};
	}
}
