/// <summary>
/// A chat message as a row of a chat scroller: the message it shows. Subclasses name the tile
/// prefab for the kind of message and fill the tile.
/// </summary>
public abstract class ChatEntryData : MultiViewScrollerData
{
	protected ChatEntryData(ChatEntryInfo chatInfo)
	{
		this.chatInfo = chatInfo;
	}

	public ChatEntryInfo chatInfo { get; private set; }
}
