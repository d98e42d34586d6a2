/*
 * Builds and shows a popup listing what a wrestler gains at its next enhancement. OpenEnhancePopup
 * packs the wrestler and a list of EnhanceInfo entries into screen info and queues the popup.
 * PushRoutine reads both back and calls Populate, which writes the description and creates a tile
 * for each entry. GetSSEnhanceInfoAtNextRarity builds such a list by comparing the wrestler with
 * the result of CreateNextSS, combining rarity, move and trainer-slot entries.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class EnhanceInfo
{
    public enum InfoType
    {
        None,
        MaxLevel,
        NewMove,
        NewMoveLevel,
        NewTrainerSkill,
        UpTalent,
        UpHealth
    }

    public InfoType Type;

    public Sprite IconSprite;
    public string Title;
    public string Body;
    public int BadgeCount;

    #region Constructor

    /// <summary>
    /// The icon is looked up from the type through the SharedSpritesHolder singleton, so that
    /// holder must exist before any entry is built. BadgeCount stays 0 unless the caller sets it
    /// afterwards.
    /// </summary>
    public EnhanceInfo(InfoType _type, string _title, string _body)
    {
        Type = _type;
        IconSprite = SharedSpritesHolder.Instance.GetSSEnhanceTypeIcon(Type);
        Title = _title;
        Body = _body;
    }

    #endregion
}

public class RosterSuperstarEnhancePopupController : UIScreen
{
    #region Inspector Variables

    [Header("Roster Superstar Enhance Info Popup")]
    [SerializeField] KFFText Description;
    [SerializeField] GameObject TileGrid_Root;
    [SerializeField] GameObject ScrollableTileGrid_Root;
    [SerializeField] GameObject Tile_Prefab;
    [SerializeField] Sprite[] IconImages;

    #endregion

    #region Constant Variables

    /// <summary>
    /// OpenEnhancePopup writes these keys and PushRoutine reads them, so both sides must use the
    /// same keys.
    /// </summary>
    public const string infoCurrentWrestler = "current_wrestler";
    public const string infoEnhanceItemList = "enhance_elm_list";

    #endregion

    #region Private Variables

    private WrestlerItem mCurrentWrestler = null;
    private List<EnhanceInfo> EnhanceElementList = null;

    /// <summary>
    /// Populate sets these flags, and they decide which localized text fills the &lt;enhance&gt;
    /// token.
    /// </summary>
    private bool CanEvo = false;
    private bool CanAwakening = false;

    #endregion

    #region UI Handling

    public static void OpenEnhancePopup(WrestlerItem _w, List<EnhanceInfo> _list)
    {
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add(infoCurrentWrestler, _w);
        info.Add(infoEnhanceItemList, _list);

        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_ss_enhance_info"), info);
    }

    public override void Setup()
    {
        // The serialized prefab is replaced with the one returned by FixPrefab. CreateNewTile
        // instantiates whatever this field holds at that point.
        Tile_Prefab = KFFSingleton<KFFPrefabManager>.Instance.FixPrefab(Tile_Prefab, false) as GameObject;
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        mCurrentWrestler = info.TryGet<WrestlerItem>(infoCurrentWrestler);
        // Populate reads EnhanceElementList.Count with no null check, so callers must supply this
        // key, as OpenEnhancePopup does.
        EnhanceElementList = info.TryGet<List<EnhanceInfo>>(infoEnhanceItemList);

        Populate();

        return base.PushRoutine(info);
    }

    public override void PostPush()
    {
        base.PostPush();
    }

    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }

    #endregion

    #region SSEnhance

    static public List<EnhanceInfo> GetSSEnhanceInfoAtNextRarity(WrestlerItem _w)
    {
        List<EnhanceInfo> result = new List<EnhanceInfo>();


        // A null wrestler, or one with no next state from CreateNextSS, yields an empty list.
        if (_w == null) return result;

        WrestlerItem current = _w;
        WrestlerItem next = (current as WrestlerItem).CreateNextSS(true);
        if (next == null) return result;

        // Entries are produced only when the next form has a different ID; otherwise the list
        // stays empty.
        if (current.Form.ID != next.Form.ID)
        {
            // Star Count
            EnhanceInfo starCountInfo = NewRarityInfo(next);
            if (starCountInfo != null)
                result.Add(starCountInfo);

            // Get New Moves
            List<EnhanceInfo> newMovesInfo = NewMovesInfo(current, next);
            // New moves take precedence, and the move-level entry appears only when no move was
            // gained. For example, current moves [A, null] and next moves [A, B] give one NewMove
            // entry for B and no move-level entry.
            if (newMovesInfo.Count > 0) result.AddRange(newMovesInfo);
            else
            {
                // New Move Level Info
                starCountInfo = NewMoveLevelInfo(next);
                if (starCountInfo != null)
                    result.Add(starCountInfo);
            }

            // Trainer Slot Count
            result.AddRange(NewTrainerSlotInfo(current, next));
        }

        return result;
    }

    protected static EnhanceInfo NewRarityInfo(WrestlerItem _next)
    {
        string title = KFFLocalization.Get("!!ROSTER_ENHANCE_RARITY_INFO");
        // Placeholders are replaced literally, so a localized string without a token is left
        // unchanged.
        title = title.Replace("<star_count>", _next.Form.Rarity.ToString());
        title = title.Replace("<tier>", _next.Form.Tier.ToLocalizedString());

        string body = KFFLocalization.Get("!!ROSTER_ENHANCE_RARITY_INFO_DESC");
        body = body.Replace("<max_level>", _next.MaxLevel.ToString());

        return new EnhanceInfo(EnhanceInfo.InfoType.MaxLevel, title, body);
    }

    protected static List<EnhanceInfo> NewMovesInfo(WrestlerItem _current, WrestlerItem _next)
    {
        List<EnhanceInfo> result = new List<EnhanceInfo>();
        List<AbilityItem> newMoves = new List<AbilityItem>();

        // Indexes into the current wrestler's cards use the next wrestler's length, so the current
        // array must be at least as long. Only slots that are empty now and filled next count;
        // replacing one move with another in the same slot produces no entry.
        for (int i = 0; i < _next.InnateCards.Length; i++)
        {
            if (_current.InnateCards[i] == null && _next.InnateCards[i] != null)
            {
                string title = KFFLocalization.Get("!!ROSTER_ENHANCE_NEW_MOVE_INFO");
                title = title.Replace("<new_move>", _next.InnateCards[i].Form.Name);
                string body = _next.InnateCards[i].GetParsedDescription();

                result.Add(new EnhanceInfo(EnhanceInfo.InfoType.NewMove, title, body));
            }
        }

        return result;
    }

    protected static EnhanceInfo NewMoveLevelInfo(WrestlerItem _next)
    {
        string title = KFFLocalization.Get("!!ROSTER_ENHANCE_NEW_MOVE_LEVEL_INFO");
        string body = KFFLocalization.Get("!!ROSTER_ENHANCE_NEW_MOVE_LEVEL_INFO_DESC");
        // Uses the first innate card's maximum level at the next state, so slot 0 must hold a
        // card.
        body = body.Replace("<max_level>", _next.InnateCards[0].AbilityMaxLevel(_next).ToString());

        return new EnhanceInfo(EnhanceInfo.InfoType.NewMoveLevel, title, body);
    }

    protected static List<EnhanceInfo> NewTrainerSlotInfo(WrestlerItem _current, WrestlerItem _next)
    {
        List<EnhanceInfo> result = new List<EnhanceInfo>();

        int currentTSlot = MiscParams.GetTrainerSlotCountForWrestler(_current.Form);
        int nextTSlot = MiscParams.GetTrainerSlotCountForWrestler(_next.Form);
        // For example, 1 slot now and 3 next gives a difference of 2: the body reads "2" and
        // BadgeCount is 2. Equal or fewer slots yield an empty list.
        int diffTSlot = nextTSlot - currentTSlot;

        if (diffTSlot > 0)
        {
            // Get Title & Body
            string title = KFFLocalization.Get("!!ROSTER_ENHANCE_NEW_TRAINER_SLOT_INFO");
            string body = KFFLocalization.Get("!!ROSTER_ENHANCE_NEW_TRAINER_SLOT_INFO_DESC");
            body = body.Replace("<value>", diffTSlot.ToString());

            EnhanceInfo einfo = new EnhanceInfo(EnhanceInfo.InfoType.NewTrainerSkill, title, body);
            einfo.BadgeCount = diffTSlot;
            result.Add(einfo);
        }

        return result;
    }

    protected static List<EnhanceInfo> NewTrainerSkilleInfo(WrestlerItem _current, WrestlerItem _next)
    {
        List<EnhanceInfo> result = new List<EnhanceInfo>();

        List<TrainerBuffs> buffList = TrainerDataManager.Instance.GetTrainerBuffList(_current, TrainerData.TrainerType.User);
        List<BuffData> newBuffs = new List<BuffData>();

        // Current Talent & Next Talent
        int current = _current.Talent;
        int next = _next.Talent;

        // Walks the tiers from last to first. A tier is included when current talent ≤ tier talent
        // < next talent; for example, talent 2 to 4 includes tiers 2 and 3 but not 1 or 4.
        // Contains drops a buff already gathered from another tier.
        for (int i = buffList.Count - 1; i >= 0; i--)
        {
            TrainerBuffs tBuff = buffList[i];

            if (current > tBuff.Talent)
                continue;

            if (next > tBuff.Talent)
                foreach (BuffData buffs in tBuff.Buffs)
                {
                    if (newBuffs.Contains(buffs)) continue;
                    newBuffs.Add(buffs);
                }
        }

        foreach (BuffData buf in newBuffs)
        {
            string t = KFFLocalization.Get("!!ROSTER_ENHANCE_NEW_BUFF_INFO");
            t = t.Replace("<talent>", buf.MinTalent.ToString());
            // Each buff becomes a NewTrainerSkill entry whose title shows the buff's minimum
            // talent.
            result.Add(new EnhanceInfo(EnhanceInfo.InfoType.NewTrainerSkill, t, buf.Desc));
        }

        return result;
    }

    #endregion

    #region Popuate

    public void Populate()
    {
        // Cleared first so that no earlier text remains when there is no wrestler.
        Description.text = string.Empty;

        if (mCurrentWrestler != null)
        {
            CanEvo = mCurrentWrestler.CanEvolve();
            CanAwakening = mCurrentWrestler.CanAwakening();

            // Update Description
            string desc = KFFLocalization.Get("!!ROSTER_ENHANCE_INFO_DESC");
            desc = desc.Replace("<ss_name>", mCurrentWrestler.Form.Name);
            desc = desc.Replace("<ss_title>", mCurrentWrestler.Form.Title);
            desc = desc.Replace("<level>", mCurrentWrestler.MaxLevel.ToString());

            // Evolution wins over awakening. If neither applies, the <enhance> token stays in the
            // text.
            if (CanEvo) desc = desc.Replace("<enhance>", KFFLocalization.Get("!!ROSTER_ENHANCE_INFO_EVO"));
            else if (CanAwakening) desc = desc.Replace("<enhance>", KFFLocalization.Get("!!ROSTER_ENHANCE_INFO_ENHANCE"));

            Description.text = desc;
        }

        GameObject root = TileGrid_Root;
        // More than 4 entries, for example 5, switch to the scrollable grid; 4 or fewer use the
        // fixed grid.
        if (EnhanceElementList.Count > 4)
            root = ScrollableTileGrid_Root;

        // Populate All of the enhances
        foreach (EnhanceInfo elm in EnhanceElementList)
        {
            // Create the new tile
            EnhanceInfoTileController tile = CreateNewTile(root);

            tile.Populate(elm.IconSprite, elm.Title, elm.Body);
        }

        // Only the chosen root is activated, after its tiles exist. The other root is left as it
        // was.
        root.SetActive(true);
    }

    protected EnhanceInfoTileController CreateNewTile(GameObject _parent)
    {
        EnhanceInfoTileController controller = null;

        // Returns null if instantiation gives no object or the object has no
        // EnhanceInfoTileController.
        GameObject obj = _parent.InstantiateAsChild(Tile_Prefab);
        if (obj != null)
            controller = obj.GetComponent<EnhanceInfoTileController>();
        return controller;
    }

    #endregion

    #region Callbacks

    public void OnClickClose()
    {
        // Closing goes through the base screen's Back.
        Back();
    }

    #endregion
}
