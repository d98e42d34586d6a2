/*
 * Shows the results of a fight card run and animates the reward track. PushRoutine reads the
 * FightCard and quit flag from the ScreenInfo. It tints themed images with the card's colours,
 * loads the logo, portrait and skyline textures, and fills the headline, matches-won, talent, HP
 * and points text. PopulateTiles builds or reuses one tile per reward item against the league's
 * quests and marks each as collected, next match or locked. AnimateProgress then plays the active
 * tiles' tweens from the bottom up, scrolls the list partway through, and only afterwards
 * registers OnClickContinue as the back call. An exit-fight-card server op runs either during the
 * push (on quit) or on continue (otherwise).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Multiplayer;

public class FightClubResultsScript : UIScreen
{
    public const string prefabName = "frontEnd_fight_card_results";

    /// <summary>
    /// Keys looked up in the ScreenInfo given to PushRoutine: the FightCard being shown and whether
    /// the run ended by quitting.
    /// </summary>
    public const string infoCurrentFightCard = "currentFightCard";
    public const string infoIsQuit = "isQuit";

    /// <summary>
    /// Assigned in PushRoutine from the ScreenInfo; PopulateTiles also fetches it from
    /// FightCardManager by league ID if it is still null.
    /// </summary>
    private FightCard currentFightCard;

    public Text resultHeadlineText;
    public Text pointsEarnedText;
    public Text matchesWonText;
    public Text hpLeftText;
    public Text totalTalentText;
    public Text increaseTalentText;

	public UnityEngine.UI.Image OTAEventLogo;
	public UnityEngine.UI.Image skylineImage;
    public Image[] skylineGenericImage;
    public Image tiledBorderImage;
    public Image[] wrestlerPortraits;
    public Material desatMat;

    public GameObject prizeTilePrefab;
    public Transform prizeListParent;
    public ScrollRect prizesScroller;

    public Image[] BGColor1Images;
    public Image[] BGColor2Images;
    public Image[] AccentColor1Images;
    public Image[] AccentColor2Images;
    public Image[] DarkFadeImages;
    public GameObject rewardTileRoot;
    public GameObject rewardTilePrefab;

    [Header("Display FX")]
    public GameObject splashFXPrefab;
    public GameObject splashFXParent;
    public GameObject fireFXPrefab;
    public GameObject fireFXParent;
    public UITweenController headerTween;
    public float introTweenLength;

    private List<FightCardRewardsData> mRewardsData = null;
    private FightCardRewardsData mTierRewardsData = null;
    /// <summary>
    /// Serves both as the count of matches won and as the quest index of the next match. It is -1
    /// when no ScreenInfo was given, which makes every tile Locked.
    /// </summary>
    private int mRewardCurrentUnlockedIndex = -1;

    private int mCurrentTier;
    private int mCurrentTalentMin;
    private int mCurrentTalentMax;
    private int mCurrentRewardsDataIndex;
    private LeagueData mCurrentLeague;
    /// <summary>
    /// Pool of reward tiles, one slot per reward item, reused across PopulateTiles calls; slots
    /// beyond the current item count are hidden rather than destroyed.
    /// </summary>
    List<FightClubRewardsTileScript> mTiles = null;
    /// <summary>
    /// Collected and next-match tiles in population order, which runs from the highest quest index
    /// down, so index 0 is the topmost active tile and the last entry is quest 0.
    /// </summary>
    List<FightClubRewardsTileScript> mActiveTiles = null;
    List<QuestData> mQuests = null;
    /// <summary>
    /// Level-0 WrestlerItem built from a quest loadout's wrestler ID, picked in PopulateTiles and
    /// passed to the achievement check.
    /// </summary>
    WrestlerItem mBossSS = null;
    /// <summary>
    /// While true, Update pins the prize list to the bottom every frame.
    /// </summary>
    bool lockScrollerToBottom = false;

    /// <summary>
    /// Decides where the exit server op is sent: during PushRoutine when true, from OnClickContinue
    /// when false.
    /// </summary>
    protected bool isQuit = false;

    public override void Setup() { }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        Sprite logoSpr = null;

        if (info != null)
        {
            // All of the following steps read this card.
            currentFightCard = info.TryGet<FightCard>(infoCurrentFightCard);

            mQuests = currentFightCard.League.Quests;

            // A null tier skips tile population and hides the next-tier callout, and it leaves
            // mTiles null so no progress animation starts.
            mTierRewardsData = currentFightCard.GetRewardTier();

            mRewardCurrentUnlockedIndex = currentFightCard.GetNextUnlockedQuestIndex();

            // Each colour array is optional, and null entries inside it are skipped; the four
            // arrays take the card's two primary and two secondary colours.
            if (BGColor1Images != null)
            {
                for (int i = 0; i < BGColor1Images.Length; i++)
                {
                    if (BGColor1Images[i])
                    {
                        BGColor1Images[i].color = currentFightCard.Data.PrimaryColor_1;
                    }
                }
            }

            if (BGColor2Images != null)
            {
                for (int i = 0; i < BGColor2Images.Length; i++)
                {
                    if (BGColor2Images[i])
                    {
                        BGColor2Images[i].color = currentFightCard.Data.PrimaryColor_2;
                    }
                }
            }

            if (AccentColor1Images != null)
            {
                for (int i = 0; i < AccentColor1Images.Length; i++)
                {
                    if (AccentColor1Images[i])
                    {
                        AccentColor1Images[i].color = currentFightCard.Data.SecondaryColor_1;
                    }
                }
            }

            if (AccentColor2Images != null)
            {
                for (int i = 0; i < AccentColor2Images.Length; i++)
                {
                    if (AccentColor2Images[i])
                    {
                        AccentColor2Images[i].color = currentFightCard.Data.SecondaryColor_2;
                    }
                }
            }

            if (DarkFadeImages != null)
            {
                for (int i = 0; i < DarkFadeImages.Length; i++)
                {
                    if (DarkFadeImages[i])
                    {
                        // Shifts the luminance of each image's existing colour by -0.72 through
                        // HSVColorUtility instead of assigning a card colour.
                        DarkFadeImages[i].color = HSVColorUtility.ModulateLuminanceByPercent(DarkFadeImages[i].color, -0.72f);
                    }
                }
            }

            // The logo is loaded only when the card names an OTA image; otherwise it is hidden.
            if (OTAEventLogo != null && !string.IsNullOrEmpty(currentFightCard.Data.BattleHubImageOTA))
            {
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(currentFightCard.Data.BattleHubImageOTA, OTAEventLogo);
            }
            else if (OTAEventLogo != null)
            {
                OTAEventLogo.gameObject.SetActive(false);
            }

            if (mTierRewardsData != null)
            {
                PopulateTiles(mTierRewardsData);
            }

            // Collects portrait IDs for non-null wrestlers only, so the list is compacted. Empty
            // wrestler slots leave no gaps in the portrait row.
            List<string> tWrestlersAtlasID = new List<string>();
            for (int i = 0; i < currentFightCard.Wrestlers.Length; i++)
            {
                if (currentFightCard.Wrestlers[i] != null)
                {
                    tWrestlersAtlasID.Add(currentFightCard.Wrestlers[i].PortraitTextureBig);
                }
            }

            // Portraits beyond the wrestler count are hidden. Shown ones have their alpha reset to
            // 1 before their texture loads.
            for (int i = 0; i < wrestlerPortraits.Length; i++)
            {
                if (i < tWrestlersAtlasID.Count)
                {
                    if (wrestlerPortraits[i] != null)
                    {
                        wrestlerPortraits[i].SetAlpha(1f);
                        wrestlerPortraits[i].gameObject.SetActive(true);
                        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(tWrestlersAtlasID[i], wrestlerPortraits[i]);
                    }
                }
                else
                {
                    wrestlerPortraits[i].gameObject.SetActive(false);
                }
            }

            matchesWonText.text = mRewardCurrentUnlockedIndex.ToString();
            // The "well done" headline appears only when the next unlocked index equals the quest
            // count, meaning every match was won.
            if (mRewardCurrentUnlockedIndex == currentFightCard.League.Quests.Count)
            {
                resultHeadlineText.text = LORNETIALocalization.Get("!!FC_RESULTS_WELL_DONE");
            }
            else
            {
                resultHeadlineText.text = LORNETIALocalization.Get("!!FC_RESULTS_NOT_BAD");
            }

            // Sums talent, max HP and current HP over the non-null wrestlers; CurrentHP is cast to
            // int per wrestler before it is added.
            int starTeamTalent = 0;
            int lockedTotalTalent = currentFightCard.LockedTotalTalent;
            int maxHP = 0;
            int totalHP = 0;
            for (int i = 0; i < currentFightCard.Wrestlers.Length; i++)
            {
                if (currentFightCard.Wrestlers[i] != null)
                {
                    starTeamTalent += currentFightCard.Wrestlers[i].Talent;
                    maxHP += currentFightCard.Wrestlers[i].HP;
                    totalHP += (int)currentFightCard.Wrestlers[i].CurrentHP;
                }
            }

            // A nonzero locked total replaces the summed talent for both the displayed total and
            // the points formula below.
            if (lockedTotalTalent != 0)
            {
                totalTalentText.text = lockedTotalTalent.ToString();
                starTeamTalent = lockedTotalTalent;
            }
            else
            {
                totalTalentText.text = starTeamTalent.ToString();
            }

            // With no reward tier there is no next tier to call out.
            int talentTillNextTier = mTierRewardsData != null ? mTierRewardsData.MaxTalent - starTeamTalent : 0;

            // Example: a tier MaxTalent of 500 with team talent 420 shows a callout of 80. A
            // result of zero or less hides the text.
            if (talentTillNextTier > 0)
            {
                increaseTalentText.text = LORNETIALocalization.Get("!!FC_RESULTS_CALLOUT_NEXT_TIER").Replace("{0}", talentTillNextTier.ToString());
            }
            else
            {
                increaseTalentText.gameObject.SetActive(false);
            }

            // Rounded HP percentage. Example: 150 current HP of 200 max gives 75, shown as "75%".
            float percHpLeft = Mathf.RoundToInt((totalHP * 1.0f) / (maxHP * 1.0f) * 100.0f);
            hpLeftText.text = percHpLeft.ToString() + "%";

            isQuit = info.TryGet<bool>(infoIsQuit);
            if (isQuit)
            {
                bool docallServer = false;
                // On quit, the server is told only when the card's time has run out or the card
                // was joined.
                if (currentFightCard.GetTimeRemaining() <= 0)
                {
                    docallServer = true;
                }
                else if (currentFightCard.Joined)
                {
                    docallServer = true;
                }

                if (docallServer)
                {
                    TFServerOp op = Multiplayer.Multiplayer.ExitFightCard(Singleton<SessionManager>.Instance.theSession, currentFightCard.Data.ID, null);
                    // The EXIT_FIGHT_CARD handler is registered with the op before op.Execute().
                    // On response it applies the quit state and flushes opponent health, without
                    // leaving the screen.
                    Singleton<ICMultiplayer>.Instance.BlockTillMessage(
                        ICMPMessageType.EXIT_FIGHT_CARD,
                        (messType) =>
                        {
                            currentFightCard.ApplyQuitState(isQuit);
                            currentFightCard.FlushOpponentHealth();
                            return true;
                        },
                        op);
                    op.Execute();
                }
            }
            else
            {
                bool isUnlocked = false;
                // Event points are computed and reported only when the next unlocked index has
                // reached the quest count.
                if (mRewardCurrentUnlockedIndex >= currentFightCard.League.Quests.Count)
                {
                    isUnlocked = true;
                }

                if (isUnlocked)
                {
                    // Example: 5 matches won, talent 425 and 75% HP give 5000 + 42 (integer
                    // division) + 750 = 5792.
                    int eventPoints = (mRewardCurrentUnlockedIndex * 1000) + (starTeamTalent/10) + Mathf.FloorToInt(percHpLeft/100.0f * 1000);
                    pointsEarnedText.text = eventPoints.ToString();
                    // mBossSS is set only while tiles are populated, so it stays null without reward
                    // tier data or opponents.
                    GameAchievementDataDataManager.Instance.CheckFC_FactionMS(currentFightCard.League, eventPoints, mBossSS != null ? mBossSS.Form.ID : null);
                }
            }

            LeagueData currentLeague = currentFightCard.League;

            // The background theme comes from map template node 0 of the league. "Orlando_Tut"
            // maps to "Orlando", a null theme maps to "Generic", and any other theme name is used
            // as given in the skyline path.
            MapNodeTemplateData mapNodeTD = Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(currentLeague.ID, 0);
            if (mapNodeTD != null)
            {
                string BGTheme = mapNodeTD.BGTheme;

                switch (BGTheme)
                {
                    case "Orlando_Tut":
                        BGTheme = "Orlando";
                        break;
                    case null:
                        BGTheme = "Generic";
                        break;
                    default:
                        break;
                }

                string skyLinePath = "UI/Skylines/Skyline_" + BGTheme;
                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(skyLinePath, skylineImage);

                // Every non-null generic skyline image gets the Generic skyline, whatever the
                // league's theme.
                foreach (var genericSkyline in skylineGenericImage)
                {
                    if (genericSkyline != null)
                    {
                        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage("UI/Skylines/Skyline_Generic", genericSkyline);
                    }
                }
            }
        }
        else
        {
            // With no ScreenInfo the card is not read, and the -1 index marks every tile as not
            // reached.
            mRewardCurrentUnlockedIndex = -1;
        }

        // A vertical normalized position of 0 is the bottom of the ScrollRect, where quest 0's
        // tile sits.
        prizesScroller.verticalNormalizedPosition = 0;

        // mTiles is non-null only if PopulateTiles has run, so the progress animation needs reward
        // tier data.
        if (mTiles != null)
        {
            StartCoroutine(AnimateProgress());
        }

        if(headerTween != null)
        {
            StartCoroutine(AnimateHeader());
        }

        // The animation coroutines are started before the base push routine is awaited.
        yield return base.PushRoutine(info);
    }

    /// <summary>
    /// Linear search for the first non-null rewards entry whose Tier matches. It returns -1 when
    /// there is no match or mRewardsData is null.
    /// </summary>
    int GetRewardsIndex(int tier)
    {
        if (mRewardsData != null)
        {
            for (int i = 0; i < mRewardsData.Count; i++)
            {
                if (mRewardsData[i] != null)
                {
                    if (mRewardsData[i].Tier == tier)
                    {
                        return i;
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Builds the reward track bottom-up from data.Items, pairing item i with quest (count - 1 -
    /// i). It also classifies each tile against mRewardCurrentUnlockedIndex. mQuests must hold at
    /// least as many entries as data.Items.
    /// </summary>
    void PopulateTiles(FightCardRewardsData data)
    {
        if (mTiles == null)
        {
            mTiles = new List<FightClubRewardsTileScript>();
        }

        if (mActiveTiles == null)
        {
            mActiveTiles = new List<FightClubRewardsTileScript>();
        }
        // Each populate classifies the tiles and finds the boss anew from the card's progress.
        mActiveTiles.Clear();
        mBossSS = null;

        int questCount = 0;
        if (data != null)
        {
            questCount = data.Items.Length;
            for (int i = 0; i < questCount; i++)
            {
                FightClubRewardsTileScript tile;
                // A reused tile is reset to Unset so the classification below runs again. A
                // destroyed slot is replaced in place by a new tile.
                if (i < mTiles.Count)
                {
                    tile = mTiles[i];
                    if (tile)
                    {
                        tile.gameObject.SetActive(true);
                        tile.state = FightClubRewardsTileScript.State.Unset;
                    }
                    else
                    {
                        FightClubRewardsTileScript newTile = CreateTile();
                        mTiles[i] = newTile;
                        tile = newTile;
                    }
                }
                else
                {
                    // CreateTile can return null, in which case this item gets no tile and is
                    // skipped.
                    mTiles.Add(tile = CreateTile());
                }

                if (tile)
                {

                    // Reversed order: with 5 items, i = 0 uses mQuests[4], so the highest quest is
                    // populated first.
                    QuestData currentQuestData = mQuests[(questCount - i - 1)];
                    List<QuestLoadoutData> loadOut = currentQuestData.SetLoadouts;
                    List<Sprite> opponentSprites = new List<Sprite>();
                    List<WrestlerItem> opponents = new List<WrestlerItem>();
                    List<Sprite> victorySprites = null;
                    if (currentFightCard == null)
                    {
                        currentFightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(currentQuestData.League.ID);
                    }
                    // Victory portraits are built only if the card records winners for this quest;
                    // otherwise null is passed to the tile.
                    if (currentFightCard != null && currentFightCard.VictoriousSuperStars.ContainsKey(currentQuestData.ID))
                    {
                        victorySprites = new List<Sprite>();
                        List<WrestlerItem> winningWrestler = currentFightCard.VictoriousSuperStars[currentQuestData.ID];
                        foreach (WrestlerItem winner in winningWrestler)
                        {
                            Sprite lSprite = SharedSpritesHolder.Instance.GetWrestlerPortrait(winner.Form);
                            victorySprites.Add(lSprite);
                        }
                    }

                    // The boss candidate is the loadout wrestler, not the opponent itself. Quests
                    // are processed from the highest index, so the boss comes from the highest
                    // quest whose first opponent is non-null.
                    for (int eachLoadoutInd = 0; eachLoadoutInd < loadOut.Count; ++eachLoadoutInd)
                    {
                        QuestLoadoutData qld = loadOut[eachLoadoutInd];
                        string wrestlerID = qld.WrestlerID;
                        WrestlerItem finalWrestlerItem = new WrestlerItem(wrestlerID, 0);
                        if (currentFightCard != null && currentFightCard.Opponents != null && currentFightCard.Opponents.ContainsKey(currentQuestData.ID))
                        {
                            opponents = currentFightCard.Opponents[currentQuestData.ID];
                            foreach (WrestlerItem lWrestler in opponents)
                            {
                                Sprite lSprite = SharedSpritesHolder.Instance.GetWrestlerPortrait(lWrestler.Form);
                                opponentSprites.Add(lSprite);
                            }
                        }

                        // opponents stays an empty list when the Opponents map lacks this quest's ID.
                        if (opponents.Count > 0 && opponents[0] != null && mBossSS == null)
                        {
                            mBossSS = finalWrestlerItem;
                        }
                    }

                    // Same reversed index as above; the tile for the highest index is flagged as
                    // the last one.
                    int questIndex = (questCount - 1) - i;
                    tile.Populate(questIndex, data.Items[questIndex], currentFightCard.Data.PrimaryColor_1, currentFightCard.Data.PrimaryColor_2, currentFightCard.Data.SecondaryColor_2, (questIndex == questCount - 1), opponentSprites, victorySprites, opponents, null, true);
                    // Every tile, fresh or reused, is classified here.
                    if (tile.state == FightClubRewardsTileScript.State.Unset)
                    {
                        // Example: unlocked index 2 with 5 items makes quests 0 and 1 Collected,
                        // quest 2 NextMatch and quests 3 and 4 Locked. Only the first three join
                        // mActiveTiles.
                        if (mRewardCurrentUnlockedIndex != -1)
                        {
                            if (questIndex == mRewardCurrentUnlockedIndex)
                            {
                                tile.state = FightClubRewardsTileScript.State.NextMatch;
                                mActiveTiles.Add(tile);
                            }
                            else if (questIndex < mRewardCurrentUnlockedIndex)
                            {
                                tile.state = FightClubRewardsTileScript.State.Collected;
                                mActiveTiles.Add(tile);
                            }
                            else
                            {
                                tile.state = FightClubRewardsTileScript.State.Locked;
                            }
                        }
                        else
                        {
                            tile.state = FightClubRewardsTileScript.State.Locked;
                        }
                    }
                }
            }
        }

        // Hides pooled tiles left over from a larger earlier population; destroyed entries are
        // skipped.
        for (int i = questCount; i < mTiles.Count; i++)
        {
            if (mTiles[i])
            {
                mTiles[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Instantiates the tile prefab under rewardTileRoot. It returns null if either reference is
    /// missing or the instance lacks a FightClubRewardsTileScript.
    /// </summary>
    FightClubRewardsTileScript CreateTile()
    {
        FightClubRewardsTileScript output = null;
        if (rewardTileRoot && rewardTilePrefab)
        {
            GameObject newTile = rewardTileRoot.InstantiateAsChild(rewardTilePrefab);
            if (newTile)
            {
                output = newTile.GetComponent<FightClubRewardsTileScript>();
            }
        }

        return output;
    }

    /// <summary>
    /// When the screen uses an intro tween, the header waits introTweenLength before playing, so it
    /// starts after the intro.
    /// </summary>
    IEnumerator AnimateHeader()
    {
        headerTween.ResetToBeginning();
        if(IntroTween)
        {
            yield return new WaitForSeconds(introTweenLength);
        }

        headerTween.Play();
    }

    /// <summary>
    /// After a 1-second delay, plays each active tile's tween from the bottom (quest 0) upward,
    /// waiting each tile's tweenDuration. It starts ScrollWhileAnim once the played tiles have
    /// filled the viewport.
    /// </summary>
    IEnumerator AnimateProgress()
    {
        yield return new WaitForSeconds(1.0f);
        prizesScroller.verticalNormalizedPosition = 0f;

        float scrollHeight = prizesScroller.viewport.GetHeight();
        RectTransform tileTrans = null;
        // 138 is the fallback tile height when there are no active tiles to measure.
        float tileHeight = 138.0f;
        if (mActiveTiles.Count > 0)
        {
            tileTrans = (mActiveTiles[0].GetComponent<Transform>() as RectTransform);
            tileHeight = tileTrans.GetHeight();
        }

        // Example: a 700-high viewport with 138-high tiles fits 5 tiles. With 8 active of 10
        // total, skipIndex is 3, scrolling starts at i == 3, and it ends at position 0.8.
        int scrollStartIndex = Mathf.FloorToInt(scrollHeight / tileHeight);
        int scrollEndIndex = mActiveTiles.Count;
        int skipIndex = scrollEndIndex - scrollStartIndex;
        float scrollEndPos = (float)mActiveTiles.Count / (float)mTiles.Count;

        for (int i = mActiveTiles.Count - 1; i >= 0; --i)
        {
            FightClubRewardsTileScript tile = mActiveTiles[i];
            // The first tile played is quest 0. When it is the only active tile, it plays the
            // victory tween only if the next unlocked index equals the active count, so no
            // NextMatch tile exists.
            if (i == (mActiveTiles.Count - 1))
            {
                if (mActiveTiles.Count == 1)
                {
                    int nextUnlockedQuest = currentFightCard.GetNextUnlockedQuestIndex();
                    if (nextUnlockedQuest == mActiveTiles.Count)
                    {
                        tile.FirstNodeVictoryTween.Play();
                        tile.ShowRevealSequence(true);
                    }
                    else
                    {
                        tile.FirstNodeStopTween.Play();
                        tile.ShowRevealSequence(false, true);
                    }
                }
                else
                {
                    tile.FirstNodeContTween.Play();
                    tile.ShowRevealSequence(true);
                }
            }
            else if (i == 0)
            {
                int nextUnlockedQuest = currentFightCard.GetNextUnlockedQuestIndex();
                if (nextUnlockedQuest == mActiveTiles.Count)
                {
                    tile.FinalNodeVictoryTween.Play();
                    tile.ShowRevealSequence(true);
                }
                else
                {
                    tile.CurrentNodeTween.Play();
                    tile.ShowRevealSequence(false, true);
                }
            }
            else
            {
                tile.MiddleNodeTween.Play();
                tile.ShowRevealSequence(true);
            }

            // Scrolling starts when the tiles played so far fill the viewport, so the remaining
            // tiles scroll into view as they animate.
            if (i == (mActiveTiles.Count - scrollStartIndex))
            {
                StartCoroutine(ScrollWhileAnim(scrollEndPos, skipIndex));
            }

            yield return new WaitForSeconds(tile.tweenDuration);
        }
        // The back call is registered only after every active tile has animated; CloseScreen
        // removes it.
        Singleton<BackButtonManager>.Instance.AddBackCall(OnClickContinue);
    }

    /// <summary>
    /// Eases the list from the bottom to endPos over skipIndex tile durations. Timing uses the
    /// first active tile's tweenDuration and Time.deltaTime, one step per frame.
    /// </summary>
    IEnumerator ScrollWhileAnim(float endPos, int skipIndex)
    {
        float scrollTime = skipIndex * mActiveTiles[0].tweenDuration;
        float totaltime = 0f;

        while (totaltime <= scrollTime)
        {
            totaltime += Time.deltaTime;
            float scrollAmount = Mathf.SmoothStep(0f, endPos, totaltime / scrollTime);
            prizesScroller.verticalNormalizedPosition = scrollAmount;
            yield return null;
        }
    }

    /// <summary>
    /// Flags the fight mode select screen, if present, to refresh its fight card when it regains
    /// focus.
    /// </summary>
    public void OnClickContinue()
    {
        FightModeSelectController fightModeToRefocus = Singleton<UIManager>.Instance.TryGetScreen<FightModeSelectController>();
        if(fightModeToRefocus)
        {
            fightModeToRefocus.fightCardRefreshOnFocus = true;
        }

        // Only a non-quit run sends the exit op here, since a quit run sent it during PushRoutine.
        // Here the screen exits only after the server response is handled.
        if (isQuit == false)
        {
            TFServerOp op = Multiplayer.Multiplayer.ExitFightCard(Singleton<SessionManager>.Instance.theSession, currentFightCard.Data.ID, null);
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(
                ICMPMessageType.EXIT_FIGHT_CARD,
                (messType) =>
                {
                    currentFightCard.ApplyQuitState(isQuit);
                    currentFightCard.FlushOpponentHealth();
                    Exit();
                    return true;
                },
                op);
            op.Execute();
        }
        else
        {
            Exit();
        }
    }

    /// <summary>
    /// Back presses are ignored while the UIManager is busy or has queued screen operations.
    /// </summary>
    public override void Back()
    {
        if (Singleton<UIManager>.HasInstance)
        {
            if (Singleton<UIManager>.Instance.isScreenBusy == true || Singleton<UIManager>.Instance.QueueCount > 0)
            {
                return;
            }
        }

        Exit();
    }

    void Exit()
    {
        //Backing out of the results page should bring you back to the Fight Club screen
        FightClubController fc = Singleton<UIManager>.Instance.TryGetScreen<FightClubController>();
        // Pops back to the Fight Club screen when it exists; otherwise only this screen is closed.
        if (fc)
        {
            Singleton<UIManager>.Instance.QueuePop<FightClubController>();
        }
        else
        {
            CloseScreen();
        }
    }
   public override void CloseScreen()
    {
        // Removes the back call added at the end of AnimateProgress before closing.
        Singleton<BackButtonManager>.Instance.RemoveBackCall(OnClickContinue);
        base.CloseScreen();
    }

    /// <summary>
    /// Each call instantiates a new splash effect under splashFXParent; nothing in this class
    /// removes it.
    /// </summary>
    public void FireSplashFX()
    {
        GameObject newSplash = splashFXParent.InstantiateAsChild(splashFXPrefab);
    }

    /// <summary>
    /// Each call instantiates a new fire effect under fireFXParent; nothing in this class removes
    /// it.
    /// </summary>
    public void FireFireFX()
    {
        GameObject newSplash = fireFXParent.InstantiateAsChild(fireFXPrefab);
    }

    /// <summary>
    /// Runs every frame; it overrides any scroll position, including ScrollWhileAnim's, while
    /// lockScrollerToBottom is true.
    /// </summary>
    void Update()
    {
        if (lockScrollerToBottom)
        {
            prizesScroller.verticalNormalizedPosition = 0;
        }
    }
}
