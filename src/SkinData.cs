using System.Collections.Generic;

/// <summary>
/// One row of the skin table: a skin (an alternate look) of a superstar group, with the look
/// itself (SkinVisual: its name, icon and bundles).
/// </summary>
public class SkinData : ILoadableData
{
	private SkinVisualData mSkinVisual;

	public string SkinID { get; private set; }

	/// <summary>
	/// The table key: the skin ID.
	/// </summary>
	public string ID
	{
		get { return SkinID; }
	}

	/// <summary>
	/// The superstar group (SSGroup) the skin is for.
	/// </summary>
	public string SSGroupID { get; private set; }

	/// <summary>
	/// The ID of the look's bundles.
	/// </summary>
	public string VisualID { get; private set; }

	public string SkinName { get; private set; }

	public string SkinIcon { get; private set; }

	/// <summary>
	/// Where the skin comes in the group's list of looks, lowest first.
	/// </summary>
	public int DisplayOrder { get; private set; }

	/// <summary>
	/// The look; one object per skin, made on first use (the group is looked up then).
	/// </summary>
	public SkinVisualData SkinVisual
	{
		get
		{
			if (mSkinVisual == null)
			{
				SSGroupData group = SSGroupDataManager.Instance.GetData(SSGroupID, true);
				mSkinVisual = new SkinVisualData(group, VisualID, SkinID, SkinName, SkinIcon);
			}
			return mSkinVisual;
		}
	}

	/// <summary>
	/// Reads ID, SSGroupID, VisualID (the ID when empty), SkinName, SkinIcon and DisplayOrder.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		SkinID = TFUtils.LoadString(dict, "ID", string.Empty);
		SSGroupID = TFUtils.LoadString(dict, "SSGroupID", string.Empty);
		VisualID = TFUtils.LoadString(dict, "VisualID", string.Empty);
		if (string.IsNullOrEmpty(VisualID))
		{
			VisualID = SkinID;
		}
		SkinName = TFUtils.LoadString(dict, "SkinName", string.Empty);
		SkinIcon = TFUtils.LoadString(dict, "SkinIcon", string.Empty);
		DisplayOrder = TFUtils.LoadInt(dict, "DisplayOrder", 0);
		mSkinVisual = null;
	}
}
