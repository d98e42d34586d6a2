/*
 * Builds a dropdown-style list of buttons from option strings and reports the clicked index
 * through onSelect. Init clears the holder and creates one prefab button per option, named after
 * its text, then marks the current item by making it non-interactable. Open does nothing until
 * Init has run. Clicking an item moves that marker through the selectionIdx setter and then
 * invokes onSelect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DebugMenuDropdown: MonoBehaviour
{
    [SerializeField]
    Text header;
    
    [SerializeField]
    LayoutGroup dropdownHolder;

    [SerializeField]
    Button dropdownItemPrefab;

    [SerializeField]
    Button buttonClose;

    bool isInited;


    public class OnSelectEvent: UnityEvent<int> {}
    
    public OnSelectEvent onSelect = new OnSelectEvent();

    /// <summary>
    /// -1 means no selection; selectionText and SetItemEnabled both range-check before touching
    /// children.
    /// </summary>
    int _selectionIdx = -1;

    void Awake()
    {
        RegisterWidgetListeners();
        Close();
    }

    void RegisterWidgetListeners()
    {
        if (buttonClose != null)
        {
            buttonClose.onClick.AddListener(Close);
        }
    }
    
    public int selectionIdx
    {
        set
        {
            if (_selectionIdx == value)
            {
                return;
            }

            // Re-enables the previous item and disables the new one, so the current choice cannot
            // be clicked again. SetItemEnabled ignores an index such as -1.
            SetItemEnabled(_selectionIdx, true);
            SetItemEnabled(value, false);

            _selectionIdx = value;
        }
        get
        {
            return _selectionIdx;
        }
    }

    public string selectionText
    {
        get
        {
            Transform holder = dropdownHolder.transform;

            // With no selection, or an index past the last child, the text is empty rather than an
            // exception.
            if (selectionIdx < 0 || selectionIdx >= holder.childCount)
            {
                return string.Empty;
            }

            return holder.GetChild(selectionIdx).name;
        }
    }

    public void Init(string menuName, IEnumerable<string> optionText, int selectedIdx = 0)
    {
        // Earlier items are removed before the list is rebuilt.
        dropdownHolder.transform.DestroyAllChildren();

        if (string.IsNullOrEmpty(menuName))
        {
            menuName = "Menu";
        }
        
        header.text = menuName;

        int itemIdx = 0;

        foreach (string t in optionText)
        {
            var button = BuildDropdownItem(itemIdx, t);
            button.transform.SetParent(dropdownHolder.transform, false);
            itemIdx += 1;
        }

        // Clamps the request to the last item. With 3 options and selectedIdx 5 the selection
        // becomes 2, and with no options it becomes -1.
        selectionIdx = Math.Min(selectedIdx, dropdownHolder.transform.childCount - 1);

        isInited = true;
    }

    public void Open()
    {
        // Open is ignored until Init has built the list.
        if (!isInited)
        {
            return;
        }

        gameObject.SetActive(true);
    }
    
    public void Close()
    {
        gameObject.SetActive(false);
    }

    private Button BuildDropdownItem(int itemIdx, string itemText)
    {
        var buttonInstance = Instantiate<Button>(dropdownItemPrefab);
        buttonInstance.name = itemText;
        Text textComp = buttonInstance.GetComponentInChildren<Text>();

        if (textComp != null)
        {
            textComp.text = itemText;
        }

        // The lambda captures this call's own parameters, so each button reports its own position.
        buttonInstance.onClick.AddListener(() => OnDropdownItemClick(itemIdx, itemText));

        return buttonInstance;
    }

    void OnDropdownItemClick(int itemIdx, string itemText)
    {
        selectionIdx = itemIdx;
        onSelect.Invoke(itemIdx);
    }

    void SetItemEnabled(int itemIdx, bool enabled)
    {
        Transform holder = dropdownHolder.transform;

        // Out-of-range indices, including the -1 used for no selection, are ignored.
        if (itemIdx >= holder.childCount || itemIdx < 0)
        {
            return;
        }

        var button = holder.GetChild(itemIdx).GetComponent<Button>();
        button.interactable = enabled;
    }
}
