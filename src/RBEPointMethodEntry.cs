/// <summary>
/// Describes one way of earning event points, tagged as primary, bonus or challenge and marked
/// completed or not, with its data looked up by ID each time it is read.
/// </summary>
public enum RBEPointMethodType
{
	Primary,
	Bonus,
	Challenge,
}

public class RBEPointMethodEntry
{
    public int OrderInTotalBonus = 0;

    public string PointMethodID;
    public RBEPointMethodType MethodType;
    public bool Completed;
    public RBEPointMethodEntry(string id, RBEPointMethodType type, bool completed)
    {
        PointMethodID = id;
        MethodType = type;
        Completed = completed;
    }

    public RBEPointMethodData Data
    {
        get
        {
			return RBEPointMethodDataManager.Instance.GetData(PointMethodID, true);
        }
    }
}
