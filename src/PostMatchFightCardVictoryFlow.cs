/*
 * Defines the fight-card victory sequence, in the same five-step order as the faction-feud victory
 * flow. PostMatchLootBoxes gives this type its plain wait-and-hide ending, because that ending is
 * used for any flow other than VS or faction-feud victory.
 */
using UnityEngine;
using Commands;

public class PostMatchFightCardVictoryFlow : PostMatchFlowCommand {
	public PostMatchFightCardVictoryFlow (PostMatchController_r16 controller) : base(CreateCommands(controller)) {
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
