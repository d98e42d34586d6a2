/// <summary>
/// One card, badge or trainer on an opponent's wrestler: its id and level.
/// </summary>
public class WPOpponentItemInfo
{
	public string ID;

	public int level;
}
