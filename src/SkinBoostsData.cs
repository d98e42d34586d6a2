using System.Collections.Generic;

/// <summary>
/// One row of the skin boost table: the boost (BoostID, a boost table row) that the wrestlers of a
/// skin boost group (BoostGroupID, see SSGroupData.SkinBoostGroupID) get once they own SkinCount
/// skins, their own look counting as one.
/// </summary>
public class SkinBoostsData : ILoadableData
{
	public string ID { get; private set; }

	public string BoostGroupID { get; private set; }

	public int SkinCount { get; private set; }

	public string BoostID { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		BoostGroupID = TFUtils.LoadString(dict, "BoostGroupID", string.Empty);
		SkinCount = TFUtils.LoadInt(dict, "SkinCount", 0);
		BoostID = TFUtils.LoadString(dict, "BoostID", string.Empty);
	}
}
