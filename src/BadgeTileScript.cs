/*
 * Shows one badge in a list or a slot: its icon, level and rarity stars. It also keeps the index
 * of the slot the badge is equipped in, with -1 meaning none. Equipping and unequipping go through
 * the player's saved resources using that index. A click in PowerUp mode opens the power-up panel
 * for this badge and hides the customize view.
 */
using UnityEngine;
using UnityEngine.UI;

public class BadgeTileScript : MonoBehaviour
{

    public UITweenController EquipTween;

    public BadgeItem Badge;
    public BadgeTileMode TileMode;

    /// <summary>
    /// Copied from mSlot every frame in Update; as a public field, Unity shows it in the Inspector.
    /// </summary>
    public int PrintSlot;
    int mSlot = -1;
    public int Slot
    {
        get { return mSlot; }
        set { mSlot = value; }
    }

    public Image BadgeIcon;
    public GameObject[] RarityStars;
    public Text BadgeLevel;
    public GameObject SelectedGroup;
    public GameObject LockGroup;

    void Start()
    {

    }

    public void Populate(System.Object dataObj)
    {
        // Any argument that is not a BadgeItem leaves the previous Badge in use.
        if (dataObj is BadgeItem)
        {
            Badge = (BadgeItem)dataObj;
        }

        Sprite icon = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(Badge.Form.BadgeTexture, typeof(Sprite)) as Sprite;
        BadgeIcon.sprite = icon;

        BadgeLevel.text = Badge.BadgeLevel.ToString();

        for (int star = 0; star < RarityStars.Length; ++star)
        {
            // Star i is lit while Rarity > i, so Rarity 3 lights stars 0, 1 and 2.
            RarityStars[star].SetActive((Badge.Form.Rarity > star));
        }

        RefreshOverlay();
    }

    public void OnClickBadge()
    {

        if (TileMode == BadgeTileMode.PowerUp)
        {
            BadgePowerUpController.Instance.ShowTween.Play();
            RosterCustomizeController.Instance.HideTween.Play();

            BadgePowerUpController.Instance.Populate(Badge);
        }

    }

    public void EquipBadge(int slot)
    {
        EquipTween.Play();
        mSlot = slot;
        PlayerInfoScript.Instance.SaveData.ResourcesData.EquipBadge(Badge, mSlot, null);
    }

    public void UnequipBadge()
    {
        // The save data is told the old slot index before the index is reset to -1.
        PlayerInfoScript.Instance.SaveData.ResourcesData.UnequipBadge(Badge, mSlot, null);
        mSlot = -1;

    }

    public void RefreshOverlay()
    {
        if (Badge == null)
        {
            return;
        }

        LockGroup.SetActive(false);
    }

    public void ClearOverlays()
    {
        SelectedGroup.SetActive(false);
    }

    void Update()
    {
        PrintSlot = mSlot;
    }
}
