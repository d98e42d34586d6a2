// Stand-in for the Facebook SDK's example helper (FBUtil): builds a user's picture address from the
// graph's form, reads the address out of a picture reply, and logs errors.
using System.Collections.Generic;

public static class FBUtil
{
    public static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
    {
        string url = string.Format("/{0}/picture", facebookID);
        var query = new List<string>();
        if (width.HasValue) query.Add("width=" + width.Value);
        if (height.HasValue) query.Add("height=" + height.Value);
        if (type != null) query.Add("type=" + type);
        query.Add("redirect=false");
        return url + "?" + string.Join("&", query);
    }

    /// <summary>The "url" of the reply's "data" object, or null when the reply has none.</summary>
    public static string DeserializePictureURLObject(IDictionary<string, object> pictureObj)
    {
        object data;
        if (pictureObj == null || !pictureObj.TryGetValue("data", out data)) return null;
        var dict = data as IDictionary<string, object>;
        object url;
        return dict != null && dict.TryGetValue("url", out url) ? url as string : null;
    }

    public static void LogError(string message)
    {
        UnityEngine.Debug.LogError(message);
    }
}
