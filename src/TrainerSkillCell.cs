/// <summary>
/// Scroller data for one trainer skill tile on the poster details: the buffs unlocked at one
/// talent score.
/// </summary>
public class TrainerSkillCell : MultiViewScrollerData
{
	public TrainerBuffs buff;

	public override string GetPrefabName()
	{
		return "frontEnd_tile_trainer_skill";
	}
}
