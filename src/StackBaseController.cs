/*
 * Base for screens that come with a single bottom menu. Push reads the MenuType and shows that
 * menu by name; pop hides the same menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class StackBaseController : UIScreen
{
  protected MenuType type;

  public override IEnumerator PushRoutine(ScreenInfo info)
  {
	type = info.Get<MenuType>("MenuType");
	Singleton<BottomMenuController>.Instance.ShowSingleMenu(type.ToString(), false);
    return base.PushRoutine(info);
  }

  public override IEnumerator PopRoutine()
  {
    // Checked first so popping does not reach for the bottom menu when no instance of it exists.
    if (Singleton<BottomMenuController>.HasInstance)
    {
      Singleton<BottomMenuController>.Instance.HideMenu(type.ToString());
    }
    return base.PopRoutine();
  }
}
