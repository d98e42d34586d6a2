public class BoostData
{
}
