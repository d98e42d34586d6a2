using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Talks JSON to the game's server over HTTP. Each call hands its handler the reply's JSON object
/// and status once the frame loop sees the request done. A request that got no reply at all (no
/// connection, a timeout) reaches the handler as {"success": false, "error": ..., "network_error":
/// true} with status 0, so the handler always gets an object; IsNetworkError tells the two apart.
/// Cookies the server sets are kept in the shared container and sent back.
/// </summary>
public class TFServer
{
	public delegate void JsonResponseHandler(Dictionary<string, object> data, HttpStatusCode status);

	public const string NETWORK_ERROR_KEY = "network_error";

	/// <summary>
	/// Seconds a request may take before it counts as a network error.
	/// </summary>
	public const int REQUEST_TIMEOUT = 30;

	protected CookieContainer cookies;

	public TFServer(CookieContainer cookies)
	{
		this.cookies = cookies ?? new CookieContainer();
	}

	public void GetToJSON(string url, JsonResponseHandler callback)
	{
		Send(UnityWebRequest.Get(url), callback);
	}

	public void PostToJSON(string url, Dictionary<string, object> parameters, JsonResponseHandler callback)
	{
		byte[] body = Encoding.UTF8.GetBytes(Json.Serialize(parameters ?? new Dictionary<string, object>()));
		UnityWebRequest request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
		request.SetRequestHeader("Content-Type", "application/json");
		Send(request, callback);
	}

	/// <summary>
	/// Whether a reply handed to a handler stands for no reply at all.
	/// </summary>
	public bool IsNetworkError(Dictionary<string, object> dict)
	{
		object flag;
		return dict == null || (dict.TryGetValue(NETWORK_ERROR_KEY, out flag) && flag is bool && (bool)flag);
	}

	/// <summary>
	/// Headers every request of this server carries (the session, for the game's own server).
	/// </summary>
	protected virtual void AddHeaders(UnityWebRequest request)
	{
	}

	/// <summary>
	/// What every request to the server carries: the time limit and the cookies kept for its address.
	/// </summary>
	public static void PrepareRequest(UnityWebRequest request, Uri uri, CookieContainer cookies)
	{
		request.timeout = REQUEST_TIMEOUT;
		string cookieHeader = cookies.GetCookieHeader(uri);
		if (!string.IsNullOrEmpty(cookieHeader))
		{
			request.SetRequestHeader("Cookie", cookieHeader);
		}
	}

	protected void Send(UnityWebRequest request, JsonResponseHandler callback)
	{
		Uri uri;
		if (!Uri.TryCreate(request.url, UriKind.Absolute, out uri))
		{
			TFUtils.ErrorLog("TFServer: not a URL: '" + request.url + "'");
			if (callback != null)
			{
				callback(NetworkErrorReply("bad URL " + request.url), 0);
			}
			return;
		}

		PrepareRequest(request, uri, cookies);
		AddHeaders(request);

		request.SendWebRequest().completed += delegate(AsyncOperation operation)
		{
			Dictionary<string, object> reply;
			HttpStatusCode status;
			if (request.isNetworkError)
			{
				reply = NetworkErrorReply(request.error);
				status = 0;
			}
			else
			{
				KeepCookies(uri, request.GetResponseHeader("Set-Cookie"));
				status = (HttpStatusCode)request.responseCode;
				reply = ParseReply(request.downloadHandler.text, status);
			}
			request.Dispose();
			if (callback != null)
			{
				callback(reply, status);
			}
		};
	}

	private void KeepCookies(Uri uri, string setCookie)
	{
		if (string.IsNullOrEmpty(setCookie))
		{
			return;
		}
		try
		{
			cookies.SetCookies(uri, setCookie);
		}
		catch (CookieException e)
		{
			TFUtils.DebugLog("TFServer: cookie not kept: " + e.Message);
		}
	}

	/// <summary>
	/// The reply's JSON object; a body that is no JSON object becomes {"success": false, "error":
	/// ...}, and a failing status without "success" gets "success": false.
	/// </summary>
	private static Dictionary<string, object> ParseReply(string text, HttpStatusCode status)
	{
		Dictionary<string, object> reply = null;
		if (!string.IsNullOrEmpty(text))
		{
			try
			{
				reply = Json.Deserialize(text) as Dictionary<string, object>;
			}
			catch (Exception)
			{
				reply = null;
			}
		}
		if (reply == null)
		{
			reply = new Dictionary<string, object>();
			reply["success"] = false;
			reply["error"] = "The server's reply (" + (int)status + ") is not a JSON object";
		}
		if ((int)status >= 400 && !reply.ContainsKey("success"))
		{
			reply["success"] = false;
		}
		return reply;
	}

	private static Dictionary<string, object> NetworkErrorReply(string error)
	{
		Dictionary<string, object> reply = new Dictionary<string, object>();
		reply["success"] = false;
		reply["error"] = "Network error: " + error;
		reply[NETWORK_ERROR_KEY] = true;
		return reply;
	}
}
