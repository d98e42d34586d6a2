using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cymetec
{
	/// <summary>
	/// This is intended for building/running on standalone platforms that are unknown to us.
	/// It will be uploading events, but it won't be tied to a User in any way.
	/// </summary>
	public class AnalyticsServiceDefault : AnalyticsService
	{
		#region AnalyticsService implementation
		protected override void Awake ()
		{
			base.Awake ();
			
			flushPeriodSeconds = 10;	// because there should be clients using this for automation
		}
		
		protected override void CreateBatchRepository ()
		{
			batchRepository = new VolatileMemoryBatchRepository();
		}
		
		protected override IEnumerator PopulateRegistrationProperties (Dictionary<string, object> registrationProperties)
		{
			// check the client generated key
			string clientGeneratedKey = null;
			const string prefKey = "Cymetec.Analytics.Default.ClientGeneratedKey";
			// The key is generated once and read back from PlayerPrefs afterwards, so this install
			// keeps the same id until prefs are cleared.
			if (PlayerPrefs.HasKey(prefKey))
			{
				clientGeneratedKey = PlayerPrefs.GetString(prefKey);
			}
			else
			{
				clientGeneratedKey = Guid.NewGuid().ToString("N"); // no dashes, that'll make parsing clickstream easier
				PlayerPrefs.SetString(prefKey, clientGeneratedKey);
			}
			
			// The editor always reports WINDOWS whatever the host OS, and built players report
			// LINUX.
			if ( Application.isEditor )
			{
				registrationProperties["sys.platform"] = "WINDOWS";
			}
			else
			{
				registrationProperties["sys.platform"] = "LINUX";	// make sure we show up in Aurora
			}
			registrationProperties["sys.client_generated_id"] = clientGeneratedKey;
			
			yield break;
		}
		#endregion
	}
}
