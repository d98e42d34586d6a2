// Stand-in for EnhancedScroller: on a ScrollRect's object, it asks its delegate for the number of cells
// and their sizes, lays them out along the scroll axis in its own container, and keeps only the cells in
// view (the viewport is the object's RectTransform size) as cell views, recycled by cellIdentifier.
// scrollerScrolled is raised when the position or the content's size changes, as a ScrollRect's value event.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    public delegate void ScrollerScrolledDelegate(EnhancedScroller scroller, Vector2 val, float scrollPosition);

    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScroller : MonoBehaviour
    {
        public enum ScrollDirectionEnum { Vertical, Horizontal }
        public enum CellViewPositionEnum { Before, After }

        public ScrollDirectionEnum scrollDirection;
        public float spacing;
        public RectOffset padding;
        [NonSerialized] public ScrollerScrolledDelegate scrollerScrolled;

        [NonSerialized] IEnhancedScrollerDelegate mDelegate;
        [NonSerialized] bool mReloadData;
        [NonSerialized] bool mLocked;
        [NonSerialized] float mScrollPosition;
        [NonSerialized] float mScrolledContentSize;
        [NonSerialized] ScrollRect mScrollRect;
        [NonSerialized] RectTransform mContainer;
        [NonSerialized] RectTransform mRecycled;
        [NonSerialized] readonly List<float> mSizes = new List<float>();
        [NonSerialized] readonly List<float> mStarts = new List<float>();
        [NonSerialized] readonly List<EnhancedScrollerCellView> mActive = new List<EnhancedScrollerCellView>();
        [NonSerialized] readonly List<EnhancedScrollerCellView> mRecycledViews = new List<EnhancedScrollerCellView>();

        public IEnhancedScrollerDelegate Delegate
        {
            get { return mDelegate; }
            set { mDelegate = value; mReloadData = true; }
        }

        public ScrollRect scrollRect { get { Setup(); return mScrollRect; } }
        public RectTransform GetContainer { get { Setup(); return mContainer; } }
        public GameObject GetContainerRoot { get { Setup(); return mContainer.gameObject; } }

        public RectOffset Padding
        {
            get
            {
                if (padding == null) padding = new RectOffset();
                return padding;
            }
        }

        public float ScrollSize { get { Setup(); return ContentSize - ViewportSize; } }

        public float ScrollPosition
        {
            get { return mScrollPosition; }
            set
            {
                Setup();
                float v = Mathf.Clamp(value, 0f, Mathf.Max(0f, ScrollSize));
                bool changed = v != mScrollPosition || ContentSize != mScrolledContentSize;
                mScrollPosition = v;
                PlaceContainer();
                RefreshActive();
                if (changed) Scrolled();
            }
        }

        /// <summary>
        /// EnhancedScroller's ReloadData takes a scroll position factor from 0 to 1; here a flag
        /// either returns the view to 0 or keeps the same position in pixels, clamped to the new
        /// scroll size.
        /// </summary>
        public void ReloadData(bool keepPosition = false)
        {
            Setup();
            mReloadData = false;
            if (mLocked && mScrollRect != null) mScrollRect.enabled = true;
            mLocked = false;
            float old = mScrollPosition;
            foreach (EnhancedScrollerCellView v in mActive.ToArray()) Recycle(v);
            mActive.Clear();
            Resize();
            ScrollPosition = keepPosition ? old : 0f;
        }

        public void Refresh()
        {
            Setup();
            if (mDelegate == null) return;
            Resize();
            ScrollPosition = mScrollPosition;
        }

        public void SetPaddingTop(int top)
        {
            Padding.top = top;
            Refresh();
        }

        public void JumpToEnd() { ScrollPosition = ScrollSize; }

        public void LockScrollInTutorial()
        {
            Setup();
            if (mScrollRect == null) return;
            mScrollRect.enabled = false;
            mLocked = true;
        }

        public float GetScrollPositionForCell(int cellIndex, CellViewPositionEnum insertPosition)
        {
            if (mStarts.Count == 0) return 0f;
            if (cellIndex >= mStarts.Count) return mStarts[mStarts.Count - 1];
            if (cellIndex < 0) cellIndex = 0;
            return insertPosition == CellViewPositionEnum.Before ? mStarts[cellIndex] : mStarts[cellIndex] + mSizes[cellIndex];
        }

        public GameObject[] GetActiveCells() { return mActive.Select(v => v.gameObject).ToArray(); }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            Setup();
            EnhancedScrollerCellView view = mRecycledViews.FirstOrDefault(v => v != null && v.cellIdentifier == cellPrefab.cellIdentifier
                && (!string.IsNullOrEmpty(cellPrefab.cellIdentifier) || v.prefab == cellPrefab));
            if (view != null)
            {
                mRecycledViews.Remove(view);
                return view;
            }
            view = Instantiate(cellPrefab.gameObject).GetComponent<EnhancedScrollerCellView>();
            view.prefab = cellPrefab;
            view.transform.SetParent(mContainer, false);
            view.transform.localPosition = Vector3.zero;
            view.transform.localRotation = Quaternion.identity;
            return view;
        }

        void Awake() { Setup(); }

        void Update()
        {
            if (mReloadData && mDelegate != null) ReloadData();
            if (mContainer == null) return;
            Vector2 p = mContainer.anchoredPosition;
            float pos = scrollDirection == ScrollDirectionEnum.Vertical ? p.y : -p.x;
            if (pos != mScrollPosition) ScrollPosition = pos;
        }

        void Setup()
        {
            if (mContainer != null) return;
            mScrollRect = GetComponent<ScrollRect>();
            if (mScrollRect != null && mScrollRect.content != null) DestroyImmediate(mScrollRect.content.gameObject);
            var go = new GameObject("Container", typeof(RectTransform));
            go.transform.SetParent(transform, false);
            mContainer = (RectTransform)go.transform;
            bool vertical = scrollDirection == ScrollDirectionEnum.Vertical;
            mContainer.anchorMin = mContainer.anchorMax = vertical ? new Vector2(0.5f, 1f) : new Vector2(0f, 0.5f);
            mContainer.pivot = mContainer.anchorMin;
            if (mScrollRect != null)
            {
                mScrollRect.content = mContainer;
                mScrollRect.viewport = (RectTransform)transform;
            }
            var rec = new GameObject("Recycled Cells", typeof(RectTransform));
            rec.transform.SetParent(transform, false);
            rec.SetActive(false);
            mRecycled = (RectTransform)rec.transform;
            SetContainerSize();
        }

        /// <summary>
        /// sizeDelta equals the rect's size only when its anchors meet; with stretched anchors it
        /// is the difference from the parent's size, so the viewport can read too small or negative
        /// here, while EnhancedScroller reads the rect's real size.
        /// </summary>
        float ViewportSize
        {
            get
            {
                var rt = transform as RectTransform;
                if (rt == null) return 0f;
                return scrollDirection == ScrollDirectionEnum.Vertical ? rt.sizeDelta.y : rt.sizeDelta.x;
            }
        }

        float PadStart { get { return padding == null ? 0f : scrollDirection == ScrollDirectionEnum.Vertical ? padding.top : padding.left; } }
        float PadEnd { get { return padding == null ? 0f : scrollDirection == ScrollDirectionEnum.Vertical ? padding.bottom : padding.right; } }

        float ContentSize
        {
            get
            {
                int n = mSizes.Count;
                return PadStart + PadEnd + (n == 0 ? 0f : mStarts[n - 1] + mSizes[n - 1] - PadStart);
            }
        }

        void Resize()
        {
            mSizes.Clear();
            mStarts.Clear();
            int count = mDelegate == null ? 0 : mDelegate.GetNumberOfCells(this);
            float offset = PadStart;
            for (int i = 0; i < count; i++)
            {
                float size = mDelegate.GetCellViewSize(this, i);
                mStarts.Add(offset);
                mSizes.Add(size);
                offset += size + spacing;
            }
            SetContainerSize();
        }

        void SetContainerSize()
        {
            var rt = transform as RectTransform;
            Vector2 view = rt == null ? Vector2.zero : rt.sizeDelta;
            mContainer.sizeDelta = scrollDirection == ScrollDirectionEnum.Vertical ? new Vector2(view.x, ContentSize) : new Vector2(ContentSize, view.y);
        }

        void PlaceContainer()
        {
            mContainer.anchoredPosition = scrollDirection == ScrollDirectionEnum.Vertical ? new Vector2(0f, mScrollPosition) : new Vector2(-mScrollPosition, 0f);
        }

        void RefreshActive()
        {
            float from = mScrollPosition, to = mScrollPosition + ViewportSize;
            int first = -1, last = -2;
            for (int i = 0; i < mStarts.Count; i++)
            {
                if (mStarts[i] + mSizes[i] <= from || mStarts[i] >= to) continue;
                if (first < 0) first = i;
                last = i;
            }
            foreach (EnhancedScrollerCellView v in mActive.ToArray())
                if (v.dataIndex < first || v.dataIndex > last) Recycle(v);
            // The first = -1, last = -2 start makes this loop run zero times when no cell overlaps
            // the viewport, and every active view has already been recycled above.
            for (int i = first; i >= 0 && i <= last; i++)
            {
                if (mActive.Any(v => v.dataIndex == i)) continue;
                // Cell index and data index are always the same here, as there is no looping; in
                // EnhancedScroller's loop mode they differ.
                EnhancedScrollerCellView view = mDelegate.GetCellView(this, i, i);
                view.cellIndex = i;
                view.dataIndex = i;
                view.transform.SetParent(mContainer, false);
                view.transform.localScale = Vector3.one;
                int at = mActive.FindIndex(v => v.dataIndex > i);
                mActive.Insert(at < 0 ? mActive.Count : at, view);
            }
            PlaceCells();
        }

        void PlaceCells()
        {
            bool vertical = scrollDirection == ScrollDirectionEnum.Vertical;
            for (int k = 0; k < mActive.Count; k++)
            {
                EnhancedScrollerCellView v = mActive[k];
                v.transform.SetSiblingIndex(k);
                var rt = v.transform as RectTransform;
                if (rt == null || v.dataIndex >= mSizes.Count) continue;
                rt.anchorMin = rt.anchorMax = rt.pivot = vertical ? new Vector2(0.5f, 1f) : new Vector2(0f, 0.5f);
                rt.sizeDelta = vertical ? new Vector2(rt.sizeDelta.x, mSizes[v.dataIndex]) : new Vector2(mSizes[v.dataIndex], rt.sizeDelta.y);
                rt.anchoredPosition = vertical ? new Vector2(0f, -mStarts[v.dataIndex]) : new Vector2(mStarts[v.dataIndex], 0f);
            }
        }

        void Recycle(EnhancedScrollerCellView view)
        {
            mActive.Remove(view);
            if (view == null) return;
            view.transform.SetParent(mRecycled, false);
            view.dataIndex = 0;
            view.cellIndex = 0;
            mRecycledViews.Add(view);
        }

        void Scrolled()
        {
            mScrolledContentSize = ContentSize;
            if (scrollerScrolled == null) return;
            float size = ScrollSize;
            float n = size > 0f ? mScrollPosition / size : 0f;
            scrollerScrolled(this, scrollDirection == ScrollDirectionEnum.Vertical ? new Vector2(0f, 1f - n) : new Vector2(n, 0f), mScrollPosition);
        }
    }
}
