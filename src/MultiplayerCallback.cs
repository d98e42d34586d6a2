// C#

using System.Collections.Generic;

/// <summary>
/// Holds a MessageCallback with its data, success flag and call stack string.
/// </summary>
public class MultiplayerCallback
{
    public List<object>		mData;
    public MessageCallback	mCallback;
    public bool				mSuccess;
    public string			mClientCallStack;
}
