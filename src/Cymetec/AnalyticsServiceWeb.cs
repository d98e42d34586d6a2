/*
 * Web variant of the analytics service: it flushes every 10 seconds, keeps batches in volatile
 * memory, and registers with a platform tag plus a client-generated id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cymetec
{
	public class AnalyticsServiceWeb : AnalyticsService
	{
		#region AnalyticsService implementation
		protected override void Awake ()
		{
			base.Awake ();
			
			flushPeriodSeconds = 10;
		}
		
		protected override void CreateBatchRepository ()
		{
			batchRepository = new VolatileMemoryBatchRepository();
		}
		
		protected override IEnumerator PopulateRegistrationProperties (Dictionary<string,object> registrationProperties)
		{
			string clientGeneratedKey = null;
			const string prefKey = "Cymetec.Analytics.Web.ClientGeneratedKey";
			
			// The id is generated once and stored in PlayerPrefs, so later registrations reuse it
			// while that preference survives.
			if (PlayerPrefs.HasKey(prefKey))
			{
				clientGeneratedKey = PlayerPrefs.GetString(prefKey);
			}
			else
			{
				clientGeneratedKey = Guid.NewGuid().ToString("N"); // no dashes, that'll make parsing clickstream easier
				PlayerPrefs.SetString(prefKey, clientGeneratedKey);
			}
			
			registrationProperties["sys.platform"] = "web";
			registrationProperties["sys.client_generated_id"] = clientGeneratedKey;
			
			yield break;
		}
		#endregion
	}
}
