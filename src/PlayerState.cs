public class PlayerState
{
}
