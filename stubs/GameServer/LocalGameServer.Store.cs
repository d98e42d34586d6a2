// Part of the plain stand-in for the game's server (not the real server): the store's routes:
// currencies and their regeneration, currency exchanges, the offers running, real-money purchases
// checked and granted, and the rewarded video's grant.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MessageType = ICMPMessageType;

namespace GameServer
{
    /// <summary>
    /// The store's rules come from the game's own tables (the store packages and currencies under
    /// StreamingAssets/Blueprints in FilesFolder) and from what the stand-in keeps for the player.
    /// The offers running are the stand-in's offer table (Offers) plus any a test gave the player
    /// (PlayerRecord.Offers).
    /// </summary>
    public sealed partial class LocalGameServer
    {
        /// <summary>The client's error codes for an exchange (ICMultiplayer.ErrorCodes).</summary>
        private const int INSUFFICIENT_FUNDS = -2090;
        private const int INVALID_CONVERSION = -2100;

        /// <summary>The offers the stand-in runs for every player, in the GET_OFFERS form.</summary>
        public static readonly JsonArray Offers = (JsonArray)JsonNode.Parse(@"[
            { ""id"": ""offer_starter_pack"", ""hard_currency_package_id"": ""Offer_StarterPack"", ""offer_type"": ""Standard"",
              ""store_item_name"": ""Starter Pack"", ""title"": ""!!OFFER_STARTER_PACK_TITLE"", ""description"": ""!!OFFER_STARTER_PACK_DESC"",
              ""store_item_tagline"": ""!!OFFER_STARTER_PACK_TAGLINE"", ""store_item_description"": ""!!OFFER_STARTER_PACK_DESC"",
              ""show_stock"": true, ""stock_max"": 1, ""bonuses"": [ ""SoftCurrency:5000"", ""HealthPack:3"" ],
              ""start_date"": 1704067200, ""end_date"": 1893456000 }
        ]");


        #region Test hooks

        /// <summary>
        /// An ad network's word that the player watched a rewarded video to its end: the player gets
        /// the reward and its channel the GRANT_VIDEO_REWARD message, with the new amount.
        /// </summary>
        public void GrantVideoReward(string playerId, string currency, int amount)
        {
            lock (gate)
            {
                PlayerRecord p = Need(playerId);
                int have;
                p.Currencies.TryGetValue(currency, out have);
                p.Currencies[currency] = have + amount;
                var reply = new JsonArray(
                    Msg(MessageType.GRANT_VIDEO_REWARD, 0, new JsonObject { ["currency"] = currency, ["amount"] = amount }),
                    Msg(MessageType.GET_CURRENCY, 0, new JsonArray(currency, have + amount)));
                Publish("user_" + playerId, reply.ToJsonString());
                SaveData();
            }
        }

        #endregion

        private void AddStoreRoutes()
        {
            Route("wp_userdata/get_all_user_currency/", r => Reply(Msg(MessageType.GET_ALL_CURRENCY, 0, Json.Counts(Regenerate(r.Player)).ToJsonString())));
            Route("wp_userdata/get_user_currency/", r => Reply(Msg(MessageType.GET_CURRENCY, 0, Pairs(Regenerate(r.Player), Json.Strings(r.BodyJson, "currency_names")))));
            Route("wp_userdata/set_user_currency/", r => ChangeCurrency(r, MessageType.SET_CURRENCY, false));
            Route("wp_userdata/add_user_currency/", r => ChangeCurrency(r, MessageType.ADD_CURRENCY, true));
            Route("wp_inventory/get_all_currency_regen_timers/", r =>
            {
                Regenerate(r.Player);
                var timers = new JsonObject();
                foreach (JsonObject c in RegeneratingCurrencies())
                {
                    int started;
                    r.Player.RegenStarted.TryGetValue(Json.Str(c, "ID"), out started);
                    timers[Json.Str(c, "ID")] = started;
                }
                return Reply(Msg(MessageType.GET_ALL_CURRENCY_REGEN_TIMERS, 0, timers));
            });
            Route("wp_inventory/get_currency_regen_timers/", r => Reply(Msg(MessageType.GET_CURRENCY_REGEN_TIMERS, 0, Pairs(Regenerate(r.Player), Json.Strings(r.BodyJson, "currency_names")))));
            Route("wp_userdata/convert_user_currency/", ConvertCurrency);
            Route("offers/get_offers/", r => Reply(Msg(MessageType.GET_OFFERS, 0, RunningOffers(r.Player))));
            Route("ic_billing/r21/verify_and_award_purchase/", VerifyAndAward);
        }

        /// <summary>
        /// Body {"package_id"}: an exchange of the store table (a package with no product ID that
        /// converts one currency into another) takes its cost from the player and gives what it
        /// converts to. Refusals change nothing: no such exchange is INVALID_CONVERSION, too little
        /// of the currency paid is INSUFFICIENT_FUNDS. The reply is the exchange with the two new
        /// amounts, the package and a receipt, then the new amounts for the client to take.
        /// </summary>
        private ServerReply ConvertCurrency(ServerRequest r)
        {
            string packageId = r.Param("package_id") ?? "";
            JsonObject package = StoreTable().FirstOrDefault(s => Json.Str(s, "ID") == packageId);
            string from = Json.Str(package, "CurrencyConvertFrom");
            string to = Json.Str(package, "CurrencyConvertTo");
            if (package == null || !string.IsNullOrEmpty(Json.Str(package, "ProductID")) || string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to))
                return Reply(Msg(MessageType.CONVERT_CURRENCY, INVALID_CONVERSION));

            Dictionary<string, int> currencies = Regenerate(r.Player);
            int cost = (int)Json.Long(package, "CurrencyCountFrom");
            int have;
            currencies.TryGetValue(from, out have);
            if (have < cost)
                return Reply(Msg(MessageType.CONVERT_CURRENCY, INSUFFICIENT_FUNDS));

            currencies[from] = have - cost;
            int got;
            currencies.TryGetValue(to, out got);
            currencies[to] = got + (int)Json.Long(package, "CurrencyCountTo");
            var amounts = new JsonArray(from, currencies[from], to, currencies[to]);
            return Reply(Msg(MessageType.CONVERT_CURRENCY, 0, amounts, packageId, "convert-" + Guid.NewGuid().ToString("N")),
                Msg(MessageType.GET_CURRENCY, 0, amounts.DeepClone()));
        }

        /// <summary>
        /// The offers running for the player: the stand-in's and the player's own, each limited one
        /// with the stock the player has not bought yet.
        /// </summary>
        private static JsonArray RunningOffers(PlayerRecord p)
        {
            var list = new JsonArray();
            foreach (JsonObject offer in Offers.Concat(p.Offers).OfType<JsonObject>())
            {
                var copy = (JsonObject)offer.DeepClone();
                int max = (int)Json.Long(offer, "stock_max");
                if (max > 0)
                {
                    int bought;
                    p.OffersBought.TryGetValue(Json.Str(offer, "id"), out bought);
                    copy["stock"] = (long)Math.Max(0, max - bought);
                }
                list.Add(copy);
            }
            return list;
        }

        /// <summary>
        /// A real-money purchase: the receipt the platform store gave for the product must name that
        /// product, the product must be the package's, and an offer must be running for the player
        /// with stock left and sell that package. An accepted receipt grants the package's currency
        /// and the offer's bonuses and gifts once: the same transaction again is answered "okay" and
        /// grants nothing more. The reply is the confirmation, the callback data {"result": "okay"
        /// or "rejected"} and the new amounts.
        /// </summary>
        private ServerReply VerifyAndAward(ServerRequest r)
        {
            string productId = r.Param("product_id") ?? "";
            string packageId = r.Param("package_id") ?? "";
            string offerId = (r.Param("offer_id") ?? "").Trim();
            JsonObject receipt = Json.TryParseObject(r.Param("receipt"));
            string transaction = Json.Str(receipt, "TransactionID");
            JsonObject package = StoreTable().FirstOrDefault(s => Json.Str(s, "ID") == packageId);
            JsonObject offer = offerId.Length == 0 ? null : RunningOffers(r.Player).OfType<JsonObject>().FirstOrDefault(o => Json.Str(o, "id") == offerId);

            if (string.IsNullOrEmpty(transaction) || Json.Str(receipt, "Payload") != productId || package == null || Json.Str(package, "ProductID") != productId)
                return Purchase(INVALID_INPUT, "rejected");
            if (r.Player.Transactions.Contains(transaction))
                return Purchase(0, "okay");
            if (offerId.Length > 0 && (offer == null || Json.Str(offer, "hard_currency_package_id") != packageId || (Json.Long(offer, "stock_max") > 0 && Json.Long(offer, "stock") <= 0)))
                return Purchase(INVALID_INPUT, "rejected");

            r.Player.Transactions.Add(transaction);
            var granted = new Dictionary<string, int>();
            Grant(r.Player, granted, Json.Str(package, "CurrencyConvertTo"), (int)Json.Long(package, "CurrencyCountTo"));
            if (offer != null)
            {
                int bought;
                r.Player.OffersBought.TryGetValue(offerId, out bought);
                r.Player.OffersBought[offerId] = bought + 1;
                foreach (string reward in Json.Strings(offer, "bonuses").Concat(Json.Strings(offer, "gifts")))
                {
                    string[] parts = reward.Split(':');
                    int amount = 1;
                    if (parts.Length > 1)
                        int.TryParse(parts[1], out amount);
                    Grant(r.Player, granted, parts[0], amount);
                }
            }
            var amounts = new JsonArray();
            foreach (KeyValuePair<string, int> pair in granted)
            {
                amounts.Add(pair.Key);
                amounts.Add(pair.Value);
            }
            return Reply(Msg(MessageType.VERIFY_AND_AWARD_PURCHASE, 0, new JsonObject { ["result"] = "okay", ["package_id"] = packageId, ["offer_id"] = offerId }),
                Msg(MessageType.CALLBACK_DATA, 0, new JsonObject { ["result"] = "okay" }),
                Msg(MessageType.GET_CURRENCY, 0, amounts));
        }

        private static ServerReply Purchase(int errorCode, string result)
        {
            return Reply(Msg(MessageType.VERIFY_AND_AWARD_PURCHASE, errorCode, new JsonObject { ["result"] = result }),
                Msg(MessageType.CALLBACK_DATA, 0, new JsonObject { ["result"] = result }));
        }

        /// <summary>Adds to a currency of the currency table (other items are not kept here).</summary>
        private void Grant(PlayerRecord p, Dictionary<string, int> granted, string currency, int amount)
        {
            if (string.IsNullOrEmpty(currency) || amount <= 0 || !CurrencyTable().Any(c => Json.Str(c, "ID") == currency))
                return;
            int have;
            p.Currencies.TryGetValue(currency, out have);
            p.Currencies[currency] = have + amount;
            granted[currency] = have + amount;
        }

        /// <summary>
        /// Brings the regenerating currencies (RegenerationMax and RegenerationTimeInMin in the
        /// currency table) up to now: below its maximum a currency gains one every period from when
        /// its timer started, and the timer moves on by the periods given; at its maximum it has no
        /// timer (0). Returns the player's currencies.
        /// </summary>
        private Dictionary<string, int> Regenerate(PlayerRecord p)
        {
            long now = Now();
            foreach (JsonObject c in RegeneratingCurrencies())
            {
                string id = Json.Str(c, "ID");
                int max = (int)Json.Long(c, "RegenerationMax");
                long period = Json.Long(c, "RegenerationTimeInMin") * 60;
                int have, started;
                p.Currencies.TryGetValue(id, out have);
                p.RegenStarted.TryGetValue(id, out started);
                if (have >= max)
                {
                    p.RegenStarted[id] = 0;
                    continue;
                }
                if (started == 0)
                {
                    p.RegenStarted[id] = (int)now;
                    continue;
                }
                long periods = (now - started) / period;
                if (periods <= 0)
                    continue;
                have = (int)Math.Min(max, have + periods);
                p.Currencies[id] = have;
                p.RegenStarted[id] = have >= max ? 0 : (int)(started + periods * period);
            }
            return p.Currencies;
        }

        private IEnumerable<JsonObject> RegeneratingCurrencies()
        {
            return CurrencyTable().Where(c => Json.Long(c, "RegenerationMax") > 0 && Json.Long(c, "RegenerationTimeInMin") > 0);
        }

        private List<JsonObject> StoreTable()
        {
            return Table("Store");
        }

        private List<JsonObject> CurrencyTable()
        {
            return Table("Currency");
        }
    }
}
