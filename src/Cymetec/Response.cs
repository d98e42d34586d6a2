namespace Cymetec
{
	/// <summary>
	/// The registrar's reply body. An error reply is decoded into this only to check it can be
	/// read; none of its fields are used.
	/// </summary>
	public class Response
	{
	}
}
