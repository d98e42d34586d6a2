using System.Collections.Generic;
using UnityEngine;

namespace Cymetec
{
	/// <summary>
	/// The player profile and events kept for the experiments (A/B test and marketing) service.
	/// No experiments backend is linked into this build, so the attributes are kept in memory and
	/// the events are counted; a content update hands them to no one and starts the count again.
	/// </summary>
	public class ExperimentsService
	{
		private readonly Dictionary<string, object> m_UserAttributes = new Dictionary<string, object>();

		private int m_PendingEvents;

		/// <summary>
		/// Records a marketing event with its parameters for the next content update.
		/// </summary>
		public void TrackCustomEvent(string name, Dictionary<string, object> parameters)
		{
			m_PendingEvents++;
		}

		/// <summary>
		/// Sets a profile attribute, replacing its earlier value.
		/// </summary>
		public void SetUserAttribute(string name, object value)
		{
			if (name != null)
			{
				m_UserAttributes[name] = value;
			}
		}

		/// <summary>
		/// Asks for the experiment variables that follow from the profile as it stands.
		/// </summary>
		public void ForceContentUpdate()
		{
			Debug.Log("ExperimentsService: no experiments backend; " + m_UserAttributes.Count + " attributes and " + m_PendingEvents + " events stay local");
			m_PendingEvents = 0;
		}
	}
}
