/// <summary>
/// Work that is built first and started later: a server operation that runs on Execute.
/// </summary>
public interface IResult
{
	/// <summary>
	/// Starts the work.
	/// </summary>
	void Execute();
}
