/*
 * Supplies an EnhancedScroller with cells of differing prefabs and sizes, measuring each data
 * item's size along the scroll axis before the scroller lays it out. Sizes come from a hidden
 * layout root that holds one reusable measuring cell per prefab name and a copy of the scroller's
 * layout group. Each result is cached by data object, and a first-in-first-out queue bounds the
 * cache. Reset turns the layout root on around ReloadData so the size callbacks can rebuild
 * layout, then turns it off again.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public class MultiViewScrollerController : ScrollerController
{
    private const int MAX_AUTOLAYOUT_CACHE_SIZE = 1000;
    /// <summary>
    /// CacheSize evicts once the count reaches this value after an insert, so at most 999 sizes
    /// remain between calls.
    /// </summary>
    private static int CACHE_SIZE = MAX_AUTOLAYOUT_CACHE_SIZE;

    private RectTransform autoLayoutRoot;

    /// <summary>
    /// Created on first use, and only while this component's transform exists, as a child of that
    /// transform. It gets the scroller's width and height. It also gets a copy of the first
    /// VerticalLayoutGroup found under the scroller, or else of a HorizontalLayoutGroup, so
    /// measuring cells are laid out by a group of the same kind as real cells.
    /// </summary>
    private RectTransform AutoLayoutRoot
    {
        get
        {
            if (autoLayoutRoot == null && transform)
            {
                GameObject layoutRootGO = new GameObject("Auto Layout Root",
                    typeof(RectTransform));
                layoutRootGO.transform.SetParent(transform, false);

                autoLayoutRoot = layoutRootGO.GetComponent<RectTransform>();
                autoLayoutRoot.SetLocalPositionY(2000f);
                autoLayoutRoot.SetWidth(myScroller.GetComponent<RectTransform>().GetWidth());
                autoLayoutRoot.SetHeight(myScroller.GetComponent<RectTransform>().GetHeight());
                if (myScroller.GetComponentInChildren<VerticalLayoutGroup>())
                {
                    myScroller.gameObject.CopyComponentInChildren<VerticalLayoutGroup>(layoutRootGO);
                }
                else if (myScroller.GetComponentInChildren<HorizontalLayoutGroup>())
                {
                    myScroller.gameObject.CopyComponentInChildren<HorizontalLayoutGroup>(layoutRootGO);
                }
            }
            return autoLayoutRoot;
        }
    }

    /// <summary>
    /// Measured sizes keyed by data object; an entry stays until CacheSize evicts it.
    /// </summary>
    private Dictionary<MultiViewScrollerData, float> autoLayoutSizeCache;
    /// <summary>
    /// Insertion order of the cache keys, used to evict the oldest size first.
    /// </summary>
    private Queue<MultiViewScrollerData> autoLayoutSizeCacheOrder;
    /// <summary>
    /// One measuring cell per prefab name, parented to AutoLayoutRoot and reused for every data
    /// item of that prefab.
    /// </summary>
    private Dictionary<string, ScrollerTileCellView> autoLayoutCellViews;

    /// <summary>
    /// Set by the first Reset that has data, so the scroller's Refresh runs only once.
    /// </summary>
    private bool isInit = false;

    /// <summary>
    /// Sets ScrollPosition to the sum of the cached sizes of every item before the given one; with
    /// sizes 100 and 150 ahead of index 2, the position is 250. If the cell is not in data, IndexOf
    /// gives -1, the loop is skipped and the position is 0.
    /// </summary>
    public override void CenteringCell(ScrollerDataBase _cell)
    {
        int index = Array.IndexOf(data, _cell);
        float pos = 0f;
        for (int i = 0; i < index; i++)
        {
            pos += GetCacheSize(data[i] as MultiViewScrollerData);
        }
        myScroller.ScrollPosition = pos;
    }

    public override void Reset(bool keepPosition)
    {
        if (data != null)
        {
            if (!isInit)
            {
                isInit = true;
                myScroller.Refresh();
            }
            //使用scroller上的layoutgroup会读取scroller的默认大小造成异常
            //复用一个layoutgroup来计算每个tile所需要的size
            AutoLayoutRoot.gameObject.SetActive(true);

            // ReloadData queries this delegate for sizes, and measuring them rebuilds layout under
            // AutoLayoutRoot, so the root stays active until the reload returns.
            myScroller.Delegate = this;
            myScroller.ReloadData(keepPosition);

            // Scrolling stays locked while the tutorial controller reports FTUE as incomplete.
            if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
            {
                myScroller.LockScrollInTutorial();
            }
            AutoLayoutRoot.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// 在layoutRoot上生成cellview，并取值。会以prefab name为cache的key缓存cellView
    /// </summary>
    public ScrollerTileCellView GetAutoLayoutCellView(string prefabName)
    {
        // On a miss a new cell is instantiated under AutoLayoutRoot. The same instance serves
        // every item of that prefab, so each measurement overwrites its data.
        if (autoLayoutCellViews == null)
        {
            autoLayoutCellViews = new Dictionary<string, ScrollerTileCellView>();
        }
        else if (autoLayoutCellViews.ContainsKey(prefabName))
        {
            return autoLayoutCellViews[prefabName];
        }
        ScrollerTileCellView cellView = AutoLayoutRoot.InstantiateAsChild(UIPrefabs.GetPrefab(prefabName)).GetComponent<ScrollerTileCellView>();
        autoLayoutCellViews.Add(prefabName, cellView);
        return cellView;
    }

    private float GetCacheSize(MultiViewScrollerData cellViewData)
    {
        // Returns 0 for null, which also covers items that the callers' as casts turned to null;
        // width and height callers then fall back to the tile size.
        if(cellViewData == null){
            return 0;
        }
        bool haveCache = false;
        if (autoLayoutSizeCache == null)
        {
            autoLayoutSizeCache = new Dictionary<MultiViewScrollerData, float>();
        }
        else
        {
            haveCache = autoLayoutSizeCache.ContainsKey(cellViewData);
        }

        if (!haveCache)
        {
            ScrollerTileCellView cellView = GetAutoLayoutCellView(cellViewData.GetPrefabName());
            LayoutElement layoutElement = cellView.GetComponent<LayoutElement>();
            // A nonzero LayoutElement min size along the scroll axis is taken as the size without
            // filling the cell or rebuilding layout; with a vertical scroller and minHeight 80,
            // the cached size is 80. A zero min falls through to full measurement.
            if (layoutElement != null)
            {//这里读取cell上的layoutelement可以极大的减少开销
                if ((myScroller.scrollDirection == EnhancedScroller.ScrollDirectionEnum.Horizontal && layoutElement.minWidth != 0)
                    || (myScroller.scrollDirection == EnhancedScroller.ScrollDirectionEnum.Vertical && layoutElement.minHeight != 0))
                {
                    CacheSize(cellViewData, (myScroller.scrollDirection == EnhancedScroller.ScrollDirectionEnum.Horizontal) ? layoutElement.minWidth : layoutElement.minHeight);
                    return autoLayoutSizeCache[cellViewData];
                }
            }

            // Otherwise the measuring cell gets this item's data, AutoLayoutRoot is rebuilt at
            // once, and the cell's own width or height is read.
            cellView.SetData(cellViewData);
            RectTransform trans = cellView.transform as RectTransform;
            LayoutRebuilder.ForceRebuildLayoutImmediate(autoLayoutRoot);
            CacheSize(cellViewData, (myScroller.scrollDirection == EnhancedScroller.ScrollDirectionEnum.Horizontal) ? trans.GetWidth() : trans.GetHeight());
        }
        return autoLayoutSizeCache[cellViewData];
    }

    /// <summary>
    /// 因为不同的tileview的大小每个有每个设定，如果每次都计算其大小是非常耗时的。
    /// 这里主要实现一个cache的机制，减少计算量
    /// </summary>
    protected void CacheSize(MultiViewScrollerData key, float value)
    {
        // Callers must pass a key that is not yet cached, since Dictionary.Add throws on a
        // duplicate. The oldest key is evicted after the insert and before the new key is queued,
        // so the new entry is never the one removed; the thousandth insert drops the first key and
        // leaves 999.
        if (autoLayoutSizeCacheOrder == null)
        {
            autoLayoutSizeCacheOrder = new Queue<MultiViewScrollerData>();
        }
        autoLayoutSizeCache.Add(key, value);
        if (autoLayoutSizeCache.Count >= CACHE_SIZE)
        {
            autoLayoutSizeCache.Remove(autoLayoutSizeCacheOrder.Dequeue());
        }
        autoLayoutSizeCacheOrder.Enqueue(key);
    }

    /// <summary>
    /// Dispatches on the scroller's direction, so only the size along the scroll axis is measured.
    /// </summary>
    public override float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return (scroller.scrollDirection == EnhancedScroller.ScrollDirectionEnum.Horizontal) ? GetCellViewWidth(scroller, dataIndex) : GetCellViewHeight(scroller, dataIndex);
    }

    public override float GetCellViewWidth(EnhancedScroller scroller, int dataIndex)
    {
        // Null data, an index past the end, or a measured size of 0 all fall back to the tile
        // width from GetTileSize.
        float size = (data == null) || (dataIndex >= data.Length)
            ? 0
            : GetCacheSize(data[dataIndex] as MultiViewScrollerData);
        return size == 0 ? GetTileSize.x : size;
    }

    public override float GetCellViewHeight(EnhancedScroller scroller, int dataIndex)
    {
        // Same fallback as the width, using the tile height.
        float size = (data == null) || (dataIndex >= data.Length)
            ? 0 : GetCacheSize(data[dataIndex] as MultiViewScrollerData);
        return size == 0 ? GetTileSize.y : size;
    }


    /// <summary>
    /// Throws if the item is not MultiViewScrollerData. The view is requested from the scroller by
    /// the prefab's ScrollerTileCellView component, so items that share a prefab reuse views.
    /// Indices and data are set on every call because a reused view may still hold another item's
    /// data.
    /// </summary>
    public override EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        MultiViewScrollerData cellViewData = data[dataIndex] as MultiViewScrollerData;
        if (cellViewData == null)
        {
            throw new Exception("MultiViewScrollerController contain data that's not of MultiViewScrollerData type");
        }

        ScrollerTileCellView cellView = scroller.GetCellView(UIPrefabs.GetPrefabComponent<ScrollerTileCellView>(cellViewData.GetPrefabName())) as ScrollerTileCellView;
        cellView.cellIndex = cellIndex;
        cellView.dataIndex = dataIndex;
        cellView.SetData(cellViewData as MultiViewScrollerData);

        return cellView;
    }
}
