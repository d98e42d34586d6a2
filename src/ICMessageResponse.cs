// C#

public class ICMessageResponse
{
    public int errorCode;
    public bool moveNext;
    public System.Object extraData;

    /// <summary>
    /// Stores each argument as given; extra is null when a caller leaves it out.
    /// </summary>
    public ICMessageResponse(int code, bool moveNextValue, System.Object extra = null)
    {
        errorCode = code;
        moveNext = moveNextValue;
        extraData = extra;
    }
}
