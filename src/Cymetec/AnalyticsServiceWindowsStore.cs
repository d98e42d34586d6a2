using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cymetec
{
	/// <summary>
	/// This is intended for building/running on Windows 8.1 UWA
	/// </summary>
	public class AnalyticsServiceWindowsStore : AnalyticsService
	{
		#region AnalyticsService implementation
		protected override void Awake ()
		{
			// base.Awake runs first so the 10-second flush period set below is the one kept.
			base.Awake ();
			
			flushPeriodSeconds = 10;	// because there should be clients using this for automation
		}
		
		protected override void CreateBatchRepository ()
		{
			batchRepository = new VolatileMemoryBatchRepository();
		}
		
		protected override IEnumerator PopulateRegistrationProperties (Dictionary<string,object> registrationProperties)
		{
			// check the client generated key
			string clientGeneratedKey = null;
			const string prefKey = "Cymetec.Analytics.Wsa.ClientGeneratedKey";
			// Created on first run as 32 hex digits with no dashes and reused afterwards from this
			// platform's own pref key.
			if (PlayerPrefs.HasKey(prefKey))
			{
				clientGeneratedKey = PlayerPrefs.GetString(prefKey);
			}
			else
			{
				clientGeneratedKey = Guid.NewGuid().ToString("N"); // no dashes, that'll make parsing clickstream easier
				PlayerPrefs.SetString(prefKey, clientGeneratedKey);
			}
			
			registrationProperties["sys.platform"] = "WINDOWS_STORE";
			registrationProperties["sys.client_generated_id"] = clientGeneratedKey;
			
			yield break;
		}
		#endregion
	}
}
