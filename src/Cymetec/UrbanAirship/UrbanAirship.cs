/*
 * Provides a lazily created, scene-persistent singleton that forwards push tag calls to an
 * Android-backed service component and turns incoming string messages into C# events. The first
 * Instance access builds a GameObject holding both components and wires the service field, so
 * SetPushTag and RemovePushTag depend on that path having run. HandleDeepLink parses its argument
 * into a Uri before raising OnDeepLinkRequested, and HandlePromoShown raises OnPromoShown.
 * HandleAirshipChannelRegistered passes a non-null channel id on to the platform tracker.
 */
using System;
using UnityEngine;


namespace Cymetec.UrbanAirship
{
    public class UrbanAirship : MonoBehaviour, IAirshipService
    {
        private static UrbanAirship instance;
		/// <summary>
		/// Set only in the Instance getter; a component of this type added any other way keeps it
		/// null.
		/// </summary>
		private IAirshipService service;

        public static UrbanAirship Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("Promo", new Type[] {typeof(UrbanAirship), typeof(AirshipServiceAndroid)});
                    instance = go.GetComponent<UrbanAirship>();
					instance.service = go.GetComponent<AirshipServiceAndroid>();
                    // Keeps the object alive across scene loads so the cached instance stays
                    // valid.
                    DontDestroyOnLoad(go);
                }
				
                return instance;
            }
        }

        public void SetPushTag(string tagName)
        {
			service.SetPushTag(tagName);
        }
        public void RemovePushTag(string tagName)
        {
			service.RemovePushTag(tagName);
        }

        public event Action<Uri> OnDeepLinkRequested;
        public event Action OnPromoShown; 


        public void HandleDeepLink(string args)
        {
            if (OnDeepLinkRequested != null)
            {
                Uri deepLinkUrl = null;
                try
                {
                    deepLinkUrl = new Uri(args);
                }
                catch (Exception e)
                {
                    SPLogger.LogWarning("Failed to parse deep link uri [" + args + "]: " + e);
                }

                // A string that failed to parse was logged above and raises no event.
                if(deepLinkUrl != null)
                    OnDeepLinkRequested(deepLinkUrl);
            }
            else
            {
                SPLogger.Log("Received request for deep link with no listeners: " + args);
            }
        }

        public void HandlePromoShown()
        {
            if (OnPromoShown != null)
            {
                OnPromoShown();
            }
        }
		
        /// <summary>
        /// This function is called from Android.  The parameter is the pushed channelId to track
        /// </summary>
        /// <param name="channelId"></param>
        public void HandleAirshipChannelRegistered(string channelId)
        {
            // unfortunately, on android, the Start() function is already called when this is called
            // so we can't wire up to the tracking events internally
            if (channelId != null)
                CymetecPlatform.Instance.TrackAirshipChannel(channelId);
        }   
    }
}
