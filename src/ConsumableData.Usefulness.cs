using System.Collections.Generic;

/// <summary>
/// The consumable's currency (the inventory count of it) and ability (what using it does), and
/// whether using it makes sense in a match.
/// </summary>
public partial class ConsumableData : ILoadableData
{
	/// <summary>
	/// Reads a row of db_Consumable.json: ID (that of its currency and of its ability), Name and
	/// Description.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		id = TFUtils.LoadString(dict, "ID", null);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
		description = TFUtils.LoadString(dict, "Description", string.Empty);
	}

	/// <summary>
	/// Why a consumable would do nothing; USEFUL when it can be used.
	/// </summary>
	public enum UsefulReason
	{
		USEFUL,
		/// <summary>PVP matches set up no consumables.</summary>
		PVP,
		/// <summary>The consumable has no ability row to fire.</summary>
		NO_ABILITY
	}

	/// <summary>
	/// The currency row holding the player's stock of this consumable: the currency with the
	/// consumable's ID, or null.
	/// </summary>
	public CurrencyData ConsumableCurrency
	{
		get { return CurrencyDataManager.Instance.GetData(id, true); }
	}

	/// <summary>
	/// The ability the consumable fires in battle: the ability row with the consumable's ID, or
	/// null.
	/// </summary>
	public AbilityData ConsumableAbility
	{
		get { return AbilityDataManager.Instance.GetData(id, true); }
	}

	/// <summary>
	/// Whether the consumable is useful in the current game state.
	/// </summary>
	public bool IsUseful()
	{
		UsefulReason reason;
		return IsUseful(Singleton<PlayerInfoScript>.Instance.StateData, out reason);
	}

	/// <summary>
	/// The checks every consumable shares, then this one's own: it needs an ability to fire.
	/// </summary>
	public bool IsUseful(GameStateData state, out UsefulReason reason)
	{
		if (!IsUsefulUniversal(state, out reason))
		{
			return false;
		}
		if (ConsumableAbility == null)
		{
			reason = UsefulReason.NO_ABILITY;
			return false;
		}
		reason = UsefulReason.USEFUL;
		return true;
	}

	/// <summary>
	/// The checks that hold for every consumable alike: none is useful in PVP. A null state
	/// counts as useful.
	/// </summary>
	public bool IsUsefulUniversal(GameStateData state, out UsefulReason reason)
	{
		if (state != null && state.IsPVP)
		{
			reason = UsefulReason.PVP;
			return false;
		}
		reason = UsefulReason.USEFUL;
		return true;
	}

	/// <summary>
	/// The title of the "cannot use" popup, naming the consumable.
	/// </summary>
	public string GetUselessTitleLocStr()
	{
		CurrencyData currency = ConsumableCurrency;
		string itemName = (currency != null) ? currency.CurrencyName : Name;
		return LORNETIALocalization.Get("!!CONSUMABLE_USELESS_TITLE").Replace("<item_name>", itemName);
	}

	/// <summary>
	/// The localized explanation of a reason (key !!CONSUMABLE_USELESS_ plus the reason name);
	/// empty for USEFUL.
	/// </summary>
	public static string GetUsefulReasonLocString(UsefulReason reason)
	{
		if (reason == UsefulReason.USEFUL)
		{
			return string.Empty;
		}
		return LORNETIALocalization.Get("!!CONSUMABLE_USELESS_" + reason.ToString());
	}
}
