using UnityEngine;

namespace EnhancedScollerDemos.MainMenu
{
	/// <summary>
	/// Loads the specified scene when the button is clicked
	/// </summary>
	public class MainMenu : MonoBehaviour {

	    /// <summary>
	    /// The scene name comes from the button's click setup and must be in the build settings.
	    /// </summary>
	    public void SceneButton_OnClick(string sceneName)
		{
			Application.LoadLevel(sceneName);
		}
	}
}
