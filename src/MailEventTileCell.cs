/// <summary>
/// Scroller cell for an event tile, using the event carousel's mini prefab.
/// </summary>
public class MailEventTileCell : MultiViewScrollerData {

    public LimitedTimeEventItem MailEvent;
    
    public override string GetPrefabName()
    {
        return MailEvent.EventCarousel.MiniPrefab;
    }
}
