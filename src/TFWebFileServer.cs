using System;
using System.IO;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Fetches and deletes files on the game's server (the save file above all) over HTTP; each
/// request's outcome reaches its handler as a TFWebFileResponse once the frame loop sees it done.
/// A cached GET keeps the file and its ETag under persistentDataPath and asks with If-None-Match;
/// when the server answers 304 (not modified) the handler gets the kept copy as a 200.
/// </summary>
public class TFWebFileServer
{
	public delegate void FileCallbackHandler(TFWebFileResponse response);

	protected CookieContainer cookies;

	public TFWebFileServer(CookieContainer cookies)
	{
		this.cookies = cookies ?? new CookieContainer();
	}

	/// <summary>
	/// Names the cached copy and its ETag file (per player, say); empty until set.
	/// </summary>
	protected virtual string CacheName
	{
		get { return "webfile"; }
	}

	public void GetFile(string url, FileCallbackHandler callback, bool cached)
	{
		UnityWebRequest request = UnityWebRequest.Get(url);
		if (cached && File.Exists(ETagPath) && File.Exists(CachePath))
		{
			request.SetRequestHeader("If-None-Match", File.ReadAllText(ETagPath));
		}
		Send(request, callback, cached);
	}

	public void DeleteFile(string url, FileCallbackHandler callback)
	{
		UnityWebRequest request = UnityWebRequest.Delete(url);
		request.downloadHandler = new DownloadHandlerBuffer();
		Send(request, callback, false);
	}

	/// <summary>
	/// Forgets the kept copy and its ETag, so the next cached GET asks for the whole file.
	/// </summary>
	public void DeleteETagFile()
	{
		if (File.Exists(ETagPath))
		{
			File.Delete(ETagPath);
		}
		if (File.Exists(CachePath))
		{
			File.Delete(CachePath);
		}
	}

	/// <summary>
	/// Headers every request of this server carries.
	/// </summary>
	protected virtual void AddHeaders(UnityWebRequest request)
	{
	}

	private string ETagPath
	{
		get { return Path.Combine(Application.persistentDataPath, CacheName + ".etag"); }
	}

	private string CachePath
	{
		get { return Path.Combine(Application.persistentDataPath, CacheName + ".cache"); }
	}

	private void Send(UnityWebRequest request, FileCallbackHandler callback, bool cached)
	{
		string url = request.url;
		Uri uri;
		if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
		{
			TFUtils.ErrorLog("TFWebFileServer: not a URL: '" + url + "'");
			if (callback != null)
			{
				callback(new TFWebFileResponse(url, 0, null, true));
			}
			return;
		}

		TFServer.PrepareRequest(request, uri, cookies);
		AddHeaders(request);

		request.SendWebRequest().completed += delegate(AsyncOperation operation)
		{
			TFWebFileResponse response;
			if (request.isNetworkError)
			{
				response = new TFWebFileResponse(url, 0, request.error, true);
			}
			else
			{
				string setCookie = request.GetResponseHeader("Set-Cookie");
				if (!string.IsNullOrEmpty(setCookie))
				{
					cookies.SetCookies(uri, setCookie);
				}
				response = Received(url, (HttpStatusCode)request.responseCode, request.downloadHandler == null ? null : request.downloadHandler.text,
					request.GetResponseHeader("ETag"), cached);
			}
			request.Dispose();
			if (callback != null)
			{
				callback(response);
			}
		};
	}

	private TFWebFileResponse Received(string url, HttpStatusCode status, string data, string etag, bool cached)
	{
		if (cached && status == HttpStatusCode.NotModified && File.Exists(CachePath))
		{
			return new TFWebFileResponse(url, HttpStatusCode.OK, File.ReadAllText(CachePath), false);
		}
		if (cached && status == HttpStatusCode.OK)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(CachePath, data ?? string.Empty);
			if (string.IsNullOrEmpty(etag))
			{
				if (File.Exists(ETagPath))
				{
					File.Delete(ETagPath);
				}
			}
			else
			{
				File.WriteAllText(ETagPath, etag);
			}
		}
		return new TFWebFileResponse(url, status, data, false);
	}
}
