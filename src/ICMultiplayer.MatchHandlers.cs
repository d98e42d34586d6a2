/*
 * Handles the server's replies about matches, opponent lists, match rewards, leaderboards, gacha
 * draws and wrestler upgrades. Each handler carries a CommMessageHandler attribute naming the
 * message types it serves, and gets an enumerator already positioned on the first payload item.
 * Most handlers first check the error code from GetMessageResponse, and on a negative code they
 * log and return. Otherwise they read the payload items in a fixed order and write the results
 * into shared singletons (player save data, PVPHubController, GachaManager, RewardManager) or into
 * the lastPVPBattleReward field. Post-match UI goes to PostMatchController_r16 or to
 * PostMatchController, chosen by DevR16_Active, and GachaResultToRewardEntry is shared by the PvE
 * reward and gacha paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
    /// <summary>
    /// Reads the first payload item as a list of wrestler dictionaries and applies each one to the
    /// save data. It republishes PvP data only if at least one update reported a change, then
    /// advances the enumerator past the list.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.EXIT_FIGHT_CARD })]
    protected void ProcessExitFightCard( ICMPMessageType message, List< object >.Enumerator dataEnumerator )
    {
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse( message );
        if (messgResp.errorCode < 0)
        {
            LogErrorToConsole(messgResp, message);
            return;
        }
        bool bSave = false;
        List<object> newWrestlerData = (List<object>)dataEnumerator.Current;
        dataEnumerator.MoveNext();

        // Using |= instead of a short-circuit operator means every entry is still applied after
        // one has returned true. bSave only records whether any of them did.
        foreach(Dictionary<string,object> entry in newWrestlerData)
            bSave |= Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler(entry);

        // UpdatePvPData runs at most once per message, not once for each changed wrestler.
        if(bSave)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData();
        }
    }

    /// <summary>
    /// Replaces the PvP hub's RequestedOpponents with the opponents parsed from the "opponents"
    /// list in the response dictionary.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REQUEST_OPPONENTS, ICMPMessageType.DEBUG_REQUEST_OPPONENTS })]
    protected void ProcessRequestOpponents( ICMPMessageType message, List< object >.Enumerator dataEnumerator )
    {
        ICMessageResponse messgResp;

        // Debug requests return before the error check and before any parsing, so they leave the
        // hub untouched.
        if(message == ICMPMessageType.DEBUG_REQUEST_OPPONENTS)
            return;
        
        messgResp = GetMessageResponse( message );
        if ( messgResp.errorCode < 0 )
        {
            // Only -1 is shown to the player, as an opponent-unavailable popup. -6 and every other
            // negative code return silently. In every error case the previous RequestedOpponents
            // list stays as it was.
            switch ( messgResp.errorCode )
            {
                case ( -1 ):
                {
                    Singleton< SimplePopupController >.Instance.ShowMessage( LORNETIALocalization.Get( "!!OPPONENT_UNAVAILABLE_TITLE" ) , LORNETIALocalization.Get( "!!OPPONENT_UNAVAILABLE_MESSAGE" ) );
                    break;
                }
                case ( -6 ):
                default:
                    break;
            }
            return;
        }

        Dictionary< string , object > responseDict = (Dictionary< string , object >)dataEnumerator.Current;

        List< object > opponentList = TFUtils.LoadList<object>( responseDict , "opponents" );

        int availableOpponents = TFUtils.LoadInt( responseDict , "cost" , 0 );

        int balance = TFUtils.LoadInt( responseDict , "balance" , -1 );

        // The list is reset before the emptiness check, so a missing or empty "opponents" entry
        // leaves the hub with an empty list rather than the previous results.
        Singleton< PVPHubController >.Instance.RequestedOpponents = new List< WPOpponentData >();
        if ( null == opponentList || opponentList.Count <= 0 )
            return;

        foreach ( object opponent in opponentList )
        {
            WPOpponentData newopp = ParseOpponentData( (Dictionary<string,object>)opponent );

            // When ParseOpponentData returns null, that opponent is dropped, so the hub list can
            // end up shorter than the server's list.
            if ( null == newopp )  continue;

            Singleton< PVPHubController >.Instance.RequestedOpponents.Add( newopp );
        }
    }

    /// <summary>
    /// On success, stores the parsed revenge opponent on the PvP hub. On error, it also passes the
    /// code to ProcessPVPMatchStartError with no extra data, instead of only logging it.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.MATCH_REVENGE })]
    protected void ProcessRequestRevenge( ICMPMessageType message , List< object >.Enumerator dataEnumerator )
    {
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse( ICMPMessageType.MATCH_REVENGE );

        if ( messgResp.errorCode < 0 )
        {
            LogErrorToConsole( messgResp , message );

            ProcessPVPMatchStartError( messgResp.errorCode , null );
            return;
        }

        Dictionary< string , object > revengeData = (Dictionary< string , object >)dataEnumerator.Current;

        Singleton< PVPHubController >.Instance.RevengeOpponent = ParseOpponentData( revengeData );
    }

    /// <summary>
    /// Leaves the match channel, then shows the post-match screen with the win flag and the parsed
    /// rewards, which are also cached in lastPVPBattleReward.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.MATCH_RESULT })]
    protected void ProcessMatchResult( ICMPMessageType message , List< object >.Enumerator dataEnumerator )
    {
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse( ICMPMessageType.MATCH_RESULT );

        // Unsubscribing happens before the error check, so the channel is left even when the
        // server rejects the result.
        MatchChannelUnsubscribe();

        if ( messgResp.errorCode < 0 )
        {
            LogErrorToConsole( messgResp , message );
            // Only -2020 gets a popup; other error codes are just logged. The popup's dismiss
            // delegate runs the post-match flow as a loss, so the post-match screen still appears
            // with no server results.
            if ( messgResp.errorCode == -2020 )
            {
                System.String errorMsgStr = String.Format( LORNETIALocalization.Get( "!!SERVER_RESPONSE" )
                                                           , TranslateErrorCode( messgResp.errorCode ));

                Singleton< SimplePopupController >.Instance.ShowServerErrorMessage( LORNETIALocalization.Get( "!!OPPONENT_UNAVAILABLE_TITLE" )
                                                                                    , errorMsgStr
                                                                                    , messgResp.errorCode.ToString()
                                                                                    , delegate() {
                                                                                      // The same DevR16_Active switch as on success picks
                                                                                      // the controller. The r16 controller gets isVictory
                                                                                      // false and keeps whatever pvpReward it held; the
                                                                                      // other controller is shown false with a null
                                                                                      // reward.
                                                                                      if(Singleton<UIManager>.Instance.DevR16_Active)
                                                                                      {
                                                                                        PostMatchController_r16 postMatchController_r16 = Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
                                                                                        postMatchController_r16.isVictory = false;
                                                                                        postMatchController_r16.MatchResultReceived();
                                                                                      }
                                                                                      else
                                                                                      {
                                                                                      PostMatchController postMatchController = Singleton< PostMatchPanelLoader >.Instance.GetController<PostMatchController>();

                                                                                      postMatchController.ShowPostMatchScreen(false, null);
                                                                                      }
                                                                                  }
                                                                                  , null );
            }

            return;
        }

        Dictionary< string, object > retData = dataEnumerator.Current as Dictionary<string,object> ;
        // "win" must be present. The dictionary indexer throws on a missing key before any UI is
        // touched.
        bool victory = Convert.ToBoolean( retData["win"] );
        // lastPVPBattleReward is also written by END_MATCH and MATCH_CANCEL, so it holds the
        // result of whichever of these handlers ran last.
        lastPVPBattleReward = ParseMatchResults(retData);

        if(Singleton<UIManager>.Instance.DevR16_Active)
        {
            PostMatchController_r16 postMatchController_r16 = Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
            postMatchController_r16.isVictory = victory;
            postMatchController_r16.pvpReward = lastPVPBattleReward;
            postMatchController_r16.MatchResultReceived();
        }
        else
        {
        PostMatchController postMatchController = Singleton< PostMatchPanelLoader >.Instance.GetController<PostMatchController>();

        postMatchController.ShowPostMatchScreen( victory , lastPVPBattleReward );
        }    
    }

    /// <summary>
    /// The END_MATCH payload is positional: mode string, win flag, list of updated wrestlers, then
    /// items that depend on the mode. Every read is followed by MoveNext, so reordering the reads
    /// would consume the wrong items.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.END_MATCH })]
    protected void ProcessEndMatch(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);

        if (messgResp.errorCode < 0)
        {
            LogErrorToConsole(messgResp, message);
            return;
        }

        string modeStr = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        bool winResult = Convert.ToBoolean(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        List<object> newWrestlerData = (List<object>)dataEnumerator.Current;
        dataEnumerator.MoveNext();

        bool saveWrestlers = false;
        foreach (Dictionary<string, object> entry in newWrestlerData)
            saveWrestlers |= Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler(entry);

        // As with EXIT_FIGHT_CARD, PvP data is republished once only if some wrestler update
        // reported a change.
        if(saveWrestlers)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData();
        }

        // In "pvp" mode the next item is a match-results dictionary, handled like MATCH_RESULT's,
        // and the match channel is left first.
        if (modeStr == "pvp")
        {
            MatchChannelUnsubscribe();
            // show endgame popup

            Dictionary<string, object> retData = dataEnumerator.Current as Dictionary<string, object>;
            // The dictionary must carry every key ParseMatchResults reads, or the indexer throws
            // before the post-match screen is shown.
            lastPVPBattleReward = ParseMatchResults(retData);

            if(Singleton<UIManager>.Instance.DevR16_Active)
            {
                PostMatchController_r16 postMatchController_r16 = Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
                postMatchController_r16.isVictory = winResult;
                postMatchController_r16.pvpReward = lastPVPBattleReward;
                postMatchController_r16.MatchResultReceived();
            }
            else
            {
            PostMatchController postMatchController = Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>();

            postMatchController.ShowPostMatchScreen(winResult, lastPVPBattleReward);
            }
        }
        else if(modeStr == "pve")
        {
            // In "pve" mode the next two items are a reward parameter list and a dictionary. Only
            // the list is parsed, into RewardManager.mQuestRewards, and that happens before the
            // post-match controller is called.
            List<object> rewardParams = (List<object>)dataEnumerator.Current;
            dataEnumerator.MoveNext();

            Dictionary<string, object> rewardData = (Dictionary<string, object>)dataEnumerator.Current;
            dataEnumerator.MoveNext();

            ParsePVERewards(rewardParams);
            
            if(Singleton<UIManager>.Instance.DevR16_Active)
            {
                PostMatchController_r16 postMatchController_r16 = Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
                postMatchController_r16.isVictory = winResult;
                // Assigning null replaces any pvpReward left on the r16 controller from an earlier
                // PvP match.
                postMatchController_r16.pvpReward = null;
                postMatchController_r16.MatchResultReceived();
            }
            else
            {
            PostMatchController postMatchController = Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>();

            postMatchController.ShowPostMatchScreen(winResult,null);
            }

            // Faction Fued v2
            if(Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.DevFactionV2_Active)
            {
                // The faction XP item is read only when DevFactionV2_Active is set. It is stored
                // only when the player has an alliance whose XPtoNext is positive. The unboxing
                // cast needs the boxed value to be exactly Int64.
                Int64 factionXP = (Int64)dataEnumerator.Current;
                if(Singleton<AllianceManager>.HasInstance)
                {
                    if(Singleton<AllianceManager>.Instance.PlayerAlliance != null && Singleton<AllianceManager>.Instance.PlayerAlliance.XPtoNext > 0)
                        Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.EarnedFactionXP = (int)factionXP;
                }                
            }
            // This MoveNext runs whether or not the faction XP item was read.
            dataEnumerator.MoveNext();
        }
        else if(modeStr == "ff")
        {
            // Faction Feud
            Singleton<PlayerInfoScript>.Instance.SaveWP();
            // In "ff" mode, save data is written and the coroutine named
            // QueueUnifiedUpdateAfterBattle is started by name before the score items are read.
            // Unity needs a coroutine method with that exact name on this component.
            StartCoroutine("QueueUnifiedUpdateAfterBattle");

            // The first updated-wrestler entry is treated as player 0's fighter. If it has
            // "CurrentHP", the local HP is replaced with the server value.
            if(newWrestlerData[0] != null)
            {
                Dictionary<string,object> currentStateStats = (Dictionary<string,object>)newWrestlerData[0];
                if(currentStateStats != null && currentStateStats.ContainsKey("CurrentHP"))
                {
                    // reset current HP of the wrestler
                    int currentHP = TFUtils.LoadInt(currentStateStats, "CurrentHP",(int)Singleton<WPGame>.Instance.Players[0].HP);

                    if(Singleton<UIManager>.Instance.DevR16_Active)
                    {
                        PostMatchController_r16 postMatchController_r16 = Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
                        // The delta is taken before HP is overwritten on the next line, or it
                        // would always be 0. Example: local HP 100 and server CurrentHP 80 give a
                        // delta of -20, then HP becomes 80.
                        postMatchController_r16.factionFeudPlayerHPDelta = currentHP - (int)Singleton<WPGame>.Instance.Players[0].HP;
                    }
                    Singleton<WPGame>.Instance.Players[0].HP = (ObscuredInt)currentHP;
                }
            }
            
            // score
            int score = Convert.ToInt32(dataEnumerator.Current);
            // The war score comes before its breakdown dictionary. Both are read after the mode's
            // wrestler items.
            dataEnumerator.MoveNext();

            // breakdown
            Dictionary<string,object> scoreBreakdown = (Dictionary<string,object>)dataEnumerator.Current;
            // The r16 controller gets the score and breakdown as fields. The other controller gets
            // them through SetFFWarScore, which runs before ShowPostMatchScreen.
            if(Singleton<UIManager>.Instance.DevR16_Active)
            {
                PostMatchController_r16 postMatchController_r16 = Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController_r16>();
                postMatchController_r16.isVictory = winResult;
                postMatchController_r16.matchWarScore = score;
                postMatchController_r16.scoreBreakdown = scoreBreakdown;
                postMatchController_r16.pvpReward = null;
                postMatchController_r16.MatchResultReceived();
            }
            else
            {
            PostMatchController postMatchController = Singleton<PostMatchPanelLoader>.Instance.GetController<PostMatchController>();    
            postMatchController.SetFFWarScore(score,scoreBreakdown);
            postMatchController.ShowPostMatchScreen(winResult,null);
            }
        }
    }

    /// <summary>
    /// Only checks and logs the error code; no payload item is read.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.RESURRECT })]
    protected void ProcessRescurrect( ICMPMessageType message , List< object >.Enumerator dataEnumerator )
    {
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse( message );

        if ( messgResp.errorCode < 0 )
        {
            LogErrorToConsole( messgResp , message );
            return;
        }
    }

    /// <summary>
    /// On success, leaves the match channel and caches the parsed results in lastPVPBattleReward,
    /// without showing a post-match screen. Unlike MATCH_RESULT, unsubscribing happens after the
    /// error check, so a failed cancel keeps the channel subscribed.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.MATCH_CANCEL })]
    protected void ProcessMatchCancel( ICMPMessageType message , List< object >.Enumerator dataEnumerator )
    {
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse( ICMPMessageType.MATCH_CANCEL );
        if ( messgResp.errorCode < 0 )
        {
            LogErrorToConsole( messgResp , message );
            return;
        }

        // force unscription of the match channel
        MatchChannelUnsubscribe();

        Dictionary<string,object> retData = dataEnumerator.Current as Dictionary<string,object>;

        lastPVPBattleReward = ParseMatchResults(retData);
    }

    //-------------------------------------------------------------------------
    // Pubsub handling

    void MatchChannelSubscribe()
    {
        // The channel name is matchChannelPrefix plus the player ID, built the same way as in
        // MatchChannelUnsubscribe. The two must stay in step, or unsubscribing would target a
        // different channel.
        string matchChannelName = matchChannelPrefix + Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;

        // PubNub is initialised before subscribing; unsubscribing does not do this.
        PubNubManager.Instance.InitPubNub();

        // The message delegate ignores its arguments and returns false for every message.
        PubNubManager.Instance.Subscribe( matchChannelName , delegate( string msg , DateTime dateTime )  {
            return false;
        } );
    }

    void MatchChannelUnsubscribe()
    {
        string matchChannelName = matchChannelPrefix + Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;

        PubNubManager.Instance.Unsubscribe( matchChannelName );
    }



    //-------------------------------------------------------------------------
    // ParseRewards

    private void ParsePVERewards(List<object> resultsList)
    {
        // Builds a fresh RewardManager.QuestRewards from the PvE reward list, reading from the
        // end. The last entry is the guaranteed loot, the one before it is XP, and all remaining
        // entries are JSON strings of looted items. Entries are removed from the caller's list as
        // they are consumed, so that list is shorter afterwards.
        List<string> logInfo = new List<string>();

        RewardManager.QuestRewards newreward = new RewardManager.QuestRewards();
        // mQuestRewards points at the new object straight away. Its fields are filled on that same
        // instance, which is assigned again at the end.
        RewardManager.mQuestRewards = newreward;
        List<RewardEntry> itemsLooted = new List<RewardEntry>();
        int xp = 0;

        // The last entry is the guarenteed loot
        if (resultsList.Count > 0)
        {
            // The guaranteed loot is tried as JSON first. If deserializing or converting throws,
            // it is parsed as "id:amount": "abc:3" gives id abc and amount 3, while "abc" or
            // "abc:x" keeps amount 1.
            string guaranteedLootStr = resultsList[resultsList.Count - 1] as string;
            resultsList.RemoveAt(resultsList.Count - 1);

            if (!string.IsNullOrEmpty(guaranteedLootStr))
            {
                RewardEntry guaranteedLoot = null;

                try
                {
                    Dictionary<string, object> gachaResultData = (Dictionary<string, object>)Json.Deserialize(guaranteedLootStr);
                    guaranteedLoot = GachaResultToRewardEntry(gachaResultData);
                }
                catch (System.Exception)
                {
                    string[] strParts = guaranteedLootStr.Split(":"[0]);
                    string itemId = strParts[0].Trim();
                    if (!string.IsNullOrEmpty(itemId))
                    {
                        int amount = 1;

                        if (strParts.Length > 1)
                        {
                            try
                            {
                                amount = Convert.ToInt32(strParts[1]); 
                            }
                            catch (System.Exception)
                            {
                            }
                        }

                        // Fallback entries get drop level -1 and no poster.
                        guaranteedLoot = new RewardEntry(itemId, amount, 0, -1, null as GachaWrestlerPoster);
                    }
                }

                if (null != guaranteedLoot)
                {
                    newreward.GuaranteedRewardEntry = guaranteedLoot;
                    logInfo.Add("Item " + (logInfo.Count + 1).ToString() + ":" + guaranteedLoot.ItemRewarded.GetItemID() + "(" + guaranteedLoot.Amount + "),");
                }
            }
        }

        // The second to last entry is the xp
        if (resultsList.Count > 0)
        {
            // Example: ["{…}", "{…}", 120, "abc:2"] yields guaranteed loot "abc:2", xp 120 and two
            // looted items. A single-entry list yields only the guaranteed loot, and xp stays 0.
            xp = Convert.ToInt32(resultsList[resultsList.Count - 1]);
            resultsList.RemoveAt(resultsList.Count - 1);
        }

        // Each remaining entry must be a JSON object string. Entries that GachaResultToRewardEntry
        // turns into null are skipped.
        foreach (var item in resultsList)
        {
            string lootStr = Convert.ToString(item);
            Dictionary<string, object> gachaResultData = (Dictionary<string, object>)Json.Deserialize(lootStr);

            RewardEntry parsedLoot = GachaResultToRewardEntry(gachaResultData);
            if (null != parsedLoot)
            {
                itemsLooted.Add(parsedLoot);
                logInfo.Add("Item " + (logInfo.Count + 1).ToString() + ":" + parsedLoot.ItemRewarded.GetItemID() + "(" + parsedLoot.Amount + "),");
            }
        }
        
        newreward.XP = xp;
        newreward.ItemLooted = itemsLooted;

        RewardManager.mQuestRewards = newreward;
    }

    WPBattleReward ParseMatchResults(Dictionary<string,object> dict )
    {
        // Every key is read through the indexer, so a missing key throws KeyNotFoundException.
        // Convert.ToInt32 accepts integers of any size and numeric strings. win_streak_reset_time
        // is read only when PVP_Hub_V2_Active is set and is 0 otherwise.
        WPBattleReward rewardResult = new WPBattleReward();

        rewardResult.winstreak = Convert.ToInt32(dict["win_streak"]);
        rewardResult.famepoint = Convert.ToInt32(dict["fame"]);
        rewardResult.famepointdelta = Convert.ToInt32(dict["fame_delta"]);

        rewardResult.rankpoint = Convert.ToInt32(dict["elo"]);
        rewardResult.rankpointdelta = Convert.ToInt32(dict["elo_delta"]);

        rewardResult.rankpointopponent = Convert.ToInt32(dict["opponent_elo"]);
        rewardResult.rankpointdeltaopponent = Convert.ToInt32(dict["opponent_elo_delta"]);

        rewardResult.xp = Convert.ToInt32(dict["xp"]);

        if(Singleton<UIManager>.Instance.PVP_Hub_V2_Active)
            rewardResult.winstreakresettime = Convert.ToInt32(dict["win_streak_reset_time"]);
        else
            rewardResult.winstreakresettime = 0;

        

        return rewardResult;
    }

    //-------------------------------------------------------------------------
    // TOURNAMENT_LEADERBOARD

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.TOURNAMENT_LEADERBOARD })]
    protected void ProcessTournamentLeaderboard(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Parses the tournament leaderboard payload and returns early if parsing yields null.
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(ICMPMessageType.TOURNAMENT_LEADERBOARD);
        if (messgResp.errorCode < 0)
        {
            LogErrorToConsole(messgResp, message);
            return;
        }

        WPLeaderboard tournamentLB = ParseLeaderboardPayload(dataEnumerator.Current as Dictionary<string,object>);

        if (null == tournamentLB)  return;
    }

    //-------------------------------------------------------------------------
    // LEADERBOARDS

    private void DoProcessLeaderboard( ICMPMessageType msgType , ICMultiplayer.LeaderboardType type , ICMPMessageType message , List< object >.Enumerator dataEnumerator )
    {
        // Shared by the user, global and faction leaderboard handlers. msgType selects the
        // response record and message is used for logging. PVPLeaderboardCache.ApplyRankDelta runs
        // on the parsed entries before the bbo callback receives them together with the
        // leaderboard type. bbo is optional.
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(msgType);
        if ( messgResp.errorCode < 0 )
        {
            LogErrorToConsole( messgResp , message );
            return;
        }

        WPLeaderboard leaderboardResponse = ParseLeaderboardPayload( dataEnumerator.Current as Dictionary<string,object> );

        if ( null == leaderboardResponse )  return;

        PVPLeaderboardCache.ApplyRankDelta( leaderboardResponse.leaderboard );
        
        if ( null != bbo )
            bbo( type , leaderboardResponse );
    }


    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.USER_LEADERBOARD })]
    protected void ProcessUserLeaderboard( ICMPMessageType message , List< object >.Enumerator dataEnumerator )
    {
        // The three wrappers differ only in message type and LeaderboardType.
        DoProcessLeaderboard( ICMPMessageType.USER_LEADERBOARD , LeaderboardType.User , message , dataEnumerator );
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GLOBAL_LEADERBOARD })]
    protected void ProcessGlobalLeaderboard( ICMPMessageType message , List< object >.Enumerator dataEnumerator )
    {
        DoProcessLeaderboard( ICMPMessageType.GLOBAL_LEADERBOARD , LeaderboardType.Global , message , dataEnumerator );
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.FACTION_LEADERBOARD })]
    protected void ProcessFactionLeaderboard( ICMPMessageType message , List< object >.Enumerator dataEnumerator )
    {
        DoProcessLeaderboard( ICMPMessageType.FACTION_LEADERBOARD , LeaderboardType.Faction , message , dataEnumerator );
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.DEBUGCONSOLE })]
    protected void ProcessDebugConsole(ICMPMessageType message , List< object >.Enumerator dataEnumerator)
    {
        // The first payload item must be a string; the cast throws otherwise.
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (messgResp.errorCode < 0)
        {
            LogErrorToConsole(messgResp, message);
            return;
        }

        string debugConsoleResp = (string)dataEnumerator.Current;
        DebugRemoteConsoleController.SetDebugConsoleResponse(debugConsoleResp);
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_GACHA_DETAILS })]
    protected void ProcessGetGachaDetails(ICMPMessageType message , List< object >.Enumerator dataEnumerator)
    {
        // The details list is replaced before it is filled, so old entries are dropped. An error
        // response keeps the previous list. Each item must be a dictionary.
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if(messgResp.errorCode < 0)
        {
            LogErrorToConsole(messgResp, message);
            return;
        }
        Singleton<GachaManager>.Instance.GachaInfo = new List<GachaDetailInfo>();
        List<object> jsonResult = (List <object >) dataEnumerator.Current;
        foreach(object tmp in jsonResult)
        {
            Dictionary<string,object> gachaData = (Dictionary<string,object>)tmp;
            GachaDetailInfo gachaInfo =  new GachaDetailInfo(gachaData);
            Singleton<GachaManager>.Instance.GachaInfo.Add(gachaInfo);
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.OPEN_GACHA })]
    protected void ProcessOpenGacha(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Each result is a JSON string turned into a RewardEntry, and null results are skipped. An
        // on-demand asset bundle load starts for each kept reward before it is added. The
        // collected list then replaces GachaManager.RewardEntries.
        ICMessageResponse msgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse( message );
        if ( msgResp.errorCode < 0 )
        {
            LogErrorToConsole( msgResp , message );
            return;
        }

        string temp = string.Empty;

        List<object> gachaResults = (List<object>)dataEnumerator.Current;
        List<RewardEntry> resultsAsEntries = new List<RewardEntry>();
        int index = 0;
        foreach(var result in gachaResults)
        {
            string gachaResultStr = Convert.ToString(result);
            Dictionary<string, object> gachaResultData = (Dictionary<string, object>)Json.Deserialize(gachaResultStr);

            RewardEntry reward = GachaResultToRewardEntry(gachaResultData);
            if (null == reward)  continue;

            //------Load OnDemandLoose AssetBundle--------
            SGSDownLoadODLReward(reward);

            resultsAsEntries.Add(reward);

            index++;            
            temp += "Item "+index.ToString()+":"+reward.ItemRewarded.GetItemID();
            temp +="(" +reward.Amount+ "),\n";
        }
        Singleton<GachaManager>.Instance.RewardEntries =  resultsAsEntries;

        //store that analytic transaction for later analytics
        WPAnalyticsTransaction transaction = null;
        // The analytics transaction is an optional trailing item. If there is none,
        // LastAnalyticsTransaction is set to null, which clears the previous draw's transaction.
        if (dataEnumerator.MoveNext())
            transaction = new WPAnalyticsTransaction((Dictionary<string,object>)dataEnumerator.Current);

        Singleton<GachaManager>.Instance.LastAnalyticsTransaction = transaction;
    }

    private RewardEntry GachaResultToRewardEntry(Dictionary<string, object> gachaResult)
    {
        // Used by both the PvE reward and gacha paths. A null or empty dictionary yields null, and
        // callers skip null results.
        if (null == gachaResult || gachaResult.Count <= 0)
            return null;

        // item_id, amount, drop_level and balance are required; the indexer throws if any is
        // missing.
        string itemId = Convert.ToString(gachaResult["item_id"]);
        int amount = Convert.ToInt32(gachaResult["amount"]);
        int dropLevel = Convert.ToInt32(gachaResult["drop_level"]);
        int userBalance= Convert.ToInt32(gachaResult["balance"]);
        PosterUsageType use = PosterUsageType.None;
        bool bonusItem = false;

        // is_bonus_item is optional, but when it is present it must be a real bool, because this
        // is a direct cast.
        if(gachaResult.ContainsKey("is_bonus_item"))
            bonusItem = (bool)gachaResult["is_bonus_item"];

        
        // If poster_usage is absent, the usage is computed locally. That call also adds training
        // points to the player's pools, which does not happen when the server sends the usage.
        if(gachaResult.ContainsKey("poster_usage"))
            use = (PosterUsageType)Convert.ToInt32(gachaResult["poster_usage"]);
        else
            use = DebugAddPosterUsageInfomation(itemId);
        
        // A TP usage, whether it comes from the server or is computed locally, shows the
        // item-received toast.
        if(use == PosterUsageType.TP)
            ToastController.ShowItemReceived();

        RewardEntry reward = new RewardEntry
        (
            itemId
            , amount
            , 0
            , dropLevel
            , ""
            , use
            , userBalance
            , bonusItem
        );

        // Under DevSkin_Active both converted_to keys are required. ConvertedToItem is set only
        // when converted_to is non-empty, using drop level -1 and no poster.
        if ( Singleton<UIManager>.Instance.DevSkin_Active )
        {
            string convertId = Convert.ToString( gachaResult[@"converted_to"] );

            int convertAmount = Convert.ToInt32( gachaResult[ @"converted_to_amount" ] );

            if ( !string.IsNullOrEmpty( convertId ) )
            {
                reward.ConvertedToItem = new RewardEntry( convertId , convertAmount , 0 , -1 , null as GachaWrestlerPoster );
            }
        }

        return reward;
    }

    //-------------------------------------------------------------------------
    // SGSLoadODLReward

    private void SGSDownLoadODLReward(RewardEntry _reward)
    {
        // Only posters and tokens start a load. The bundle name is derived from their texture name
        // and fetched from the on-demand base URL. Other item types, or a null ItemRewarded, do
        // nothing.
        if(_reward.ItemRewarded == null)
        {
            return;
        }

        string posterId = string.Empty;
        string baseURL = LORNETIASingleton<WPAssetBundleDownloader>.Instance.GetODLAssetBundleBaseURL();
        switch(_reward.ItemRewarded.ItemType)
        {
        case InventoryItemType.Poster:
            posterId = _reward.ItemRewarded.Poster.PosterTexture;
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.SGSLoadODLAsset(baseURL ,WPAssetBundleDownloader.GetOnDemandLooseAssetBundleName(posterId));
            break;
        case InventoryItemType.Token:
            posterId = _reward.ItemRewarded.Token.TokenTexture;
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.SGSLoadODLAsset(baseURL ,WPAssetBundleDownloader.GetOnDemandLooseAssetBundleName(posterId));
            break;
        default:
            break;
        }
        
    }

    private PosterUsageType DebugAddPosterUsageInfomation(string _itemId)
    {
            // Returns None when the poster is unknown. A poster with no wrestler to recruit is TP,
            // and its TrainingPoint is added to the color pool keyed by AbilityColor. Example: a
            // pool holding 40 plus TrainingPoint 10 becomes 50, and a missing key is created
            // holding 10.
            PosterUsageType retval = PosterUsageType.None;

            PosterData currentPosterData = PosterDataManager.Instance.GetData(_itemId,true);

            if(currentPosterData != null)
            {

            if(currentPosterData.WrestlerToRecruit == null)
            {
                retval = PosterUsageType.TP;

                string currentGemType = currentPosterData.AbilityColor.ToString();
                if(!Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Color_TP_Pools.ContainsKey(currentGemType))
                {
                    Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Color_TP_Pools.Add(currentGemType, currentPosterData.TrainingPoint);
                }
                else
                {
                    Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Color_TP_Pools[currentGemType] += currentPosterData.TrainingPoint;
                }
            }
            else
            {
                // The owned wrestler is matched by SSGroup ID. No match gives New, CanFuse gives
                // Fuse, and otherwise the result is TP and the poster's TrainingPoint goes into
                // that wrestler's SS_TP_Pool.
                WrestlerItem currentWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find(m=>m.Form.SSGroup.ID == currentPosterData.WrestlerToRecruit.SSGroup.ID);
                if(currentWrestler == null)
                {
                    retval = PosterUsageType.New;
                }
                else if(currentWrestler.CanFuse(currentPosterData))
                {
                    retval = PosterUsageType.Fuse;
                }
                else
                {
                    retval = PosterUsageType.TP;
                    currentWrestler.SS_TP_Pool += currentPosterData.TrainingPoint;
                }
            }
            }

        return retval;
    }

    //-------------------------------------------------------------------------
    // UpgradeMove

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.UPGRADE_MOVE })]
    protected void ProcessWrestlerUpgradeMove(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // The response must hold wrestler_id, ability_id, SS_TP_Pool, and a key named after the
        // ability's color type. The wrestler and ability must exist locally for the lookups that
        // follow.
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (messgResp.errorCode < 0)
        {
            LogErrorToConsole(messgResp, message);
            return;
        }
        
        Dictionary<string, object> responseDict = (Dictionary<string, object>)dataEnumerator.Current;
        
        string wrestlerID = Convert.ToString( responseDict[ "wrestler_id" ] );
        
        string abilityID = Convert.ToString( responseDict[ "ability_id" ] );

        int newTPPool = Convert.ToInt32( responseDict[ "SS_TP_Pool" ] );

        // store context for analytic transaction
        Dictionary<string,object> context = new Dictionary<string,object>();
        context["context"] = abilityID;
        WPAnalyticsTransaction transaction = new WPAnalyticsTransaction("progression","Ability Skill Up",context);

        // xp
        int xp = 0;

        if(responseDict.ContainsKey("xp")) // this way we don't have to worry whether or not it is there
            xp = Convert.ToInt32(responseDict["xp"]); // get the new xp

        int tpDelta = 0;
        WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(wrestlerID);
        // tpDelta is old minus new, and the tracked amount is its negation. Example: old 500 and
        // new 350 give tpDelta 150, tracked as -150 with balance 350. It must be computed before
        // the pool is overwritten below.
        tpDelta = wrestler.SS_TP_Pool - newTPPool;
        if(tpDelta != 0)
            Singleton<WPAnalyticsManager>.Instance.TrackGameTransaction("ss_tp",wrestler.Form.SSGroup.ID,-tpDelta,newTPPool,transaction: transaction);
        wrestler.SS_TP_Pool = newTPPool;
        
        AbilityItem ability = wrestler.GetAbility(abilityID);
        // TotalXP is replaced, not added to, and ConvertTotalTPToLevelAndTP then uses the
        // wrestler's rarity.
        ability.TotalXP = xp; // update the move's XP

        ability.ConvertTotalTPToLevelAndTP(wrestler.Form.Rarity); // convert big XP number into ability levels 

        string colorPoolKey;
        colorPoolKey = ability.Form.CType.ToString();// grab the color from the ability
        // The color key comes from the ability's CType. The response must contain it, and
        // Color_TP_Pools must already hold it, or its indexer throws.
        int newColorTPPool = Convert.ToInt32( responseDict[ colorPoolKey ] );// grab the new pool amount
        
        // store the TP delta for analytics
        tpDelta = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Color_TP_Pools[colorPoolKey] - newColorTPPool;
        // Same sign convention as the SS pool. Both tracked transactions share the one "Ability
        // Skill Up" transaction object.
        if(tpDelta != 0)
            Singleton<WPAnalyticsManager>.Instance.TrackGameTransaction("color_tp",colorPoolKey,-tpDelta,newColorTPPool,transaction: transaction);

        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Color_TP_Pools[colorPoolKey] = newColorTPPool; // update that pool with the amount

        // PvP data is republished only when the upgraded wrestler is in the defensive lineup.
        if(Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS.Contains(wrestler))
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData();
        }
    }

    //-------------------------------------------------------------------------
    // EvoWrestler


    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.EVO_WRESTLER })]
    protected void ProcessEvoWrestler(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // The whole update sits in a try whose catch swallows every exception, so any steps done
        // before a throw stay applied. TrackLeanPlumTotalTalent runs after the try whatever
        // happened inside, and is skipped only by the error-code return.
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if(messgResp.errorCode < 0)
        {
            LogErrorToConsole(messgResp, message);
            return;
        }

        // deserialize wrestler info and refresh
        try
        {
        Dictionary<string, object> responseDict = (Dictionary<string, object>)dataEnumerator.Current;

        WrestlerItem wrestler = new WrestlerItem(responseDict, true);
        if (wrestler != null)
        {
            // remove current wrestler
            WrestlerItem currentWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find(m => m.Form.SSGroup.ID == wrestler.Form.SSGroup.ID);
            if (currentWrestler != null)
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Remove(currentWrestler);
            }
        }

        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Add(wrestler);
        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.OverwritePlayerWrestlers(wrestler);
            
        if (null != bbu)
            bbu( wrestler );
        
        // The DefensiveSS check runs against the newly built instance.
        if(Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS.Contains(wrestler))
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData();
        }

        }
        catch{}      
        Singleton<WPAnalyticsManager>.Instance.TrackLeanPlumTotalTalent(true);
    }


    //-------------------------------------------------------------------------
    // Get PVE Progress

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_PVE_PROGRESS })]
    protected void ProcessGetPVEProgress(ICMPMessageType message,List<object>.Enumerator dataEnumerator)
    {
        // Passes the response dictionary straight to DeserializePVEProgress.
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if(messgResp.errorCode < 0)
        {
            LogErrorToConsole(messgResp, message);
            return;
        }
        Dictionary<string,object> responseDict = (Dictionary<string,object>)dataEnumerator.Current;
        Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.DeserializePVEProgress(responseDict);
    }

    //-------------------------------------------------------------------------
    // Get Map Template

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_MAP_TEMPLATE })]
    protected void ProcessGetMapTemplate(ICMPMessageType message,List<object>.Enumerator dataEnumerator)
    {
        // Only checks and logs the error code; on success the first payload item is converted to a
        // string.
        ICMessageResponse messgResp = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if(messgResp.errorCode < 0)
        {
            LogErrorToConsole(messgResp, message);
            return;
        }
        string payloadStr = Convert.ToString(dataEnumerator.Current);
    }
}
