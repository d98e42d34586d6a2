// Part of the plain stand-in for the game's server (not the real server): using a consumable in a match.
using System.Text.Json.Nodes;
using MessageType = ICMPMessageType;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        private void AddConsumableRoutes()
        {
            Route("wp_consumables/use_consumable/", UseConsumable);
        }

        /// <summary>
        /// Body {"consumable_id"}: using a consumable (a row of db_Consumable.json) spends one of the
        /// player's stock of it, the currency of the same ID. The reply gives the new count; an
        /// unknown consumable is INVALID_INPUT, one the player holds none of NOT_ENOUGH_RESOURCES.
        /// </summary>
        private ServerReply UseConsumable(ServerRequest r)
        {
            string id = r.Param("consumable_id");
            if (Row("Consumable", id) == null)
                return Reply(Msg(MessageType.USE_CONSUMABLE, INVALID_INPUT));
            if (!Pay(r.Player, id, 1))
                return Reply(Msg(MessageType.USE_CONSUMABLE, NOT_ENOUGH_RESOURCES));
            return Reply(Msg(MessageType.GET_CURRENCY, 0, new JsonArray(id, Held(r.Player, id))), Msg(MessageType.USE_CONSUMABLE, 0));
        }
    }
}
