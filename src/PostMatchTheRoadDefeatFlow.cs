/// <summary>
/// Builds the Road defeat reveal sequence with only two steps: the controller's initial reveal,
/// then the summary. It has no item, loot or XP steps.
/// </summary>
public class PostMatchTheRoadDefeatFlow : PostMatchFlowCommand
{
	public PostMatchTheRoadDefeatFlow(PostMatchController_r16 controller) : base(CreateCommands(controller))
	{
	}

	private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller)
	{
		return new PostMatchRevealCommand[]
		{
			controller.CreateInitialReveal(),
			controller.CreateReveal<PostMatchSummary>()
		};
	}
}
