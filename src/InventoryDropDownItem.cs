/*
 * Each drop-down entry finds its parent InventoryController the first time Populate runs and shows
 * that controller's label for its inventory type. A click switches the controller to that type,
 * repopulates it, plays the hide tween and plays a click sound.
 */
using UnityEngine;

public class InventoryDropDownItem : MonoBehaviour
{
    [SerializeField]
    private LORNETIAText mLabel = null;
    [SerializeField]
    private LORNETIAText mStack = null;
    [SerializeField]
    private GameObject mStackObj = null;

    public InventoryType Type = InventoryType.Loot;

    private InventoryController inventoryController;
    
    public AudioClip clickSound = null;

    public void Populate(InventoryType type)
    {
        // The controller is cached only here, so Populate must run before OnClickDropDownItem or
        // the click has no controller to use.
        if(inventoryController == null) {
            inventoryController = GetComponentInParent<InventoryController>();
        }
        Type = type;
        mLabel.text = inventoryController.GetInventoryTypeText(Type);
        
        UpdateStackCount();
    }

    public void UpdateStackCount()
    {
        mStackObj.SetActive(false);
    }

    public void OnClickDropDownItem()
    {
        inventoryController.currentInventoryType = Type;
        inventoryController.Populate(true);
        inventoryController.DropDownHideTween.Play();
        LORNETIASoundPlayer.Instance.Play(clickSound);
    }

}
