/*
 * Listens for queued screens only between its push and its pop. When a pop is queued while this
 * screen sits second from the top, it shows the bottom menu again at layer depth 0. Back closes
 * this screen, then runs MoreMenuController's back handler.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class MoreMenuStackController : StackBaseController
{
	public AudioClip clickSound;

	public override void Setup() 
	{
		
    }

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
	{
		UIManager.Instance.onScreenQueued += OnScreenQueued;
    	return base.PushRoutine(info);
	}


	public override IEnumerator PopRoutine()
	{
		UIManager.Instance.onScreenQueued -= OnScreenQueued;
       	return base.PopRoutine();
	}

	private	void OnScreenQueued(Type screenType, bool pop)
	{
		// Index 1 of GetTopScreenDelta is compared with this controller; other positions are
		// ignored.
		if(UIManager.Instance.GetTopScreenDelta()[1] == this)
		{
			if(pop)
			{
				MenuBaseScript menu = BottomMenuController.Instance.GetMenuBase(this.type);
				if(menu != null)
				{
					menu.ShowMenuWithLayerDepth(0);
				}
			}
		}
	}

 
	public void OnClickBack()
	{
		CloseScreen();
		Singleton<MoreMenuController>.Instance.OnClickBack();
	}

	public override void Back()
	{
		OnClickBack();
	}
}
