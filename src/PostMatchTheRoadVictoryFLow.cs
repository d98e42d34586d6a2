/// <summary>
/// Builds the Road victory reveal sequence from the controller in a fixed order: initial reveal,
/// single item, loot boxes, XP, then the summary. The order of the array sets the playback order.
/// </summary>
public class PostMatchTheRoadVictoryFLow : PostMatchFlowCommand
{
	public PostMatchTheRoadVictoryFLow(PostMatchController_r16 controller) : base(CreateCommands(controller))
	{
	}

	private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller)
	{
		return new PostMatchRevealCommand[]
		{
			controller.CreateInitialReveal(),
			controller.CreateReveal<PostMatchSingleItem>(),
			controller.CreateReveal<PostMatchLootBoxes>(),
			controller.CreateReveal<PostMatchXP>(),
			controller.CreateReveal<PostMatchSummary>()
		};
	}
}
