/// <summary>
/// Attribute for methods only (target 64 is AttributeTargets.Method), recording which
/// ICMPMessageType values each handles.
/// </summary>
[System.AttributeUsageAttribute((System.AttributeTargets)64)]
public class CommMessageHandler : System.Attribute
{
    public CommMessageHandler(params ICMPMessageType[] inMessageTypes)
    {
        messageTypes = inMessageTypes;
    }

    public ICMPMessageType[] messageTypes { get; private set; }
}
