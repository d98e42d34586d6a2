/*
 * Keeps a callback registered with BackButtonManager for as long as this object is enabled, and
 * raises onBackButton when the manager calls it. Removal on disable is skipped when no manager
 * instance exists.
 */
using UnityEngine;

public class BackButtonEnableDisable : MonoBehaviour
{
	public event System.Action onBackButton;

	void OnEnable()
	{
		RegisterBackButton(true);
	}

	void OnDisable()
	{
		if( Singleton<BackButtonManager>.HasInstance )
		{
			RegisterBackButton(false);
		}
	}

	void RegisterBackButton(bool yes)
	{
		if(yes)
		{
			Singleton<BackButtonManager>.Instance.AddBackCall( OnBackButtonCallback );
		}
		else
		{
			Singleton<BackButtonManager>.Instance.RemoveBackCall( OnBackButtonCallback );
		}
	}

	void OnBackButtonCallback()
	{
		if(onBackButton != null)
		{
			onBackButton();
		}
	}
}
