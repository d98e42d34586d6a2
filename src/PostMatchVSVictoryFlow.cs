/// <summary>
/// Builds the VS victory reveal sequence: initial reveal, single item, loot boxes, XP, then
/// summary. It calls SetPVPStackCount first, while the base constructor's arguments are evaluated,
/// so it runs before any reveal command is created.
/// </summary>
public class PostMatchVSVictoryFlow : PostMatchFlowCommand
{
	public PostMatchVSVictoryFlow(PostMatchController_r16 controller) : base(CreateCommands(controller))
	{
	}

	private static PostMatchRevealCommand[] CreateCommands(PostMatchController_r16 controller)
	{
		controller.SetPVPStackCount();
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
