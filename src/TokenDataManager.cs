/*
 * Lazily creates one shared token table manager on the first read of Instance. The constructor
 * only stores the file path it is given.
 */
using System.IO;

/// <summary>
/// The evolution token table, Blueprints/db_Token.json.
/// </summary>
public class TokenDataManager : DataManager<TokenData>
{
	private static TokenDataManager _instance;

	public static TokenDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TokenDataManager(Path.Combine("Blueprints", "db_Token.json"));
			}
			return _instance;
		}
	}

	public TokenDataManager(string path)
	{
		FilePath = path;
	}
}
