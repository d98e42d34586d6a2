namespace Cymetec.Platform.MessagePack
{
	/// <summary>
	/// What a nil read for a member means. Only MemberDefault (leave the member at its default) is
	/// used.
	/// </summary>
	public enum NilImplication
	{
		MemberDefault
	}
}
