/// <summary>
/// Builds the VS defeat reveal sequence: the initial reveal, then a single item reveal, then the
/// summary. It shows no loot boxes or XP.
/// </summary>
public class PostMatchVSDefeatFlow : PostMatchFlowCommand
{
	public PostMatchVSDefeatFlow(PostMatchController_r16 controller) : base(CreateCommands(controller))
	{
	}

	private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller)
	{
		return new PostMatchRevealCommand[]
		{
			controller.CreateInitialReveal(),
			controller.CreateReveal<PostMatchSingleItem>(),
			controller.CreateReveal<PostMatchSummary>()
		};
	}
}
