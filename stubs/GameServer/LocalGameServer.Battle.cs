// Part of the plain stand-in for the game's server (not the real server): continuing a lost match.
using System.Text.Json.Nodes;
using MessageType = ICMPMessageType;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        private const string HARD_CURRENCY = "HardCurrency";

        private void AddBattleRoutes()
        {
            Route("wp_match/r21/match/resurrect/", Resurrect);
        }

        /// <summary>
        /// Body {"wrestler_id", "resurrect_count", "battle_id", "quest_id"}: continuing the match
        /// costs the game's resurrection price (MiscParams ResurrectCost_NStar, plus
        /// ResurrectCostIncrease_NStar for each earlier continue of the match) for the wrestler's
        /// star rarity, taken from the player's hard currency. The reply gives the new balance;
        /// an unknown wrestler is INVALID_INPUT, a price the player can't pay NOT_ENOUGH_RESOURCES.
        /// </summary>
        private ServerReply Resurrect(ServerRequest r)
        {
            JsonObject wrestler = Row("Wrestler", r.Param("wrestler_id"));
            if (wrestler == null)
                return Reply(Msg(MessageType.RESURRECT, INVALID_INPUT));
            string stars = Json.Str(wrestler, "a0") ?? "1";
            int cost = (int)(MiscParam("ResurrectCost_" + stars + "Star", 0) + Json.Long(r.BodyJson, "resurrect_count") * MiscParam("ResurrectCostIncrease_" + stars + "Star", 0));
            if (!Pay(r.Player, HARD_CURRENCY, cost))
                return Reply(Msg(MessageType.RESURRECT, NOT_ENOUGH_RESOURCES));
            return Reply(Msg(MessageType.GET_CURRENCY, 0, new JsonArray(HARD_CURRENCY, Held(r.Player, HARD_CURRENCY))), Msg(MessageType.RESURRECT, 0));
        }
    }
}
