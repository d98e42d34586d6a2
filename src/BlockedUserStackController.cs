/*
 * A stack screen that releases the InputLock before running the base push routine.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class BlockedUserStackController : StackBaseController
{
    public override void Setup()
    {
    }

    public override IEnumerator PushRoutine( UIScreen.ScreenInfo info )
    {
        InputLock.Unlock();
        return base.PushRoutine(info);
    }
}
