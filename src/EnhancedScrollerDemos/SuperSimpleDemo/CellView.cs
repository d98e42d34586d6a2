/*
 * Cell view that copies a data item's text into its text field whenever data is set.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

namespace EnhancedScrollerDemos.SuperSimpleDemo
{
    public class CellView : EnhancedScrollerCellView
    {
        public Text someTextText;

        public void SetData(Data data)
        {
            someTextText.text = data.someText;
        }
    }
}
