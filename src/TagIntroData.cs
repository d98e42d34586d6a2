using System.Collections.Generic;

/// <summary>
/// One tag-team entrance row: the TagIntros prefab whose animation package plays it, and the
/// wrestler groups it is reserved for. Non-exclusive rows are picked at random for any pair.
/// </summary>
public class TagIntroData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Name of the prefab under TagIntros/; "Default" stands for no tag intro.
	/// </summary>
	public string PrefabFileName { get; private set; }

	/// <summary>
	/// True when the intro belongs only to the groups named below and is never picked at random.
	/// </summary>
	public bool Exclusive { get; private set; }

	/// <summary>
	/// True when the exclusive intro is for one wrestler (WrestlerA_GroupID) in either slot.
	/// </summary>
	public bool Single { get; private set; }

	/// <summary>
	/// The group of the first wrestler of the pair; empty when any wrestler fits.
	/// </summary>
	public string WrestlerA_GroupID { get; private set; }

	/// <summary>
	/// The group of the second wrestler of the pair; empty when any wrestler fits.
	/// </summary>
	public string WrestlerB_GroupID { get; private set; }

	/// <summary>
	/// The team name shown on the intro name plates of an exclusive pair (read as a localization
	/// key and looked up); empty for none.
	/// </summary>
	public string SpecialName { get; private set; }

	/// <summary>
	/// Prop prefab under Environment/Arena/ shown with the intro; empty for none.
	/// </summary>
	public string IntroProp { get; private set; }

	/// <summary>
	/// Animator controller under Animators/Rosters/ for the prop; empty for none.
	/// </summary>
	public string IntroPropAnimator { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		PrefabFileName = TFUtils.LoadString(dict, "PrefabFileName", string.Empty);
		Exclusive = TFUtils.LoadBool(dict, "Exclusive", false);
		Single = TFUtils.LoadBool(dict, "Single", false);
		WrestlerA_GroupID = TFUtils.LoadString(dict, "WrestlerA_GroupID", string.Empty);
		WrestlerB_GroupID = TFUtils.LoadString(dict, "WrestlerB_GroupID", string.Empty);
		SpecialName = TFUtils.LoadLocalizedString(dict, "SpecialName", string.Empty);
		IntroProp = TFUtils.LoadString(dict, "IntroProp", string.Empty);
		IntroPropAnimator = TFUtils.LoadString(dict, "IntroPropAnimator", string.Empty);
	}
}
