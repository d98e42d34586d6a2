using UnityEngine;

namespace EnhancedScrollerDemos.MainMenu
{
	/// <summary>
	/// This button can be clicked on from a demo to return to the main menu
	/// </summary>
	public class ReturnToMainMenu : MonoBehaviour 
	{
	    /// <summary>
	    /// Needs a scene named MainMenu in the build settings.
	    /// </summary>
	    public void ReturnToMainMenuButton_OnClick()
		{
			// load the main menu
			Application.LoadLevel("MainMenu");
		}
	}
}
