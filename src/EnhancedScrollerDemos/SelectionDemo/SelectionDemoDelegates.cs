using UnityEngine;

namespace EnhancedScrollerDemos.SelectionDemo
{
    /// <summary>
    /// This delegate is called when a cell is selected
    /// </summary>
    /// <param name="val">True if the cell is selected, false if deselected</param>
    public delegate void SelectedChangedDelegate(bool val);

    /// <summary>
    /// This delegate is called when the scroller needs for a cell to be selected
    /// </summary>
    /// <param name="cellView"></param>
    public delegate void SelectedDelegate(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView cellView);
}
