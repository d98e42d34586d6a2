using System.IO;

/// <summary>
/// The cash contracts (db_CashContract.json), by contract ID as the server names them.
/// </summary>
public class CashContractDataManager : DataManager<CashContractData>
{
	private static CashContractDataManager _instance;

	public CashContractDataManager(string path)
	{
		FilePath = path;
	}

	public static CashContractDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				string bluePrintPath = Path.Combine("Blueprints", "db_CashContract.json");
				_instance = new CashContractDataManager(bluePrintPath);
			}
			return _instance;
		}
	}
}
