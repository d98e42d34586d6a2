/// <summary>
/// A plain pair holding one string key and its string value.
/// </summary>
public class LORNETIADictionaryEntry
{
    public string key;

    public string value;
}
