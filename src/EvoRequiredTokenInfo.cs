using System.Collections.Generic;

/// <summary>
/// The tokens a wrestler needs to evolve, as the evolution table gives them for one evolution
/// parameter: the main tokens and the secondary tokens, each a token ID and an amount.
/// </summary>
public class EvoRequiredTokenInfo
{
	/// <summary>
	/// One required token: its row ID and how many are needed.
	/// </summary>
	public class TokenAmount
	{
		public string TokenID;

		public int Amount;

		public TokenAmount(string tokenID, int amount)
		{
			TokenID = tokenID;
			Amount = amount;
		}
	}

	public TokenAmount[] MainToken = new TokenAmount[0];

	public TokenAmount[] SecondaryToken = new TokenAmount[0];

	/// <summary>
	/// Every required token that exists in the token table, main and secondary together, each
	/// once, ordered by rarity and then by ID.
	/// </summary>
	public IEnumerable<TokenData> GetCombinedSortedTokens()
	{
		List<TokenData> tokens = new List<TokenData>();
		foreach (string id in GetRequiredTokenAmounts().Keys)
		{
			TokenData token = TokenDataManager.Instance.GetData(id, true);
			if (token != null)
			{
				tokens.Add(token);
			}
		}
		tokens.Sort(delegate(TokenData a, TokenData b)
		{
			int byRarity = a.Rarity.CompareTo(b.Rarity);
			return byRarity != 0 ? byRarity : string.CompareOrdinal(a.ID, b.ID);
		});
		return tokens;
	}

	/// <summary>
	/// How many of each token are needed, by token ID; a token listed more than once (or as both
	/// main and secondary) counts with the amounts added up.
	/// </summary>
	public Dictionary<string, int> GetRequiredTokenAmounts()
	{
		Dictionary<string, int> amounts = new Dictionary<string, int>();
		AddAmounts(amounts, MainToken);
		AddAmounts(amounts, SecondaryToken);
		return amounts;
	}

	private static void AddAmounts(Dictionary<string, int> amounts, TokenAmount[] list)
	{
		if (list == null)
		{
			return;
		}
		foreach (TokenAmount entry in list)
		{
			if (entry == null || string.IsNullOrEmpty(entry.TokenID))
			{
				continue;
			}
			int have;
			amounts.TryGetValue(entry.TokenID, out have);
			amounts[entry.TokenID] = have + entry.Amount;
		}
	}
}
