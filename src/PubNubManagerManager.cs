/// <summary>
/// Which chat client version the game runs. From version 2 the chat loads its older messages in
/// pages (PubNubManager_v2), each history message arriving wrapped as {"message", "timetoken"}, and
/// a channel keeps at most a bounded number of loaded messages.
/// </summary>
public static class PubNubManagerManager
{
	public static int PUBNUBMANAGER_VERSION = 2;
}
