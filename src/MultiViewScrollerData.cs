/*
 * Base type for items shown by MultiViewScrollerController, each naming the prefab that displays
 * and measures it.
 */
using EnhancedUI.EnhancedScroller;

public abstract class MultiViewScrollerData : ScrollerDataBase
{
    public abstract string GetPrefabName();
}
