namespace Cymetec.UrbanAirship
{
	/// <summary>
	/// Per-device push tag operations. Each call adds or removes one tag name.
	/// </summary>
	public interface IAirshipService
	{

		/// <summary>
		/// Adds a single tag to a device.
		/// </summary>
		/// <param name="tagName">Tag name.</param>
		void SetPushTag(string tagName);

		/// <summary>
		/// Removes a single tag from a device.
		/// </summary>
		/// <param name="tagName">Tag name.</param>
		void RemovePushTag(string tagName);

	}
}
