/*
 * Shows a detail screen for the save data's current wrestler. Setup caches that wrestler, then
 * PushRoutine fills the name, title, bio, stats, class and era labels and logos, and rebuilds a
 * tile grid from the wrestler's stable entries before returning the base push routine. Entries
 * whose IDs start with "Rarity_" are skipped in both passes. Setup has to run before PushRoutine
 * because every field reads the cached wrestler. The public handlers close the screen, show or
 * hide the era panel, or queue a poster screen for the same wrestler.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class RosterSuperstarFullViewDetailsController : UIScreen
{
    [Header("Roster Superstar Full View Details")]
    [SerializeField]
    private GameObject EraAndStableParent;
    [SerializeField]
    private GridLayoutGroup EraAndStableTileGrid;
    [SerializeField]
    private GameObject EraAndStableTilePrefab;
    [SerializeField]
    private WrestlerTileScript mWrestlerTile;
    [SerializeField]
    private LORNETIAText mTextDetailName;
    [SerializeField]
    private LORNETIAText mTextDetailSubTitle;
    [SerializeField]
    private LORNETIAText mTextEraSubTitle;
    [SerializeField]
    private LORNETIAText mTextBio;
    [SerializeField]
    private LORNETIAText mTextClass;
    [SerializeField]
    private LORNETIAText mTextEra;
    [SerializeField]
    private Image mImageClass;
    [SerializeField]
    private Image mImageEra;

    [SerializeField]
    private LORNETIAText[] mTextStats;

    // Wrestler References
    private WrestlerItem mWrestler;

    public override void Setup()
    {
        // The wrestler cached here is what PushRoutine, SetGemStatsToCurrWrestler and
        // OnClickPoster all read.
        mWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        TweenAutomatically = true;

        SetGemStatsToCurrWrestler();

        mWrestlerTile.TileMode = WrestlerTileMode.Default;
        mWrestlerTile.Populate(mWrestler);

        mTextDetailName.text = mWrestler.Form.Name;
        mTextDetailSubTitle.text = mWrestler.Form.Title;
        // The title, era subtitle and class text all take their color from the first innate card,
        // so InnateCards needs at least one entry here.
        mTextDetailSubTitle.color = mWrestler.InnateCards[0].Form.GetGemColorForText();
        mTextEraSubTitle.color = mWrestler.InnateCards[0].Form.GetGemColorForText();
        mTextClass.color = mWrestler.InnateCards[0].Form.GetGemColorForText();
        mTextBio.text = LORNETIALocalization.Get(mWrestler.Form.Bio);

        string era = string.Empty;
        string clazz = string.Empty;

        // IDs starting with "Color" count as class entries and IDs starting with "Era" as era
        // entries. Their looked-up names are joined with " / ", so two class entries named A and B
        // give "A / B". "Stable" IDs match but do nothing in this pass.
        foreach (EraAndStableData data in mWrestler.Form.Stables)
        {
            if (data != null)
            {
                if (Regex.IsMatch(data.ID, "^Rarity_"))
                    continue;
                if (Regex.IsMatch(data.ID, "^Color"))
                {
                    // class
                    EraAndStableData newData = EraAndStableDataManager.Instance.GetData(data.ID, true);
                    if(newData != null)
                    {
                        if (clazz.Length <= 0)
                        {
                            clazz = newData.Name;
                        }
                        else
                        {
                            clazz = clazz + " / " + newData.Name;
                        }
                        // Every matching entry overwrites the logo, so the class image shows the
                        // last class entry that resolved.
                        mImageClass.sprite = LORNETIAResourceManager.Instance.LoadResource
                            (newData.LogoTexture, typeof(Sprite)) as Sprite;
                    }
                }
                else if (Regex.IsMatch(data.ID, "^Era"))
                {
                    // era
                    EraAndStableData newData = EraAndStableDataManager.Instance.GetData(data.ID, true);
                    if (newData != null)
                    {
                        if(era.Length <= 0)
                        {
                            era = newData.Name;
                        }
                        else
                        {
                            era = era + " / " + newData.Name;
                        }
                        // As with the class logo, the last era entry that resolved sets the era
                        // image.
                        mImageEra.sprite = LORNETIAResourceManager.Instance.LoadResource
                            (newData.LogoTexture, typeof(Sprite)) as Sprite;
                    }
                }
                else if (Regex.IsMatch(data.ID, "^Stable"))
                {
                    // stable
                }
            }
        }

        // The joined string is localized as one key. If no entry matched, an empty string is
        // passed.
        mTextClass.text = LORNETIALocalization.Get(clazz);
        mTextEra.text = LORNETIALocalization.Get(era);


        // This reads the current wrestler from save data again rather than using mWrestler.
        WrestlerItem currWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
        if(EraAndStableTileGrid != null)
        {
            // Clearing first keeps repeated pushes from stacking duplicate tiles.
            EraAndStableTileGrid.transform.DestroyAllChildren();

            foreach (EraAndStableData data in currWrestler.Form.Stables)
            {
                if (data != null)
                {
                    if (Regex.IsMatch(data.ID, "^Rarity_"))
                        continue;

                    // One tile is made for each non-null, non-rarity entry, so class, era and
                    // stable entries all appear.
                    GameObject tile = EraAndStableTileGrid.transform.InstantiateAsChild(EraAndStableTilePrefab);
                    EraAndStableTileScript tileScipt = tile.GetComponent<EraAndStableTileScript>();
                    tileScipt.Populate(data);
                }
            }
        }

        // The base routine runs only after every field is set, with TweenAutomatically already
        // enabled.
        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }

    public void OnClickBack()
    {
        CloseScreen();
    }

    /// <summary>
    /// Only indices 1 and 4 through 8 are written, so mTextStats needs at least nine elements. The
    /// other slots keep their existing text.
    /// </summary>
    private void SetGemStatsToCurrWrestler()
    {
        mTextStats[1].text = mWrestler.ATK.ToString(); // ATK
        mTextStats[4].text = mWrestler.PWR.ToString(); // PWR
        mTextStats[5].text = mWrestler.AGI.ToString(); // AGI
        mTextStats[6].text = mWrestler.TEC.ToString(); // TEC
        mTextStats[7].text = mWrestler.RES.ToString(); // RES
        mTextStats[8].text = mWrestler.CHT.ToString(); // CHT
    }


    public void ToggleEraInformation()
    {
        if(EraAndStableParent != null)
        {
            // This toggle is based on activeInHierarchy, so if an ancestor is inactive the panel
            // reads as hidden and is set active.
            EraAndStableParent.SetActive(!EraAndStableParent.activeInHierarchy);
        }
    }

    // Poster detail screen button
    public void OnClickPoster()
    {
        ScreenInfo info = new ScreenInfo();
        // The poster screen gets the cached wrestler under the key "wrestler".
        info.Add("wrestler", mWrestler);

        Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_poster_detail"), info);
    }
}
