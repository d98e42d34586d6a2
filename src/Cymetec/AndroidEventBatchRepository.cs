namespace Cymetec
{
	/// <summary>
	/// The Android service's batch store: files in the app's persistent data folder, as on the
	/// desktop.
	/// </summary>
	public class AndroidEventBatchRepository : DesktopEventBatchRepository
	{
	}
}
