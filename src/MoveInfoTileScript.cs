/*
 * Drives one row of a move list: a spawned move card plus name, description, cost and progress
 * widgets, all redrawn from a MoveTileCell. Start spawns the card under MoveTileRoot and adds
 * named card children to the lock-tint list. Assigning Cell, directly or through Populate, only
 * raises a flag, and the next Update does the redraw. So callers may populate before Start, and
 * the card already exists when Update first runs, because Unity runs Start before the first
 * Update. A redraw picks the unlocked or locked layout, applies preview overrides last, and may
 * start a one-frame coroutine that appends a max-level line to the name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;

public class MoveInfoTileScript : MonoBehaviour
{
    [SerializeField]
    private Text MoveName;
    [SerializeField]
    private Text MoveDesc;
    [SerializeField]
    private LORNETIAText MoveCost;
    [SerializeField]
    private Image GemIcon;
    [SerializeField]
    private Image UpgradeProgress;
    [SerializeField]
    private GameObject[] MoveCostObjs;
    [SerializeField]
    private Graphic[] GreyedOutOnLocked;
    [SerializeField]
    private Graphic[] MoveActiveColorGroup;
    [SerializeField]
    private Graphic[] GreyedOutOnUnlock;
    [SerializeField]
    private Graphic[] HideOnLocked;

    [SerializeField]
    private Color GreyedOutColor;
    [SerializeField]
    private AudioClip clickSound;
    /// <summary>
    /// When set, every redraw treats the move as equipped, so HideOnLocked graphics show outside
    /// previews and GreyedOutOnUnlock graphics are not greyed.
    /// </summary>
    [SerializeField]
    private bool EquipOverride;
    [Header("Move Tile")]
    [SerializeField] GameObject MoveTileRoot;
    [SerializeField] GameObject MoveTilePrefab;
    /// <summary>
    /// Child object names that Start looks up in the spawned card; matches that carry a Graphic
    /// join GreyedOutOnLocked.
    /// </summary>
    [SerializeField] string[] MoveTileGreyedOutOnLocked;
    [SerializeField] GameObject backgroundColor;
    public Text MoveDescription { get { return MoveDesc; } }
    private MoveTileScript moveTile;
    public MoveTileScript MoveTile { get { return moveTile; } }
    private MoveTileCell cell;
    public MoveTileCell Cell
    {
        get
        {
            return cell;
        }

        // Setting the cell only marks it dirty for Update, so several assignments in one frame
        // cause a single redraw.
        set
        {
            cell = value;
            cellChanged = true;
        }
    }

    private void Start()
    {
        // The prefab reference is passed through the prefab manager before spawning, and the
        // returned object replaces the serialized one.
        MoveTilePrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(MoveTilePrefab, false) as GameObject;
        moveTile = MoveTileRoot.InstantiateAsChild(MoveTilePrefab).GetComponent<MoveTileScript>();
        // Cards start as manageable and unselected; preview cells below switch them to
        // display-only.
        moveTile.CardType = MoveCardType.Manage;
        moveTile.SetSelectedStatus(false);
        // This only sees a cell assigned before Start. A preview card is centred and its button
        // and raycasts are disabled so it cannot be clicked.
        if (cell != null && cell.isPreview)
        {
            moveTile.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            moveTile.CardType = MoveCardType.DisplayOnly;
            moveTile.GetComponent<Button>().enabled = false;
            moveTile.GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        // Rebuilds GreyedOutOnLocked as the serialized graphics plus any named card children, so
        // SetGreyOutColor tints both. Names with no match, or with no Graphic, are skipped.
        List<Graphic> graphics = new List<Graphic>();
        foreach (Graphic graphic in GreyedOutOnLocked)
        {
            graphics.Add(graphic);
        }
        foreach (string graphicName in MoveTileGreyedOutOnLocked)
        {
            GameObject go = moveTile.gameObject.FindInChildren(graphicName);
            if (go != null)
            {
                Graphic graphic = go.GetComponent<Graphic>();
                if (graphic != null)
                {
                    graphics.Add(graphic);
                }
            }
        }
        GreyedOutOnLocked = graphics.ToArray();
    }

    public void OnButtonClick()
    {
        // Plays the click sound through this object's AudioSource, then hands the click to the
        // current cell.
        GetComponent<AudioSource>().PlayOneShot(clickSound);
        cell.OnClick();
    }

    public AbilityItem GetAbility()
    {
        return cell.ability;
    }

    bool showUpgradeReady = true;
    /// <summary>
    /// Only stores the values; showUpgradeReady is read at the next redraw, where it gates the
    /// card's upgrade-ready marker.
    /// </summary>
    public void Populate(MoveTileCell cell, bool showUpgradeReady = true)
    {
        Cell = cell;
        this.showUpgradeReady = showUpgradeReady;
    }

    bool cellChanged = false;
    Coroutine cellUpdateCoroutine;
    void Update()
    {
        if (cellChanged)
        {
            cellChanged = false;
            // Stops a pending max-level append so it can't add text to the name rewritten below.
            if (cellUpdateCoroutine != null)
            {
                StopCoroutine(cellUpdateCoroutine);
                cellUpdateCoroutine = null;
            }
            // Unlocked moves show the name followed by the localized level label and the current
            // ability level.
            if (cell.unlocked)
            {
                MoveName.text = (cell.ability.Form.Name + " " + LORNETIALocalization.Get("!!LV") + cell.ability.AbilityLevel.ToString());
                MoveDesc.text = cell.ability.GetParsedDescription();
                if (cell.showMaxLevel)
                {
                    // The max-level line is added a frame later so the wrapping of the new name
                    // can be measured first.
                    cellUpdateCoroutine = StartCoroutine(AppendMaxLevel());
                }
            }
            else
            {
                MoveName.text = (cell.ability.Form.Name);
                string lockMsg = "";
                // With DevTrainer_Active the lock text uses the cell's unlock level, otherwise the
                // wrestler's rarity. Either way a value of 3 or below picks the _OLD message, and
                // the number replaces <rarity>.
                if (Singleton<UIManager>.Instance.DevTrainer_Active)
                {
                    if (cell.ability_unlock_level <= 3)
                        lockMsg = LORNETIALocalization.Get("!!MOVE_LOCKED_OLD").Replace("<rarity>", cell.ability_unlock_level.ToString());
                    else
                        lockMsg = LORNETIALocalization.Get("!!MOVE_LOCKED").Replace("<rarity>", cell.ability_unlock_level.ToString());
                }
                else
                {
                    if (cell.wrestler.Form.Rarity <= 3)
                        lockMsg = LORNETIALocalization.Get("!!MOVE_LOCKED_OLD").Replace("<rarity>", cell.wrestler.Form.Rarity.ToString());
                    else
                        lockMsg = LORNETIALocalization.Get("!!MOVE_LOCKED").Replace("<rarity>", cell.wrestler.Form.Rarity.ToString());
                }
                MoveDesc.text = LORNETIALocalization.Get("!!MOVE_LOCKED_TITLE") + ". " + lockMsg;
            }
            moveTile.MoveImage.sprite = Singleton<SharedSpritesHolder>.Instance.GetMoveCardFameSprite(cell.ability.Form.CType);
            if (!String.IsNullOrEmpty(cell.ability.Form.MoveCardIconTexture))
            {
                moveTile.AbilityIcon.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(cell.ability.Form.MoveCardIconTexture, typeof(Sprite)) as Sprite;
            }
            GemIcon.sprite = Singleton<SharedSpritesHolder>.Instance.GetGemSprite(cell.ability.Form.CType);

            bool isEquiped = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.IsCardEquiped(cell.ability, cell.wrestler);
            // Equip state comes from save data for this ability and wrestler unless EquipOverride
            // forces it.
            if (EquipOverride) isEquiped = true;

            if (cell.unlocked)
            {
                // The upgrade marker needs both the caller's flag from Populate and an upgrade
                // available for this wrestler.
                MoveTile.ShowUpgradeReady(showUpgradeReady && cell.wrestler.IsMoveUpgradeAvailable(cell.ability));
                MoveTile.ShowLevelMax(cell.ability.IsAtMaxLevel(cell.wrestler));

                // Progress maps levels 1..MaxLevel onto 0..1. For example, level 3 of 5 gives
                // (3-1)/(5-1) = 0.5. A MaxLevel of 1 would divide by zero, so the bar fills
                // completely instead.
                if (UpgradeProgress.gameObject.activeInHierarchy)
                {
                    if (cell.ability.Form.MaxLevel > 1)
                        UpgradeProgress.fillAmount = (float)(cell.ability.AbilityLevel - 1) / (float)(cell.ability.Form.MaxLevel - 1);
                    else
                        UpgradeProgress.fillAmount = 1;
                }

                // White undoes an earlier locked tint, since the same component can be redrawn
                // with a different cell.
                SetGreyOutColor(Color.white);
                MoveName.color = cell.ability.Form.GetGemColorForText();
                // HideOnLocked graphics show only for equipped, non-preview moves.
                foreach (Graphic graphic in HideOnLocked)
                {
                    graphic.gameObject.SetActive(isEquiped && !cell.isPreview);
                }
                foreach (Graphic graphic in MoveActiveColorGroup)
                {
                    graphic.color = (cell.ability.Form.GetGemColorForText());
                }
                // Unequipped moves grey GreyedOutOnUnlock after the gem-colour pass, so a graphic
                // in both lists ends up grey.
                if (!isEquiped)
                {
                    foreach (Graphic graphic in GreyedOutOnUnlock)
                    {
                        graphic.color = GreyedOutColor;
                    }
                }
                UpdateCost(true);
                MoveTile.SetLockedGroup(false);
            }
            else
            {
                MoveTile.ShowUpgradeReady(false);
                MoveTile.ShowLevelMax(false);

                // Locked moves grey both their own and the card's graphics and hide HideOnLocked.
                // The cost objects are hidden, though the cost text is still written.
                SetGreyOutColor(GreyedOutColor);
                foreach (Graphic graphic in HideOnLocked)
                {
                    graphic.gameObject.SetActive(false);
                }

                UpdateCost(false);
                MoveTile.SetLockedGroup(true);
            }
            MoveTile.ShowLevel(cell.unlocked, cell.ability.AbilityLevel);

            // Preview overrides run last so they replace the level display set above, and possibly
            // the name and description; selection toggles the optional background.
            if (cell != null && cell.isPreview)
            {
                if (backgroundColor != null)
                {
                    backgroundColor.SetActive(cell.isSelected);

                }
                // An empty highlight colour keeps the text set by the branch above.
                if (!(cell.highlightColor == string.Empty))
                {
                    UpdatePreviewDesc(cell.highlightColor);
                }
                // Previews show the level cap with the max marker rather than the current level.
                int level = AbilityItem.GetAbilityLevelCap(cell.ability, cell.wrestler);
                moveTile.ShowLevel(true, level);
                moveTile.ShowLevelMax(true);

            } 
        }
    }

    /// <summary>
    /// Rewrites the description and name using the level cap instead of the current level, and
    /// passes the highlight colour and preview flag to the description parser.
    /// </summary>
    void UpdatePreviewDesc(String increasedColor)
    {
        int level = AbilityItem.GetAbilityLevelCap(cell.ability, cell.wrestler);
        MoveDesc.text = (cell.ability.GetParsedDescription(level, increasedColor, cell.isPreview));
        MoveName.text = (cell.ability.Form.Name + " " + LORNETIALocalization.Get("!!LV") + level.ToString());
    }

    /// <summary>
    /// The cost text is written even when _show is false, so it is current if the objects are shown
    /// later.
    /// </summary>
    public void UpdateCost(bool _show)
    {
        MoveCost.text = (cell.ability.Cost1.ToString());
        foreach (var obj in MoveCostObjs)
        {
            obj.SetActive(_show);
        }
    }

    /// <summary>
    /// Null entries are skipped; Unity also reports destroyed objects as null.
    /// </summary>
    public void SetGreyOutColor(Color color)
    {
        foreach (Graphic graphic in GreyedOutOnLocked)
        {
            if (graphic != null)
            {
                graphic.color = color;
            }
        }
    }

    private IEnumerator AppendMaxLevel()
    {
        yield return null; // Wait for 1 frame to get the text info written to the textcomponent
        if (MoveName.cachedTextGenerator.lineCount <= 1)
        {
            // If the title fit on one line, add an extra line
            MoveName.text += "\n";
        }

        // The localized max-level text receives this wrestler's max level in place of <max_level>.
        MoveName.text += LORNETIALocalization.Get("!!MOVE_MAX_LEVEL").Replace("<max_level>", cell.ability.AbilityMaxLevel(cell.wrestler).ToString());

        // Clearing the handle tells Update that nothing is left to stop.
        cellUpdateCoroutine = null;
    }
}
