/*
 * Gives coroutines a per-frame time budget so that long work can check whether it has used about
 * one target frame of real time and should yield. Update restarts the window each frame, and
 * ShouldYield compares the elapsed time against COROUTINE_YIELD_INTERVAL.
 */
using UnityEngine;

public class LORNETIACoroutineManager : LORNETIASingleton<LORNETIACoroutineManager>
{
    private static float timestamp = -1f;

    public static float COROUTINE_YIELD_INTERVAL => 1f / (float)KFFLODManager.TARGET_FRAME_RATE;

    private void Update()
    {
        BeginFrame();
    }

    public void BeginFrame()
    {
        timestamp = Time.realtimeSinceStartup;
    }

    public bool ShouldYield()
    {
        bool result = false;
        float realtimeSinceStartup = Time.realtimeSinceStartup;
        // A negative timestamp means no window has started yet, so the first call only starts one
        // and returns false.
        if (timestamp >= 0f)
        {
            result = (realtimeSinceStartup - timestamp >= COROUTINE_YIELD_INTERVAL);
            if (result)
            {
                timestamp = realtimeSinceStartup;
            }
        }
        else
        {
            timestamp = realtimeSinceStartup;
        }
        return result;
    }
}
