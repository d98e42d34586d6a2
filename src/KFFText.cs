/// <summary>
/// The earlier name of LORNETIAText, still on some views: a text that localizes itself and shrinks
/// to fit, exactly as LORNETIAText does.
/// </summary>
public class KFFText : LORNETIAText
{
}
