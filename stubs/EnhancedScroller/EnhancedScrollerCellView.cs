// Stand-in for EnhancedScroller's cell view base: the component on each cell prefab; the scroller sets
// which data and cell index the view shows and recycles views by cellIdentifier.
using System;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public string cellIdentifier;
        [NonSerialized] public int cellIndex;
        [NonSerialized] public int dataIndex;
        [NonSerialized] internal EnhancedScrollerCellView prefab;
    }
}
