using System.Collections.Generic;
using Multiplayer;

/// <summary>
/// The gacha requests to the server: which gachas run now (GET_GACHA_DETAILS, kept in
/// GachaInfo) and opening packs (OPEN_GACHA). The last opening's request (GachaEvent, UseToken,
/// Amount) is kept with what it won (RewardEntries) and its analytics transaction, both filled
/// by the reply's handlers before the caller's callback runs.
/// </summary>
/// <remarks>
/// OPEN_GACHA posts {"gacha_id", "use_token", "count", "free_count"} and holds the screen until
/// its reply; GET_GACHA_DETAILS posts nothing and runs in the background.
/// </remarks>
public class GachaManager : Singleton<GachaManager>
{
	/// <summary>
	/// The gachas the server reported running, or null before the first GET_GACHA_DETAILS.
	/// </summary>
	public List<GachaDetailInfo> GachaInfo;

	/// <summary>
	/// What the last opening won; empty until its reply came.
	/// </summary>
	public List<RewardEntry> RewardEntries = new List<RewardEntry>();

	public WPAnalyticsTransaction LastAnalyticsTransaction;

	/// <summary>
	/// The gacha of the last opening.
	/// </summary>
	public GachaEventStatus GachaEvent { get; private set; }

	/// <summary>
	/// Whether the last opening was paid with the gacha's tokens rather than the alternate
	/// currency.
	/// </summary>
	public bool UseToken { get; private set; }

	/// <summary>
	/// Packs the last opening opened, the free ones included.
	/// </summary>
	public int Amount { get; private set; }

	/// <summary>
	/// Opens count packs of gachaEvent (and freeCount more given free); callback runs once the
	/// reply was handled.
	/// </summary>
	public void OpenGacha(GachaEventStatus gachaEvent, bool useToken, int count, int freeCount, MessageCallback callback)
	{
		GachaEvent = gachaEvent;
		UseToken = useToken;
		Amount = count + freeCount;
		RewardEntries = new List<RewardEntry>();
		LastAnalyticsTransaction = null;

		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["gacha_id"] = gachaEvent != null && gachaEvent.Event != null ? gachaEvent.Event.ID : string.Empty;
		parameters["use_token"] = useToken;
		parameters["count"] = count;
		parameters["free_count"] = freeCount;
		TFServerOp op = new TFServerOp(Singleton<SessionManager>.Instance.theSession, ICUrls.OPEN_GACHA, parameters, callback);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.OPEN_GACHA, null, op);
		op.Execute();
	}

	/// <summary>
	/// Whether the last opening won anything.
	/// </summary>
	public bool HasRewards()
	{
		return RewardEntries != null && RewardEntries.Count > 0;
	}

	/// <summary>
	/// The running gacha with this ID, or null when the server did not report it (or was not
	/// asked yet).
	/// </summary>
	public GachaDetailInfo Exist(string gachaID)
	{
		if (GachaInfo == null || string.IsNullOrEmpty(gachaID))
		{
			return null;
		}
		return GachaInfo.Find(info => info.ID == gachaID);
	}

	/// <summary>
	/// Asks, in the background, which gachas run now; GachaInfo holds them when callback runs.
	/// </summary>
	public void GetGachaDetails(MessageCallback callback)
	{
		new TFServerOp(Singleton<SessionManager>.Instance.theSession, ICUrls.GET_GACHA_DETAILS, new Dictionary<string, object>(), callback).Execute();
	}
}
