/*
 * A UIScreen whose Setup does nothing and whose push runs the base push routine unchanged.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

public class BaseUIScreen : UIScreen
{

    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        return base.PushRoutine(info);
    }
}
