/*
 * Offers to revive the player's wrestler mid-battle for hard currency. The popup shows an XP
 * estimate, the cost and one icon per earned loot gem. Yes resurrects at once if the player can
 * afford it; otherwise it opens a cash pack offer whose success callback resurrects. Resurrect
 * closes the popup, sends a server request and blocks until the RESURRECT reply, which then either
 * revives in WPGame or shows an error that leads to DontResurrect. No, Close and the back button
 * all decline. While the cash offer is open, storePackOfferPopupShown makes all three buttons
 * ignore input.
 */
using System.Collections;
using Multiplayer;
using UnityEngine;
using UnityEngine.UI;



public class ResurrectionPopup : UIScreen
{
    public const string prefabName = "battle_resurrection_popup";

    public UITweenController showTween;
    public UITweenController hideTween;

    public Text titleLabel;

    public Text xpLabel;
    public Text costLabel;

    public Image[] lootImages;
    public Image currencyImgXP;

    public StoreMain currencyPurchaseScreenPrefab;
    public StoreConfirmModals confirmModalsPrefab;

    /// <summary>
    /// Tracks the visible state, so Show only plays a tween when the requested state differs from
    /// this one.
    /// </summary>
    private bool shown;
    /// <summary>
    /// Set to true when the cash pack offer opens and cleared by that offer's close callback. While
    /// it is true, YesClicked, NoClicked and CloseClicked return immediately.
    /// </summary>
    private bool storePackOfferPopupShown;

    public override void Setup() { }

    /// <summary>
    /// Fills the labels before the base push runs, so the screen does not appear with stale values.
    /// </summary>
    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        SetupPopup();
        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        return base.PopRoutine();
    }

    public bool ResurrectionPopupOpen
    {
        get { return shown; }
    }

    /// <summary>
    /// Calling this twice with the same value does nothing. SetupPopup runs on show only when a
    /// showTween is assigned.
    /// </summary>
    public void Show(bool show)
    {
        if (shown != show)
        {
            shown = show;
            if (show)
            {
                if (showTween != null)
                {
                    SetupPopup();
                    showTween.Play();
                }
            }
            else
            {
                if (hideTween != null)
                {
                    hideTween.Play();
                }
            }
        }
    }

    void SetupPopup()
    {
        if (titleLabel != null)
        {
            titleLabel.text = "todo";
        }

        if (xpLabel != null)
        {
            xpLabel.text = GetXP().ToString();
        }

        if (costLabel != null)
        {
            costLabel.text = GetCost().ToString();
        }        

        // Each image is shown when its index is below the earned count. With 2 earned and 4
        // images, indexes 0 and 1 are shown and 2 and 3 are hidden.
        int lootCount = LootGemCounter.GetEarnedLootCount();
        for (int i = 0; i < lootImages.Length; ++i)
        {
            if (lootImages[i] != null)
            {
                lootImages[i].gameObject.SetActive(lootCount > i);
            }
        }

		LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage("UI/Currency/UI_PlayerRank_XP", currencyImgXP);
	   
        if (showTween != null)
        {
            // The back button maps to NoClicked once the show tween finishes and is released when
            // the hide tween finishes, so back declines the revive only while the popup is up.
            showTween.OnFinished.Add(new EventDelegate(delegate ()
            {
                Singleton<BackButtonManager>.Instance.AddBackCall(NoClicked);
            }));
        }

        if (hideTween != null)
        {
            hideTween.OnFinished.Add(new EventDelegate(delegate ()
            {
                Singleton<BackButtonManager>.Instance.RemoveBackCall(NoClicked);
            }));
        }
    }

    /// <summary>
    /// The cost depends on the rarity of the first player's wrestler and on how many times the
    /// first team has already resurrected.
    /// </summary>
    int GetCost()
    {
        int rarity = Singleton<WPGame>.Instance.Players[0].Wrestler.Form.Rarity;
        int numResurrects = (int)Singleton<WPGame>.Instance.Teams[0].resurrectCount;
        int cost = MiscParams.Instance.GetResurrectionCost(rarity, numResurrects);
        return cost;
    }

    /// <summary>
    /// Both talent totals are reduced by XPRatio, and the opponent-to-player ratio is clamped to
    /// 0.2–2.0. For example, with a ratio of 10, totals of 60 and 90 give 50 and 80, a ratio of 1.6
    /// and 160 XP on a 100 XP quest. A player result of 0 is replaced by 1 to avoid dividing by
    /// zero. A negative result makes the ratio negative, which the clamp then raises to 0.2.
    /// </summary>
    int GetXP()
    {
        int ratio = MiscParams.XPRatio;
        int myTalent = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTotalTalentOfWrestlersOnTeam(true);
        int oppTalent = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTotalTalentOfWrestlersOnTeam(false);
        int oppUsefulTalent = oppTalent - ratio;
        int myUsefulTalent = myTalent - ratio;
        
		if (myUsefulTalent == 0) {
			myUsefulTalent = 1;
		}

        float talentRatio = (float)oppUsefulTalent / (float)myUsefulTalent;
        talentRatio = Mathf.Min(2.0f, Mathf.Max(0.2f, talentRatio));
        var activeQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
        // The product is truncated toward zero. With no active quest the estimate is 0.
        int xp = activeQuest != null ? (int)(activeQuest.XPReward * talentRatio) : 0;
        return xp;
    }

    public void YesClicked()
    {
        if (storePackOfferPopupShown)
        {
            return;
        }

        int cost = GetCost();
        PlayerInfoScript playerInfo = Singleton<PlayerInfoScript>.Instance;
        if (playerInfo.SaveData.ResourcesData.HardCurrency >= cost)
        {
            Resurrect();
        }
        else
        {
            // If this prefab is unassigned, a shortfall does nothing and the popup stays open.
            if (currencyPurchaseScreenPrefab != null)
            {
                storePackOfferPopupShown = true;
                // The offer asks only for the shortfall: a cost of 50 with 30 held offers 20.
                StorePackOfferPopup.ShowCashPackOffer(cost - playerInfo.SaveData.ResourcesData.HardCurrency,
                                                      LORNETIALocalization.Get("!!CURRENCY_CASH_CONTINUE_BATTLE"),
                                                      () => { Resurrect(); },
                                                      new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.battle, "revive"),
                                                      () => { storePackOfferPopupShown = false; });
            }
        }
    }

    /// <summary>
    /// This is the method registered with the back button, so back behaves exactly like pressing
    /// No.
    /// </summary>
    public void NoClicked()
    {
        if (storePackOfferPopupShown)
        {
            return;
        }

        CloseScreen();
        Singleton<WPGame>.Instance.DontResurrect(WPGame.OutcomeTrigger.none);
    }

    public override void CloseScreen()
    {
        base.CloseScreen();
    }

    public void CloseClicked()
    {
        if (storePackOfferPopupShown)
        {
            return;
        }

        CloseScreen();
        Singleton<WPGame>.Instance.DontResurrect(WPGame.OutcomeTrigger.none);
    }

    void CurrencyPurchaseDoneCallback()
    {
        Resurrect();
    }

    /// <summary>
    /// Currency is checked again because this also runs after a purchase. If the player is still
    /// short, it returns false and the popup stays open.
    /// </summary>
    bool Resurrect()
    {
        int cost = GetCost();
        
        PlayerInfoScript playerInfo = Singleton<PlayerInfoScript>.Instance;

        if (playerInfo.SaveData.ResourcesData.HardCurrency >= cost)
        {
            CloseScreen();
            
            string wrestlerId = Singleton<WPGame>.Instance.Players[0].Wrestler.Form.ID;
            int numResurrects = (int)Singleton<WPGame>.Instance.Teams[0].resurrectCount;
            string battleId = Singleton<WPAnalyticsManager>.Instance.GetStoredBattleID();
            string questId = null;
            GameStateData gameState = Singleton<PlayerInfoScript>.Instance.StateData;
            // The quest ID is sent only for non-PVP battles that have an active quest. Otherwise
            // it is null.
            if (!gameState.IsPVP && gameState.CurrentActiveQuest != null)
            {
                questId = gameState.CurrentActiveQuest.ID;
            }

            TFServerOp serverOp = Multiplayer.Multiplayer.Resurrect(Singleton<SessionManager>.Instance.theSession, wrestlerId, numResurrects, battleId, questId, null);
            // The reply handler is registered before Execute, so the handler is already in place
            // when the request is sent.
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.RESURRECT, ResurrectCallback, serverOp);
            serverOp.Execute();
            return true;
        }

        return false;
    }
           
    /// <summary>
    /// A negative error code shows an error popup whose confirm calls DontResurrect. Otherwise the
    /// game revives the wrestler. It returns true in both cases.
    /// </summary>
    bool ResurrectCallback(ICMPMessageType messageType)
    {
        ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(messageType);
        if (response.errorCode < 0)
        {
            Singleton<SimplePopupController>.Instance.ShowMessage("Could not rescue", "Error occurred rescuing Superstar",
                ResurrectServerErrorConfirm, SimplePopupController.PopupPriority.ServerError, false);
        }
        else
        {
            Singleton<WPGame>.Instance.Resurrect();
        }

        return true;
    }

    void ResurrectServerErrorConfirm()
    {
        Singleton<WPGame>.Instance.DontResurrect(WPGame.OutcomeTrigger.none);
    }
}
