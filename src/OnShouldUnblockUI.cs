/// <summary>
/// Asked when a screen block held for a server reply is about to end: gets the message type the
/// block waited for and returns whether the screen may unblock now.
/// </summary>
public delegate bool OnShouldUnblockUI(ICMPMessageType messageType);
