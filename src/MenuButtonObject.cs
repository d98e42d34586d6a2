/*
 * Pairs a menu type with its UI button and reports whether that button's object is active in the
 * scene hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonObject : MonoBehaviour 
{
	public MenuType Type;
	public Button ButtonObject = null;

	public bool IsObjectActive()
	{
		return ButtonObject.gameObject != null && ButtonObject.gameObject.activeInHierarchy == true;
	}
}
