/*
 * Describes rewards and computes the rewards shown after a quest or PVP match. A RewardEntry
 * resolves an item id against several data managers into an InventoryItem, an amount and optional
 * name, icon and count overrides. RewardManager keeps the current quest and a shared
 * mQuestRewards. GetClientQuestReward replaces that object and fills in XP and PVP fame entries;
 * AddPVPBattleReward then appends rank and fame entries to the same object, so it must be called
 * after GetClientQuestReward for the same match. Star and pin counts are read live from the WPGame
 * teams.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RewardEntry
{
    /// <summary>
    /// Set only by the GachaWrestlerPoster constructor, before Fill runs, so that Fill can apply it
    /// to a poster item.
    /// </summary>
    private GachaWrestlerPoster wrestlerPoster;

    public RewardEntry(string reward, string nameOverride = null, string iconOverride = null, int countOverride = -1, bool ignoreError = false)
    {
        // The text has the form id or id:amount. "abc:50" gives id abc with amount 50, while "abc"
        // keeps the default of 1. A non-numeric amount makes int.TryParse yield 0. Weight stays 0
        // in this form.
        rewardAsString = reward;
        
        string[] rewardParam = reward.Split(new[] { ':' });
        int amount = 1;
        if (rewardParam.Length > 1)
        {
            int.TryParse(rewardParam[1], out amount);
        }
        Fill(rewardParam[0], amount, -1, string.Empty, PosterUsageType.None, 0, nameOverride, iconOverride, countOverride, ignoreError);
    }

    public RewardEntry(string itemId, int amount, int weight = 0, int dropLevel = -1, string dataManName = "", PosterUsageType _poster_usage = PosterUsageType.None, int balance = 0, bool _is_bonus_item = false)
    {
        Weight = weight;        
        isBonusItem = _is_bonus_item;
        Fill(itemId, amount, dropLevel, dataManName, _poster_usage, balance);
    }

    public RewardEntry(InventoryItem inv, int amount)
    {
        Fill(inv, amount);
    }

    /// <summary>
    /// Used for finding the existing wrestler poster when the id overlaps between normal and big-head wrestlers.
    /// </summary>
    public RewardEntry(string itemId, int amount, int weight, int dropLevel, GachaWrestlerPoster wrestlerPoster)
    {
        // Weight and drop level are kept, but poster usage and balance fall back to Fill's
        // defaults of None and 0.
        Weight = weight;
        // Must be assigned before Fill, which reads it when the id resolves to a poster.
        this.wrestlerPoster = wrestlerPoster;
        Fill(itemId, amount, dropLevel);
    }
		
    public string DisplayName
    {
        get
        {
            return ItemRewarded == null ? null : ItemRewarded.GetItemName();
        }
    }
		
    public int Amount { get; set; }
    public int Weight { get; set; }
    public int Priority { get; set; }
    public string IconPath { get; private set; }
    public string nameOverride { get; private set; }
    public string iconOverride { get; private set; }
    public int countOverride { get; private set; }
    /// <summary>
    /// populate when reward is a string from client, servers abanoned plan for this
    /// </summary>
    public string rewardAsString { get; private set; }
    public InventoryItem ItemRewarded;
    public RewardEntry ConvertedToItem { get; set; }
    /// <summary>
    ///Was this reward selected explicitly or was it predicted by the reward route algorithm?
    /// </summary>
    public bool isBonusItem { get; private set; }
    
    public void Fill(string itemId, int amount, int dropLevel = -1, string dataManName = "", PosterUsageType _poster_usage = PosterUsageType.None, int balance = 0, string nameoverride = null, string iconoverride = null, int countoverride = -1, bool ignoreError = false)
    {
        // The id is looked up in every manager, but the first match in the order badge, poster,
        // token, currency, skin decides the item. A gacha pool id creates no InventoryItem and
        // leaves ItemRewarded as it was.
        var badgeData = BadgeDataManager.Instance.GetData(itemId);
        var posterData = PosterDataManager.Instance.GetData(itemId);
        var tokenData = TokenDataManager.Instance.GetData(itemId);
        var currData = CurrencyDataManager.Instance.GetData(itemId);
        var gachaPoolData = GachaPoolDataManager.Instance.GetData(itemId);
        var skinData = SkinDataManager.Instance.GetData(itemId);

        bool itemGenerated = false;
        if (badgeData != null)
        {
            ItemRewarded = new InventoryItem(badgeData, dropLevel);
        }
        else if (posterData != null)
        {
            ItemRewarded = new InventoryItem(posterData);
            if (wrestlerPoster != null)
            {
                // Override with the existing wrestler poster we had, so that big-head can be given correctly.
                // When the poster Ids overlap, we only have 1 poster, and thus ItemRewarded.Poster is wrong only because of that.
                ItemRewarded.WrestlerPoster = wrestlerPoster;
            }
        }
        else if (tokenData != null)
        {
            ItemRewarded = new InventoryItem(tokenData);
        }
        else if (currData != null)
        {
            ItemRewarded = new InventoryItem(currData);
        }
        else if (skinData != null)
        {
            ItemRewarded = new InventoryItem(skinData);
        }
        else if (gachaPoolData != null)
        {
            itemGenerated = true;
        }

        if (!itemGenerated)
        {
            itemGenerated = ItemRewarded != null;
        }

        if (ItemRewarded != null)
        {
            // Poster usage and balance are applied only when an item exists, but amount and the
            // three overrides are always set, so a later Fill resets the overrides to whatever
            // values it is passed.
            ItemRewarded.PosterUsage = _poster_usage;
            ItemRewarded.Balance = balance;
        }
        Amount = amount;
        nameOverride = nameoverride;
        iconOverride = iconoverride;
        countOverride = countoverride;
    }

    public void Fill(InventoryItem inv, int amount, string nameoverride = null, string iconoverride = null, int countoverride = -1)
    {
        // Takes the given InventoryItem as is, with no data manager lookup.
        ItemRewarded = inv;
        Amount = amount;
        nameOverride = nameoverride;
        iconOverride = iconoverride;
        countOverride = countoverride;
    }

    public string GetItemName()
    {
        // A non-empty nameOverride wins, then the poster, currency, token or skin name of the
        // item. An item with none of those set, or no item at all, gives an empty string.
        if (!string.IsNullOrEmpty(nameOverride))
        {
			return nameOverride;
        }
        else if (ItemRewarded != null)
		{
			if (ItemRewarded.Poster != null)
			{
				return ItemRewarded.Poster.Name;
			}
			else if (ItemRewarded.Currency != null)
			{
				return ItemRewarded.Currency.CurrencyName;
			}
			else if (ItemRewarded.Token != null)
			{
				return ItemRewarded.Token.Name;
			}
			else if (ItemRewarded.Skin != null)
			{
				return ItemRewarded.Skin.SkinVisual.SkinName;
			}
		}
        return string.Empty;
    }

    public int GetItemCount()
    {
        // countOverride defaults to -1, meaning no override. Any value from 0 up replaces Amount,
        // so an override of 0 shows 0 even when Amount is 5.
        if (countOverride >= 0)
        {
            return countOverride;
        }
        return Amount;
    }

    public void LoadItemTextureToImage(UnityEngine.UI.Image image, Action<string, UnityEngine.Texture, object> loadTextureCallback = null, object loadTextureCallbackParam = null)
    {
        // A null image returns before the callback runs, so the caller receives no call.
        if (image == null)
        {
            return;
        }
        UnityEngine.Sprite sprite = null;
        // The icon override is tried first; if it does not load as a Sprite, the item's own icon
        // is used instead. When there is no item, the callback still runs with a null path and
        // texture so the caller learns that loading has ended.
        if (!string.IsNullOrEmpty(iconOverride))
        {
            sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(iconOverride, typeof(UnityEngine.Sprite)) as UnityEngine.Sprite;
            if (sprite != null)
            {
                image.sprite = sprite;
                image.gameObject.SetActive(true);
                image.enabled = true;
                if (loadTextureCallback != null)
                {
                    loadTextureCallback(iconOverride, sprite.texture, loadTextureCallbackParam);
                }
                return;
            }
        }
        if (ItemRewarded != null)
        {
            ItemRewarded.LoadItemTextureToImage(image, loadTextureCallback, loadTextureCallbackParam);
        }
        else if (loadTextureCallback != null)
        {
            loadTextureCallback(null, null, loadTextureCallbackParam);
        }
    }
}

public class RewardManager {

    public class QuestRewards
    {
        public List<RewardEntry> CurrencyLooted = new List<RewardEntry>();
        public List<RewardEntry> ItemLooted = new List<RewardEntry>();
        public int XP = 0;
        public RewardEntry GuaranteedRewardEntry;
        public int Stars = 0;
    }

    private static QuestData mCurrentQuest;
    public static int CreatureDropsPickedUp = 0;
    /// <summary>
    /// Replaced by each GetClientQuestReward call. AddPVPBattleReward appends to whichever instance
    /// is current.
    /// </summary>
    public static RewardManager.QuestRewards mQuestRewards = new RewardManager.QuestRewards();

    public static QuestRewards GetClientQuestReward(QuestData questData, bool win)
    {
        mQuestRewards = new QuestRewards();
        mCurrentQuest = questData;
        RewardEntry newReward = null;

        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && win)
        {
            // A PVP win adds one fame entry for each earned loot-drop tier. AddPVPBattleReward removes
            // these same bonuses from the server's total.
            for (int i = 0; i < MiscParams.PVPFameDropReq.Length && i < GetLootCount(); i++)
            {
                // The cast to GachaWrestlerPoster selects the poster constructor, since a bare
                // null would match both it and the overload taking a string dataManName. With a
                // loot count of 2, entries for PVPFameDropBonuses[0] and [1] are added.
                newReward = new RewardEntry("PVPFamePoint", MiscParams.PVPFameDropBonuses[i], 0, -1, (GachaWrestlerPoster)null);
                mQuestRewards.ItemLooted.Add(newReward);
            }
        }

        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && win)
        {
            // A PVP win takes XP from the last server battle reward. Every other case adds the
            // quest's XPReward only on a win, so a loss adds no XP. mCurrentQuest is still read on
            // that path, though, so it must not be null there.
            mQuestRewards.XP += ICMultiplayer.lastPVPBattleReward.xp;
        }
        else
        {
            if (mCurrentQuest.XPReward > 0)
            {
                if (win)
                {                    
                    mQuestRewards.XP += mCurrentQuest.XPReward;
                }
            }
        }

        if (win)
        {
            DebugForceReward();
        }

        return mQuestRewards;
    }

    public static void DebugForceReward()
    {
    }

    public static int GetDestroyedLootGemCount()
    {
        List<int> numberOfGemsNeeded = GetListOfRequiredGemCount();
        WPGame.TeamInfo ourTeam = Singleton<WPGame>.Instance.Teams[0];
        return ourTeam.lootGemCount;
    }

    public static int GetLootCount()
    {
        return LootGemCounter.GetEarnedLootCount();
    }

    public static List<int> GetListOfRequiredGemCount()
    {
        List<int> numberOfGemsNeeded = new List<int>();

        // Thresholds are listed in order for one, two and three loot drops.
        int requirement1 = MiscParams.OneLootDropReq;
        int requirement2 = MiscParams.TwoLootDropReq;
        int requirement3 = MiscParams.ThreeLootDropReq;

        numberOfGemsNeeded.Add(requirement1);
        numberOfGemsNeeded.Add(requirement2);
        numberOfGemsNeeded.Add(requirement3);

        return numberOfGemsNeeded;
    }

    public static void AddPVPBattleReward(WPBattleReward battleReward, bool win)
    {
        int myCurRankPoint = 0;
        int actualRankPointReward = 0;
        // With no tournament data, the current rank point stays 0. Traced: a current rank point of
        // 5, a server rankpoint of 0 and a delta of -20 give min(5, 20) = 5. The rank figures come
        // from ICMultiplayer.lastPVPBattleReward, not from the battleReward argument.
        if (ICMultiplayer.lastTournamentPlayerData != null)
        {
            myCurRankPoint = ICMultiplayer.lastTournamentPlayerData.rankpoint;
        }
        // We want the reward received to be the server's claimed rank point reward up to the player's limit...
        // When a player is at 0 rankpoint, we want the reward to show as the server intended, and not 0, even on defeat/draw
        actualRankPointReward = Mathf.Min(Mathf.Abs(myCurRankPoint - ICMultiplayer.lastPVPBattleReward.rankpoint), Mathf.Abs(ICMultiplayer.lastPVPBattleReward.rankpointdelta));
        RewardEntry newReward = new RewardEntry("PVPRankPoint", actualRankPointReward, 0, -1, (GachaWrestlerPoster)null);
        mQuestRewards.CurrencyLooted.Add(newReward);

        newReward = new RewardEntry("PVPFamePoint", battleReward.famepointdelta, 0, -1, (GachaWrestlerPoster)null);
        int noFameDropRewards = 0;
        //server sends the total fameamount, which also includes the bonus
        if (GetLootCount() >= 1) { noFameDropRewards += MiscParams.PVPFameDropBonuses[0]; }
        if (GetLootCount() >= 2) { noFameDropRewards += MiscParams.PVPFameDropBonuses[1]; }
        if (GetLootCount() >= 3) { noFameDropRewards += MiscParams.PVPFameDropBonuses[2]; }
        if (win)
        {
            // Example: a famepointdelta of 130 with two loot tiers and bonuses of 10 and 20 gives
            // 100, because those 30 were already added as separate fame entries by
            // GetClientQuestReward. When win is false, the full delta is kept.
            newReward.Amount -= noFameDropRewards;
        }
        mQuestRewards.CurrencyLooted.Add(newReward);
    }

    public static int GetStarCount(bool win)
    {
        // Stars need a win, so a loss returns 0 before any team state is read.
        if (!win)
            return 0;

        int numberOfStars = 0;
        float playerHPPercentage;
        float lowestHPPercentage = float.MaxValue;
        int numberOfResurrects = 0;

        foreach (PlayerState curPlayer in Singleton<WPGame>.Instance.Teams[0].players)
        {
            // Players with a MaxHP of 0 or less are skipped. If none remain, lowestHPPercentage
            // stays float.MaxValue and no star is awarded.
            if ((int)curPlayer.MaxHP > 0)
            {
                playerHPPercentage = ((float)(int)curPlayer.HP / (int)curPlayer.MaxHP);
                if (playerHPPercentage < lowestHPPercentage)
                {
                    lowestHPPercentage = playerHPPercentage;
                }
            }
        }

        // The requirements are percentages, scaled by 0.01 to compare with the HP fraction. The
        // first star depends only on HP; the second and third also need a resurrect count of 0.
        // Example with requirements of 25, 50 and 75: players at 30/100 and 80/100 give a lowest
        // fraction of 0.3, so one star.
        if (lowestHPPercentage != float.MaxValue && lowestHPPercentage >= MiscParams.OneStarHPReq * 0.01f)
            numberOfStars++;

        if (Singleton<WPGame>.Instance.Teams[0].resurrectCount <= numberOfResurrects)
        {
            if (lowestHPPercentage != float.MaxValue && lowestHPPercentage >= MiscParams.TwoStarHPReq * 0.01f)
                numberOfStars++;
            if (lowestHPPercentage != float.MaxValue && lowestHPPercentage >= MiscParams.ThreeStarHPReq * 0.01f)
                numberOfStars++;
        }
        return numberOfStars;
    }

    public static int GetPinCount()
    {
        int pinCount = 0;
        // Sums pinCount over Teams[1], whereas GetPinnedCount sums the same field over Teams[0].
        foreach (PlayerState curPlayer in Singleton<WPGame>.Instance.Teams[1].players)
        {
            pinCount += (int)curPlayer.pinCount;
        }
        return pinCount;
    }

    public static int GetPinnedCount()
    {
        int pinnedCount = 0;
        foreach (PlayerState curPlayer in Singleton<WPGame>.Instance.Teams[0].players)
        {
            pinnedCount += (int)curPlayer.pinCount;
        }
        return pinnedCount;
    }

    public static QuestRewards GetPVPOpponentRankReward(WPBattleReward battleReward)
    {
        // Builds a new QuestRewards instead of touching the shared mQuestRewards. Abs turns the
        // opponent's delta into a positive amount.
        QuestRewards curRewards = new QuestRewards();

        //rankpointdeltaopponent is always negative, and is the opposite of your opponents rankpointdelta
        RewardEntry newReward = new RewardEntry("PVPRankPoint", Mathf.Abs(battleReward.rankpointdeltaopponent), 0, -1, (GachaWrestlerPoster)null);
        curRewards.CurrencyLooted.Add(newReward);
        return curRewards;
    }

    public static void AccumulateRewards(bool addToSaveData, WPAnalyticsTransaction transaction)
    {
        PlayerSaveData saveData = Singleton<PlayerInfoScript>.Instance.SaveData;
    }
}
