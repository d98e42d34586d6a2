using System.Collections.Generic;

/// <summary>
/// One gacha the server has running now, as GET_GACHA_DETAILS reported it. Its ID is the gacha
/// event row's ID.
/// </summary>
public class GachaDetailInfo
{
	public string ID { get; private set; }

	/// <summary>
	/// Reads one entry of the reply: {"id": gacha event ID}.
	/// </summary>
	public GachaDetailInfo(Dictionary<string, object> dict)
	{
		ID = dict == null ? string.Empty : TFUtils.LoadString(dict, "id", string.Empty);
	}
}
