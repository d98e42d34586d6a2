using System.Collections.Generic;

/// <summary>
/// A handler set for one message type in place of the built-in one: gets the message type and its
/// payload (the enumerator on the first payload item) and returns true when it has handled it.
/// </summary>
public delegate bool OnMessageReceived(ICMPMessageType messageType, List<object>.Enumerator dataEnumerator);
