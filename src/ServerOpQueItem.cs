/// <summary>
/// One queued server operation, and whether the screen is blocked while it runs.
/// </summary>
public class ServerOpQueItem
{
	public TFServerOp op;
	public bool block;

	public ServerOpQueItem(TFServerOp op, bool block = false)
	{
		this.op = op;
		this.block = block;
	}
}
