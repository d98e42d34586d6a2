/*
 * Forwards push tag changes to a Java platform singleton through Unity's Android bridge. The
 * singleton is fetched lazily on first use and reused for every later call.
 */
using UnityEngine;

namespace Cymetec.UrbanAirship
{
	public class AirshipServiceAndroid : MonoBehaviour, IAirshipService 
	{
		private AndroidJavaObject cymetecPlatformSingleton;

		private AndroidJavaObject CymetecPlatformSingleton
		{
			get
			{
				if (cymetecPlatformSingleton == null)
				{
					AndroidJavaClass jc = new AndroidJavaClass("com.cymetec.platform.CymetecPlatform");
					// Cached so later calls skip the static getInstance lookup.
					cymetecPlatformSingleton = jc.CallStatic<AndroidJavaObject>("getInstance");
				}
				return cymetecPlatformSingleton;
			}
		}

		public void SetPushTag(string tagName)
		{
			CymetecPlatformSingleton.Call("setPushTag", tagName);
		}

		public void RemovePushTag(string tagName)
		{
			CymetecPlatformSingleton.Call("removePushTag", tagName);
		}

		private void Start()
		{
		}
	}
}
