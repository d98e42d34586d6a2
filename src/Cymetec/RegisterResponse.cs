using Cymetec.Platform.MessagePack;

namespace Cymetec
{
	/// <summary>
	/// The registrar's reply to a successful registration: the device token that later event
	/// batches carry.
	/// </summary>
	public class RegisterResponse : Response
	{
		[MessagePackMember(0)]
		public string DeviceToken { get; set; }
	}
}
