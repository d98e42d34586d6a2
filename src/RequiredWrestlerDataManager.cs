/// <summary>
/// Tells which wrestlers' character bundles must stay loaded when a match ends: those the front
/// end shows at once, the player's current wrestler and the player's line-up.
/// </summary>
public class RequiredWrestlerDataManager
{
	private static RequiredWrestlerDataManager _instance;

	public static RequiredWrestlerDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new RequiredWrestlerDataManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Whether a wrestler of this row (or another row of its group, sharing its bundle) is the
	/// player's current wrestler or in the player's line-up.
	/// </summary>
	public bool IsRequiredWrestler(WrestlerData form)
	{
		if (form == null || !Singleton<PlayerInfoScript>.HasInstance)
		{
			return false;
		}
		PlayerInfoScript info = Singleton<PlayerInfoScript>.Instance;
		if (IsSameGroup(info.SaveData.ResourcesData.GetCurrentWrestler(), form))
		{
			return true;
		}
		foreach (WrestlerItem wrestler in info.StateData.PlayerWrestlers)
		{
			if (wrestler != null && wrestler.IsPlayerOwned && IsSameGroup(wrestler, form))
			{
				return true;
			}
		}
		return false;
	}

	private static bool IsSameGroup(WrestlerItem wrestler, WrestlerData form)
	{
		return wrestler != null && wrestler.Form != null && wrestler.Form.GroupID == form.GroupID;
	}
}
