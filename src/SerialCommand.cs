namespace Commands
{
	/// <summary>
	/// Runs any commands one after another, each starting when the one before it has completed.
	/// </summary>
	public class SerialCommand : GenericSerialCommand<Command>
	{
		public SerialCommand(params Command[] commands) : base(0f, commands)
		{
		}
	}
}
