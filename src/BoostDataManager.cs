public class BoostDataManager
{
}
