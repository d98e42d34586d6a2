/// <summary>
/// Scroller data for one owned consumable in the pre-battle consumable list.
/// </summary>
public class ConsumableTileCell : ScrollerDataBase
{
	public ConsumableTileCell(ConsumableData data)
	{
		Data = data;
	}

	public ConsumableData Data { get; private set; }
}
