using System.Collections.Generic;

/// <summary>
/// One row of the evolution table, for one evolution parameter (the row ID, which wrestler rows
/// name in EvoParameter): the main and secondary tokens an evolution takes. Each cell lists
/// "tokenID:amount" entries separated by ';' (an entry without an amount needs one token).
/// </summary>
public class EvoTableData : ILoadableData
{
	public string ID { get; private set; }

	public EvoRequiredTokenInfo.TokenAmount[] MainToken { get; private set; }

	public EvoRequiredTokenInfo.TokenAmount[] SecondaryToken { get; private set; }

	/// <summary>
	/// Reads "ID", "MainToken" and "SecondaryToken".
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		MainToken = ParseTokens(TFUtils.LoadString(dict, "MainToken", string.Empty));
		SecondaryToken = ParseTokens(TFUtils.LoadString(dict, "SecondaryToken", string.Empty));
	}

	private static EvoRequiredTokenInfo.TokenAmount[] ParseTokens(string cell)
	{
		List<EvoRequiredTokenInfo.TokenAmount> tokens = new List<EvoRequiredTokenInfo.TokenAmount>();
		foreach (string entry in cell.Split(';'))
		{
			string[] parts = entry.Trim().Split(':');
			string tokenID = parts[0].Trim();
			if (tokenID.Length == 0)
			{
				continue;
			}
			int amount = 1;
			if (parts.Length > 1 && !int.TryParse(parts[1].Trim(), out amount))
			{
				amount = 1;
			}
			tokens.Add(new EvoRequiredTokenInfo.TokenAmount(tokenID, amount));
		}
		return tokens.ToArray();
	}
}
