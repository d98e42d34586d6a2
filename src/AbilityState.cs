public class AbilityState
{
}
