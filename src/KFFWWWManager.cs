/*
 * Tracks every WWW request created through it and abandons any that stall. Update polls the list
 * each frame, drops finished or failed entries, and disposes a request whose progress has not
 * moved for WWW_TIMEOUT seconds. Once the app resumes from a pause while a request is live,
 * OnApplicationPause stamps that request, and Update then holds it to the shorter
 * WWW_TIMEOUT_ON_APPLICATION_PAUSE limit. Callers get a WWWInfo, wait on WaitForWWWCoroutine, and
 * must then check whether www was set to null by a timeout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KFFWWWManager : LORNETIASingleton<KFFWWWManager>
{
	/// <summary>
	/// Bookkeeping for one request; lastActivityTimeSinceResumeApp stays -1 until a resume is seen,
	/// and progress holds the value seen at the previous check.
	/// </summary>
	public class WWWInfo
	{
		public WWW				www;
		public float			startTime;
		public float			lastActivityTime;
		public float			lastActivityTimeSinceResumeApp;
		public float			progress;
	}
	
	private List<WWWInfo>		wwwList		= new List<WWWInfo>();
	
	public const float 			WWW_TIMEOUT  			= 30.0f;
	public const float 			WWW_TIMEOUT_ON_APPLICATION_PAUSE = 5.0f;
	
	public WWWInfo newWWW(string url)
	{
		WWW ret = new WWW(url);
		return RegisterWWW(ret);
	}
	
	public WWWInfo newWWW(string url, WWWForm form)
	{
		WWW ret = new WWW(url, form);
		return RegisterWWW(ret);
	}

	public WWWInfo newWWW(string url, byte[] postData)
	{
		WWW ret = new WWW(url, postData);
		return RegisterWWW(ret);
	}

	public WWWInfo newWWW(string url, byte[] postData, Dictionary<string,string> headers)
	{
		WWW ret = new WWW(url, postData, headers);
		return RegisterWWW(ret);
	}
	
	public WWWInfo LoadFromCacheOrDownload(string url, Hash128 version, uint crc = 0)
	{
		WWW www = WWW.LoadFromCacheOrDownload(url, version, crc);
		return RegisterWWW(www);
	}
	
	public WWWInfo LoadFromCacheOrDownload(string url, int version, uint crc = 0)
	{
		WWW www = WWW.LoadFromCacheOrDownload(url, version, crc);
		return RegisterWWW(www);
	}
	
	/// <summary>
	/// Ends as soon as the request finishes, reports an error, or is disposed and nulled by a stall
	/// timeout, so www may be null afterwards.
	/// </summary>
	public IEnumerator WaitForWWWCoroutine(WWWInfo info)
	{
		while (info != null && info.www != null && !info.www.isDone && info.www.error == null)
		{
			yield return null;
		}
	}
	
	private WWWInfo RegisterWWW(WWW www)
	{
		WWWInfo info = new WWWInfo();
		info.www = www;
		info.startTime = Time.realtimeSinceStartup;
		info.lastActivityTime = Time.realtimeSinceStartup;
		info.lastActivityTimeSinceResumeApp = -1;
		wwwList.Add(info);
		return info;
	}
	
	private void Update()
	{
		// Iterates backwards so RemoveAt does not shift an unvisited entry into the current index.
		for (int i = wwwList.Count - 1; i >= 0; i--)
		{
			WWWInfo info = wwwList[i];
			if (info.www == null || info.www.isDone || info.www.error != null)
			{
				wwwList.RemoveAt(i);
			}
			else
			{
				if (info.lastActivityTimeSinceResumeApp >= 0)
				{
					if (info.progress != info.www.progress)
					{
						info.lastActivityTimeSinceResumeApp = Time.realtimeSinceStartup;
						info.progress = info.www.progress;
					}
					else
					{
						// For example, a request stamped at resume time 100 whose progress never
						// changes is disposed at 105.
						if (Time.realtimeSinceStartup - info.lastActivityTimeSinceResumeApp >= WWW_TIMEOUT_ON_APPLICATION_PAUSE)
						{
							info.www.Dispose();
							info.www = null;
							wwwList.RemoveAt(i);
						}
					}
				}
				else
				{
					if (info.progress != info.www.progress)
					{
						info.lastActivityTime = Time.realtimeSinceStartup;
					}
					else
					{
						// Only a change in progress counts as activity, so a download stuck at 0.4
						// since time 50 is disposed at 80, however long ago it started.
						if (Time.realtimeSinceStartup - info.lastActivityTime >= WWW_TIMEOUT)
						{
							info.www.Dispose();
							info.www = null;
							wwwList.RemoveAt(i);
						}
					}
						
					// Skipped when the entry was just disposed and removed above.
					if (info != null && info.www != null)
					{
						info.progress = info.www.progress;
					}
				}
			}
		}	
	}
	
	private void OnApplicationPause(bool pause)
	{
		// Only a resume (pause == false) does anything; each live request is stamped once, so
		// later resumes do not restamp it.
		if (pause == false)
		{
			for (int i = wwwList.Count - 1; i >= 0; i--)
			{
				WWWInfo info = wwwList[i];
				if (info.www == null || info.www.isDone || info.www.error != null)
				{
					wwwList.RemoveAt(i);
				}
				else
				{
					if (info.lastActivityTimeSinceResumeApp < 0)
					{
						info.lastActivityTimeSinceResumeApp = Time.realtimeSinceStartup;
						info.progress = info.www.progress;
					}
				}
			}
		}
	}
}
