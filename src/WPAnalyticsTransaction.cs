using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One game transaction for analytics: why currency or items changed hands (its type and
/// description, e.g. "gacha" / "Premium"), when it started and its ID, plus extra key/value pairs
/// sent with every item change of the transaction. The server can send one along with a reply;
/// IGNORE marks changes that must not be reported.
/// </summary>
public class WPAnalyticsTransaction
{
	/// <summary>
	/// What game type and description fall back to when a transaction has none.
	/// </summary>
	public const string UNKNOWN = "unknown";

	/// <summary>
	/// Pass this where a change must not be reported, e.g. values set while loading the save.
	/// </summary>
	public static readonly WPAnalyticsTransaction IGNORE = new WPAnalyticsTransaction(true);

	/// <summary>
	/// When true no game transaction is sent for this transaction.
	/// </summary>
	public bool ignoreGameTransactions;

	public string mTransactionType;

	public string mTransactionDescription;

	/// <summary>
	/// Server time (Unix seconds) the transaction was made.
	/// </summary>
	public uint mTransactionStartTime;

	public string mTransactionID;

	/// <summary>
	/// Extra pairs sent with each item change of the transaction; may be null.
	/// </summary>
	public Dictionary<string, object> _extra_info;

	/// <summary>
	/// A transaction of unknown type and description, started now.
	/// </summary>
	public WPAnalyticsTransaction()
		: this(UNKNOWN, UNKNOWN, null)
	{
	}

	public WPAnalyticsTransaction(string type, string description)
		: this(type, description, null)
	{
	}

	/// <summary>
	/// A transaction started now with a new ID; extraInfo is kept as given, not copied.
	/// </summary>
	public WPAnalyticsTransaction(string type, string description, Dictionary<string, object> extraInfo)
	{
		mTransactionType = type;
		mTransactionDescription = description;
		_extra_info = extraInfo;
		mTransactionStartTime = TFUtils.ServerTimeUtc.UnixTimestamp();
		mTransactionID = Guid.NewGuid().ToString("N");
	}

	/// <summary>
	/// A transaction as the server sends it: trans_type, trans_desc, transaction_id and
	/// start_time (Unix seconds); every other key becomes an extra pair. Missing fields get the
	/// values of a transaction started now.
	/// </summary>
	public WPAnalyticsTransaction(Dictionary<string, object> dict)
		: this()
	{
		if (dict == null)
		{
			return;
		}
		mTransactionType = TFUtils.LoadString(dict, "trans_type", UNKNOWN);
		mTransactionDescription = TFUtils.LoadString(dict, "trans_desc", UNKNOWN);
		mTransactionID = TFUtils.LoadString(dict, "transaction_id", mTransactionID);
		mTransactionStartTime = TFUtils.LoadUint(dict, "start_time", mTransactionStartTime);

		foreach (KeyValuePair<string, object> pair in dict)
		{
			if (pair.Key == "trans_type" || pair.Key == "trans_desc" || pair.Key == "transaction_id" || pair.Key == "start_time")
			{
				continue;
			}
			if (_extra_info == null)
			{
				_extra_info = new Dictionary<string, object>();
			}
			_extra_info[pair.Key] = pair.Value;
		}
	}

	private WPAnalyticsTransaction(bool ignore)
		: this()
	{
		ignoreGameTransactions = ignore;
	}

	/// <summary>
	/// Sets an empty type or description to "unknown", logging a warning for each when warn is
	/// true, so every report carries both.
	/// </summary>
	public void ValidateTypeAndDescription(bool warn)
	{
		if (string.IsNullOrEmpty(mTransactionType))
		{
			if (warn)
			{
				Debug.LogWarning("WPAnalyticsTransaction " + mTransactionID + " has no type");
			}
			mTransactionType = UNKNOWN;
		}
		if (string.IsNullOrEmpty(mTransactionDescription))
		{
			if (warn)
			{
				Debug.LogWarning("WPAnalyticsTransaction " + mTransactionID + " has no description");
			}
			mTransactionDescription = UNKNOWN;
		}
	}
}
