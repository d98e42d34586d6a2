/*
 * Component that exposes a serializable SidebarLinkButton, so it can be set up on a scene object
 * in the inspector.
 */
using UnityEngine;

public class SidebarLinkButtonScript : MonoBehaviour {

    // ===========================================================
    // Member
    // ===========================================================
    public SidebarLinkButton SidebarLinkBtn;

    // ===========================================================
    // Public
    // ===========================================================
    public void OnClickBtn()
    {
    }
}
