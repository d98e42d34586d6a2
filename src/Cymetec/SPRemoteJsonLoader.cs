using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Cymetec
{
	/// <summary>
	/// Fetches one JSON text from a URL on its own object and hands it to a callback: true with
	/// the text for a successful reply, false with null when the request failed.
	/// </summary>
	public class SPRemoteJsonLoader : MonoBehaviour
	{
		public void LoadRemoteJson(string url, Action<bool, string> callback)
		{
			StartCoroutine(Load(url, callback));
		}

		private IEnumerator Load(string url, Action<bool, string> callback)
		{
			UnityWebRequest request = UnityWebRequest.Get(url);
			yield return request.SendWebRequest();

			bool ok = !request.isNetworkError && !request.isHttpError;
			string text = ok && request.downloadHandler != null ? request.downloadHandler.text : null;
			if (!ok)
			{
				SPLogger.LogWarning("SPRemoteJsonLoader: " + url + " failed: " + request.error);
			}
			request.Dispose();
			if (callback != null)
			{
				callback(ok && text != null, text);
			}
		}
	}
}
