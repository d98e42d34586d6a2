/*
 * Defines the faction-feud victory sequence: initial reveal, single item, loot boxes, XP, then
 * summary. PostMatchLootBoxes compares the controller's flowType with this type to choose its
 * health-regain ending.
 */
using UnityEngine;
using Commands;

public class PostMatchFactionFeudVictoryFlow : PostMatchFlowCommand {
	public PostMatchFactionFeudVictoryFlow (PostMatchController_r16 controller) : base(CreateCommands(controller)) {
	}
	
	private static PostMatchRevealCommand[] CreateCommands (PostMatchController_r16 controller) {
		return new PostMatchRevealCommand[] {
			controller.CreateInitialReveal(),
			controller.CreateReveal<PostMatchSingleItem>(),
			controller.CreateReveal<PostMatchLootBoxes>(),
			controller.CreateReveal<PostMatchXP>(),
			controller.CreateReveal<PostMatchSummary>()
		};
	}
}
