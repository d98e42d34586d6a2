/*
 * Sorts LimitedTimeEventItem values by running comparison steps in turn. The first step that tells
 * two items apart decides the order, and that step's result may be reversed. The list holds one
 * reversed priority step, so items sort by ascending GetPriority.
 */
using System.Collections.Generic;
using System;


public class EventItemComparer : IComparer<LimitedTimeEventItem>
{
    private class SortFunction
    {
        public delegate int CompareFunction(LimitedTimeEventItem a, LimitedTimeEventItem b);

        public CompareFunction Function;
        public bool Reversed;

        public SortFunction(CompareFunction func, bool reversed)
        {
            Function = func;
            Reversed = reversed;
        }
    }

    List<SortFunction> mSortFunctions = new List<SortFunction>();

    public EventItemComparer()
    {
        mSortFunctions.Add(new SortFunction(Priority, true));    
    }

    public int Compare(LimitedTimeEventItem a, LimitedTimeEventItem b)
    {
        foreach (SortFunction fn in mSortFunctions)
        {
            int result = fn.Function(a, b);
            if (result != 0)
            {
                // Priority(a with 1, b with 3) returns 3.CompareTo(1), which is positive; the
                // reversal makes it negative, so priority 1 sorts first.
                return fn.Reversed ? -1 * result : result;
            }
        }
        return 0;
    }

    int Priority(LimitedTimeEventItem a, LimitedTimeEventItem b)
    {
        return b.GetPriority().CompareTo(a.GetPriority());
    }
   
}
