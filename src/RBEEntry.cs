/// <summary>
/// Holds one leaderboard row: a player's name, rank and score, plus their alliance's name, symbol,
/// size and level.
/// </summary>
public class RBEEntry
{
	public string UserName;
	public int Rank;
	public int Score;
	public string AllianceName;
    public string AllianceID;
    public string AllianceSymbol;
    public int AllianceMembers;
    public int AllianceLevel;
    public int AllianceMaxCount;
    
    public RBEEntry()
    {
    }
}
