/*
 * Links a scroller cell to its entry. SetData stores the ScrollerDataBase and, when the entry has
 * a populate callback, calls it with the view, the entry and the view's GameObject to fill in the
 * cell.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;

//--------------------------------
// Base Script for TileCellView
// view in scroller
//--------------------------------
public class ScrollerTileCellView : EnhancedScrollerCellView 
{
    public ScrollerDataBase data;

    public void SetData(ScrollerDataBase _data)
    {
        data = _data;
        if (data.DataPopulateCallback != null)
        {
            data.DataPopulateCallback(this, data, gameObject);
        }
    }
}

public class ScrollerDataBase
{
    public delegate void DataPopulateDelegate(EnhancedScrollerCellView cellview, ScrollerDataBase data,  GameObject go);

    public DataPopulateDelegate DataPopulateCallback;
}
