/// <summary>
/// The names that stand for one side of an AI-versus-AI run in its team records.
/// </summary>
public class PlayerNames
{
}
