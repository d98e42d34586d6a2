/*
 * Implements the push tag service with empty methods, so tag calls do nothing.
 */
using UnityEngine;

namespace Cymetec.UrbanAirship
{
    public class AirshipServiceIOS : MonoBehaviour, IAirshipService
    {
		public void SetPushTag (string tagName)
		{
		}
	
		public void RemovePushTag (string tagName)
		{
		}
    }
}
