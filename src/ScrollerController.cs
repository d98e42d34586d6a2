/*
 * Feeds an EnhancedScroller from an array of ScrollerDataBase entries and acts as its delegate.
 * Every cell has the fixed TileSize along the scroll axis, and every view comes from one cell
 * prefab resolved on first use. Callers set the data with SetData and then call Reset, which
 * reassigns the delegate and reloads the scroller; while the data is null, nothing reloads.
 * GetCellView hands each entry to its cell view, whose populate callback fills in the visuals.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;

//---------------------------------------
// Title : Base Script To Handle EnhancedScroller
//---------------------------------------
public class ScrollerController : MonoBehaviour, IEnhancedScrollerDelegate
{
    public EnhancedScroller myScroller;
    [SerializeField] protected bool keepPositionOnReset = false; //set this to true to keep the same position when calling Reset function

    /// <summary>
    /// Either this reference or CellViewPrefabName picks the cell prefab; a non-empty name takes
    /// precedence.
    /// </summary>
    [SerializeField] private ScrollerTileCellView CellViewPrefab;
    [SerializeField] private string                CellViewPrefabName;
    [SerializeField] private Vector2 TileSize;
    /// <summary>
    /// The entries shown, one per cell and in order. While this is null, Reset does nothing.
    /// </summary>
    protected ScrollerDataBase[] data;
    /// <summary>
    /// Set after the first prefab lookup and never cleared, so the prefab is resolved only once.
    /// SetCellViewPrefab therefore belongs before the first cell request.
    /// </summary>
    private bool mIsCellViewPrefabInit;

    public Vector2 GetTileSize
    {
        get
        {
            return TileSize;
        }
    }
    
    public void SetCellViewPrefab(GameObject prefab)
    {
        CellViewPrefab = prefab.GetComponent<ScrollerTileCellView>();
        // Clearing the name makes the getter use this reference instead of a name set earlier.
        CellViewPrefabName = string.Empty;
    }

    public void SetCellViewPrefab(string prefabName)
    {
        CellViewPrefabName = prefabName;
    }

    public ScrollerTileCellView _CellViewPrefab 
    {
        get
        {
            if (!mIsCellViewPrefabInit)
            {
                // A name loads the component through UIPrefabs; otherwise the serialized reference
                // is passed through the prefab manager's FixPrefab.
                if (!string.IsNullOrEmpty(CellViewPrefabName))
                {
                    CellViewPrefab = UIPrefabs.GetPrefabComponent<ScrollerTileCellView>(CellViewPrefabName);
                }
                else
                {
                    CellViewPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(CellViewPrefab) as ScrollerTileCellView;
                }

                mIsCellViewPrefabInit = true;
            }

            return CellViewPrefab;
        }
    }
    
    public float GetScrollerPos()
    {
        return myScroller.ScrollPosition;
    }

    public void SetScrollerPos(float _pos)
    {
        myScroller.ScrollPosition = _pos;
    }

    //virtual function to force the scroller to be in-center of the item
    public virtual void CenteringCell(ScrollerDataBase _cell)
    {
        // Example: the entry at index 4 with TileSize.y 120 in a vertical scroller gives position
        // 480.
        int index = data.IndexOf(_cell);
        float temp = 0;
        switch (myScroller.scrollDirection)
        {
            case EnhancedScroller.ScrollDirectionEnum.Horizontal:
                temp = index * TileSize.x;
                break;
            case EnhancedScroller.ScrollDirectionEnum.Vertical:
                temp = index * TileSize.y;
                break;
        }

        //prevent from exceeding the content size.
        if (myScroller.scrollRect.content)
        {
            RectTransform scrollerRect = myScroller.transform as RectTransform;
            RectTransform scrollerContentRect = myScroller.scrollRect.content;
            switch (myScroller.scrollDirection)
            {
                case EnhancedScroller.ScrollDirectionEnum.Vertical:
                    // Only vertical positions are clamped. With content height 1000 and viewport
                    // height 600 the limit is 400, so 480 becomes 400. Horizontal positions are
                    // never clamped.
                    float maxVerticalSize = scrollerContentRect.GetSize().y - scrollerRect.GetSize().y;
                    if (temp > maxVerticalSize) temp = maxVerticalSize;
                    break;
            }
        }

        myScroller.ScrollPosition = temp;
    }

    public GameObject GetContainerRoot 
    {
        get
        {
            return myScroller.GetContainerRoot;
        }
    }

    public virtual void SetData(ScrollerDataBase[] _data)
    {
        // Only stores the array; the scroller shows it after Reset.
        data = _data;
    }

    public ScrollerDataBase[] GetData()
    {
        return data;
    }

    public GameObject[] GetActiveCells()
    {
        if (myScroller == null)
            return null;

        return myScroller.GetActiveCells();
    }

    public void Reset()
    {
        Reset(keepPositionOnReset);
    }

    public virtual void Reset(bool keepPosition)
    {
        if (data != null)
        {
            // The delegate is assigned again before ReloadData, so the reload queries this
            // controller even if the scroller's delegate was changed elsewhere.
            myScroller.Refresh();
            //resetting delegate
            myScroller.Delegate = this;
            myScroller.ReloadData(keepPosition); //Call to emit datas again
            // Until the first-time tutorial is complete, scrolling is locked again after each
            // reload.
            if( !Singleton<TutorialController>.Instance.IsFTUEComplete() ) {
                myScroller.LockScrollInTutorial();
            }
        }
    }

    #region LISTVIEW FUNCTION AND PROPERTIES
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        // Assumes data is set, which holds because Reset reloads only when it is.
        return data.Length; //set data's length as List's Capacity
    }

    public virtual void SetTileSize(Vector2 newSize)
    {
        TileSize = newSize;
    }

    public virtual void SetTileSize(float newX, float newY)
    {
        TileSize.x = newX;
        TileSize.y = newY;
    }

    public virtual float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // The size along the scroll axis: width for horizontal scrolling, height otherwise.
        if (myScroller.scrollDirection == EnhancedScroller.ScrollDirectionEnum.Horizontal)
            return TileSize.x;
        return TileSize.y;
    }

    public virtual float GetCellViewWidth(EnhancedScroller scroller, int dataIndex)
    {
        return TileSize.x;
    }

    public virtual float GetCellViewHeight(EnhancedScroller scroller, int dataIndex)
    {
        return TileSize.y;
    }

    public virtual EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // EnhancedScroller hands back a recycled view of this prefab when it has one, so every
        // field set below has to be overwritten.
        var cellView = scroller.GetCellView(_CellViewPrefab) as ScrollerTileCellView;
        // A cell copied from a template its screen hides (the feud leaderboard's) is shown.
        cellView.gameObject.SetActive(true);
        cellView.cellIndex = cellIndex;
        cellView.dataIndex = dataIndex;
        // SetData runs after the indices are set, so the populate callback sees the new cellIndex
        // and dataIndex.
        cellView.SetData(data[dataIndex]);
        return cellView;
    }
    #endregion
}
