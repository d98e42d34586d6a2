using System.Collections.Generic;
using System.Net;
using MiniJSON;

/// <summary>
/// The outcome of one file request to the web file server: its status, its text, and whether the
/// request got no reply at all (then the status is 0 and NetworkDown is set).
/// </summary>
public class TFWebFileResponse
{
	public TFWebFileResponse(string url, HttpStatusCode statusCode, string data, bool networkDown)
	{
		Url = url;
		StatusCode = statusCode;
		Data = data;
		NetworkDown = networkDown;
	}

	public string Url { get; private set; }

	public HttpStatusCode StatusCode { get; private set; }

	public string Data { get; private set; }

	public bool NetworkDown { get; private set; }

	/// <summary>
	/// The text read as a JSON object; null when it is not one.
	/// </summary>
	public Dictionary<string, object> GetAsJSONDict()
	{
		if (string.IsNullOrEmpty(Data))
		{
			return null;
		}
		return Json.Deserialize(Data) as Dictionary<string, object>;
	}
}
