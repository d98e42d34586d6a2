using System.Collections.Generic;

/// <summary>
/// Builds a notification of one kind from the server's raw notification object.
/// </summary>
public delegate WPNotification NotificationCreateFn(Dictionary<string, object> notifyRaw);
