/*
 * Declares a UI screen type that adds only a constant prefab name.
 */
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

public class FactionItemPopupController : UIScreen
{
	[UnityEngine.Header("Faction Item Popup")]
	public const string prefabName = "";
}
