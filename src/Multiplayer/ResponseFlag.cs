namespace Multiplayer
{
	/// <summary>
	/// How a server operation ended: not yet, with a reply that carried success, with a reply that
	/// refused it, or with no reply at all (the network or the server was unreachable).
	/// </summary>
	public enum ResponseFlag
	{
		None,
		Success,
		Error,
		NetworkError
	}
}
