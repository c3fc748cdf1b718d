// Part of the stand-in backend: the answers to the client's socket requests (ClientMessage types).
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    /// <summary>
    /// A SERVER_RESPONSE to send: code 200 on success; 400 (bad or unaffordable request) or 404
    /// (the thing asked for is not there) with message INVALID_DATA, which the client parses as
    /// a UserServiceResult name; 500 for a server fault. Data becomes the JSON text of "data".
    /// </summary>
    public sealed class Reply
    {
        public bool Successful { get; private set; }
        public int Code { get; private set; }
        public string Message { get; private set; }
        public object Data { get; private set; }
        /// <summary>For the log only.</summary>
        public string Note { get; private set; }

        public static Reply Ok(object data = null, string note = null) =>
            new Reply { Successful = true, Code = 200, Data = data, Note = note };

        public static Reply Invalid(string note) =>
            new Reply { Code = 400, Message = UserServiceResult.INVALID_DATA.ToString(), Note = note };

        public static Reply NotFound(string note) =>
            new Reply { Code = 404, Message = UserServiceResult.INVALID_DATA.ToString(), Note = note };

        public static Reply Error(string note) =>
            new Reply { Code = 500, Message = UserServiceResult.UNKNOWN_ERROR.ToString(), Note = note };
    }

    /// <summary>
    /// Answers each ClientMessage against the stored account and stores the change. Match traffic
    /// (queue, ready, turns, emotes, resync) goes to MatchService. Returns null for frames that
    /// get no SERVER_RESPONSE.
    /// </summary>
    public sealed class MessageHandlers
    {
        private readonly ServerData data;
        private readonly AccountStore accounts;
        private readonly MatchService matches;
        private readonly Rewards rewards;
        private readonly Dictionary<string, Func<Account, JObject, long, Reply>> requests;

        public MessageHandlers(ServerData data, AccountStore accounts, MatchService matches)
        {
            this.data = data;
            this.accounts = accounts;
            this.matches = matches;
            rewards = new Rewards(data);
            requests = new Dictionary<string, Func<Account, JObject, long, Reply>>
            {
                ["CHANGE_ALIAS"] = ChangeAlias,
                ["CHANGE_PROFILE_PIC"] = ChangeProfilePic,
                ["CLAIM_AD_REWARD"] = ClaimAdReward,
                ["UPGRADE_CARD"] = UpgradeCard,
                ["SET_DECK"] = SetDeck,
                ["CONSUME_PACK"] = ConsumePack,
                ["CONSUME_TIME_PACK_REWARD"] = ConsumeTimePack,
                ["CONSUME_GOAL_PACK_REWARD"] = ConsumeGoalPack,
                ["CONSUME_DAILY_REWARD"] = ConsumeDailyReward,
                ["REDEEM_CODE"] = RedeemCode,
                ["BUY_HARD_CURRENCY"] = BuyHardCurrency,
                ["BUY_KIT"] = BuyKit,
                ["BUY_SOFT_CURRENCY"] = BuySoftCurrency,
                ["BUY_EXPERIENCE_BOOST"] = BuyExperienceBoost,
                ["BUY_PACK"] = BuyPack,
                ["JOIN_QUEUE"] = (account, message, now) => matches.JoinQueue(account, Text(message, "queue")),
                ["LEAVE_QUEUE"] = (account, message, now) => matches.LeaveQueue(account, Text(message, "queue")),
                ["READY_FOR_MATCH"] = (account, message, now) => matches.ReadyForMatch(account),
                ["JOIN_NO_MANS_LAND"] = (account, message, now) => matches.JoinNoMansLand(account)
            };
        }

        public Reply Handle(Account account, string type, JObject message)
        {
            switch (type)
            {
                case "PLAY_TURN":
                    matches.PlayTurn(account, message);
                    return null;
                case "EMOTE":
                    matches.Emote(account, message);
                    return null;
                case "GET_RESYNC":
                    matches.GetResync(account);
                    return null;
            }

            Func<Account, JObject, long, Reply> handler;
            if (!requests.TryGetValue(type, out handler))
            {
                return Reply.Invalid("unknown message type '" + type + "'");
            }

            lock (accounts.Sync)
            {
                // A change that cannot be stored is taken back, so that the account stays as stored.
                string before = Newtonsoft.Json.JsonConvert.SerializeObject(account, AccountStore.Json);
                Reply reply = handler(account, message, Clock.Now());
                if (reply.Successful)
                {
                    try
                    {
                        accounts.Save(account);
                    }
                    catch (Exception)
                    {
                        Newtonsoft.Json.JsonConvert.PopulateObject(before, account, new Newtonsoft.Json.JsonSerializerSettings
                        {
                            ContractResolver = AccountStore.Json.ContractResolver,
                            ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace
                        });
                        throw;
                    }
                }
                return reply;
            }
        }

        // ---------------------------------------------------------------- profile

        private Reply ChangeAlias(Account account, JObject message, long now)
        {
            string alias = Aliases.Clean(Text(message, "alias"), data.Settings);
            if (alias == null)
            {
                return Reply.Invalid("alias must have " + data.Settings.AliasMinLength + " to " + data.Settings.AliasMaxLength + " characters");
            }
            account.UserInfo.AccountInfo.Alias = alias;
            return Reply.Ok(null, "alias " + alias);
        }

        private Reply ChangeProfilePic(Account account, JObject message, long now)
        {
            int? picture = Number(message, "pictureId");
            if (picture == null || picture < 0 || picture > data.Settings.MaxPictureId)
            {
                return Reply.Invalid("pictureId must be 0 to " + data.Settings.MaxPictureId);
            }
            account.UserInfo.AccountInfo.PictureId = picture.Value;
            return Reply.Ok(null, "picture " + picture);
        }

        private Reply ClaimAdReward(Account account, JObject message, long now)
        {
            int? reward = Number(message, "reward");
            if (reward == null || reward < 0 || reward > data.Settings.MaxAdReward)
            {
                return Reply.Invalid("reward must be 0 to " + data.Settings.MaxAdReward);
            }
            account.Stats.SoftCurrency += reward.Value;
            return Reply.Ok(new { softCurrency = account.Stats.SoftCurrency }, "+" + reward + " coins");
        }

        // ---------------------------------------------------------------- cards

        private Reply UpgradeCard(Account account, JObject message, long now)
        {
            string card = Text(message, "card");
            CardInfoDoc info;
            if (card == null || !data.CommonCards.Contains(card))
            {
                return Reply.Invalid("not a common card: " + card);
            }
            if (!account.UserInfo.CardInfos.TryGetValue(card, out info) || info == null)
            {
                return Reply.NotFound("card not owned: " + card);
            }
            int level = info.Level + 1;
            int cards = data.Game.UpgradeCardCost(level);
            int coins = data.Game.UpgradeSoftCurrencyCost(level);
            if (info.Cards < cards)
            {
                return Reply.Invalid(card + " to level " + level + " needs " + cards + " cards, has " + info.Cards);
            }
            if (account.Stats.SoftCurrency < coins)
            {
                return Reply.Invalid(card + " to level " + level + " needs " + coins + " coins, has " + account.Stats.SoftCurrency);
            }
            info.Level = level;
            info.Cards -= cards;
            account.Stats.SoftCurrency -= coins;
            return Reply.Ok(new { card, level, cards = info.Cards, softCurrency = account.Stats.SoftCurrency },
                card + " level " + level + " for " + cards + " cards and " + coins + " coins");
        }

        private Reply SetDeck(Account account, JObject message, long now)
        {
            JArray cards = message["cards"] as JArray;
            if (cards == null)
            {
                return Reply.Invalid("cards missing");
            }
            var deck = cards.Select(token => token.Type == JTokenType.String ? (string)token : null).ToList();
            if (deck.Count > data.Settings.MaxDeckSize)
            {
                return Reply.Invalid("deck has " + deck.Count + " cards, at most " + data.Settings.MaxDeckSize);
            }
            if (deck.Distinct().Count() != deck.Count)
            {
                return Reply.Invalid("a card twice in the deck");
            }
            foreach (string card in deck)
            {
                if (card == null || !(data.Packs.SpecialCards ?? new List<string>()).Contains(card))
                {
                    return Reply.Invalid("not a special card: " + card);
                }
                if (!account.UserInfo.CardInfos.ContainsKey(card))
                {
                    return Reply.NotFound("special card not owned: " + card);
                }
            }
            account.UserInfo.SpecialCardsDeck = deck;
            return Reply.Ok(null, "deck [" + string.Join(", ", deck) + "]");
        }

        // ---------------------------------------------------------------- packs and rewards

        private Reply ConsumePack(Account account, JObject message, long now)
        {
            string packType = Text(message, "packType");
            if (packType == "TIME" || packType == "GOAL" || packType == "PIN" || !rewards.HasTable(packType))
            {
                return Reply.Invalid("not a pack to consume: " + packType);
            }
            if (!account.Stats.Rewards.Remove(packType))
            {
                return Reply.NotFound("no " + packType + " pack waiting");
            }
            PackRewardDoc reward = rewards.Draw(account, packType, packType);
            rewards.Apply(account, reward, now);
            return Reply.Ok(new { reward }, Describe(reward));
        }

        private Reply ConsumeTimePack(Account account, JObject message, long now)
        {
            long wait = data.Game.TimePackWaitTimeInSeconds * 1000L;
            StatsInfoDoc stats = account.Stats;
            if (now - stats.TimePackRewardAvailableDate < wait)
            {
                return Reply.Invalid("time pack in " + (wait - (now - stats.TimePackRewardAvailableDate)) / 1000 + " s");
            }
            // One pack's time is used; at most maxStoredTimePacks can have piled up.
            long start = Math.Max(stats.TimePackRewardAvailableDate, now - Math.Max(1, data.Settings.MaxStoredTimePacks) * wait);
            stats.TimePackRewardAvailableDate = start + wait;
            PackRewardDoc reward = rewards.Draw(account, "TIME", "TIME");
            rewards.Apply(account, reward, now);
            return Reply.Ok(new { reward, timePackRewardAvailableDate = stats.TimePackRewardAvailableDate }, Describe(reward));
        }

        private Reply ConsumeGoalPack(Account account, JObject message, long now)
        {
            long wait = data.Game.GoalPackWaitTimeInSeconds * 1000L;
            StatsInfoDoc stats = account.Stats;
            int goals = data.Settings.GoalsForGoalPack;
            if (stats.GoalsScored < goals)
            {
                return Reply.Invalid("goal pack needs " + goals + " goals, has " + stats.GoalsScored);
            }
            if (now - stats.GoalPackAvailableDate < wait)
            {
                return Reply.Invalid("goal pack in " + (wait - (now - stats.GoalPackAvailableDate)) / 1000 + " s");
            }
            stats.GoalsScored -= goals;
            stats.GoalPackAvailableDate = now;
            PackRewardDoc reward = rewards.Draw(account, "GOAL", "GOAL");
            rewards.Apply(account, reward, now);
            return Reply.Ok(new { reward, goalPackRewardAvailableDate = stats.GoalPackAvailableDate, goalsScored = stats.GoalsScored }, Describe(reward));
        }

        /// <summary>
        /// The day of the week of daily rewards, as the client's UserInfo.CurrentDay counts it:
        /// days since firstDailyRewardDate + 1; past the day after the last redeemed one, or past
        /// day 7, the streak is lost and a new week starts now at day 1. A day already redeemed
        /// is refused.
        /// </summary>
        private Reply ConsumeDailyReward(Account account, JObject message, long now)
        {
            StatsInfoDoc stats = account.Stats;
            long sinceFirst = now - stats.FirstDailyRewardDate;
            long dayNumber = sinceFirst < 0 ? 1 : sinceFirst / Clock.DAY_MS + 1;
            bool lostStreak = dayNumber > stats.LastRedeemedDailyReward + 1 || dayNumber > 7;
            int day;
            long firstDailyRewardDate = stats.FirstDailyRewardDate;
            if (lostStreak)
            {
                day = 1;
                firstDailyRewardDate = now;
            }
            else
            {
                day = (int)dayNumber;
                if (day <= stats.LastRedeemedDailyReward)
                {
                    return Reply.Invalid("day " + day + " already redeemed; next in " + (Clock.DAY_MS - sinceFirst % Clock.DAY_MS) / 1000 + " s");
                }
            }

            DailyRewardConfig reward;
            if (data.Game.DailyRewards == null || !data.Game.DailyRewards.TryGetValue(day, out reward) || reward == null)
            {
                return Reply.Error("GameData has no daily reward for day " + day);
            }
            switch (reward.Type)
            {
                case "GOLD":
                    stats.SoftCurrency += reward.Amount;
                    break;
                case "TROPHIES":
                    stats.HardCurrency += reward.Amount;
                    break;
                case "FAN_BOOST":
                    Rewards.AddFanBoostDays(account, reward.Amount, now);
                    break;
                default:
                    return Reply.Error("unknown daily reward type " + reward.Type);
            }
            stats.LastRedeemedDailyReward = day;
            stats.FirstDailyRewardDate = firstDailyRewardDate;
            return Reply.Ok(new { day, firstDailyRewardDate = stats.FirstDailyRewardDate },
                "day " + day + (lostStreak ? " (new week)" : "") + ": " + reward.Amount + " " + reward.Type);
        }

        /// <summary>
        /// A known code, not expired and not yet used by this account, opens its pack; anything
        /// else is a success with reward null, which the client shows as an invalid pin.
        /// </summary>
        private Reply RedeemCode(Account account, JObject message, long now)
        {
            string code = (Text(message, "code") ?? "").Trim();
            RedeemCodeDefinition definition;
            if (code.Length == 0 || !data.RedeemCodes.TryGetValue(code, out definition))
            {
                return Reply.Ok(new { reward = (object)null }, "unknown code '" + code + "'");
            }
            if (definition.Expires > 0 && now > definition.Expires)
            {
                return Reply.Ok(new { reward = (object)null }, "expired code " + code);
            }
            string key = code.ToUpperInvariant();
            if (account.RedeemedCodes.Contains(key))
            {
                return Reply.Ok(new { reward = (object)null }, "code " + code + " already used");
            }
            PackRewardDoc reward = rewards.Draw(account, definition.Pack, "PIN");
            reward.Coins += Math.Max(0, definition.ExtraCoins);
            reward.Trophies += Math.Max(0, definition.ExtraTrophies);
            rewards.Apply(account, reward, now);
            account.RedeemedCodes.Add(key);
            return Reply.Ok(new { reward }, "code " + code + ": " + Describe(reward));
        }

        // ---------------------------------------------------------------- store

        private Reply BuyHardCurrency(Account account, JObject message, long now)
        {
            string type = Text(message, "hardCurrencyIapType");
            HardIapConfig offer;
            if (type == null || data.Game.HardIapDatas == null || !data.Game.HardIapDatas.TryGetValue(type, out offer) || offer == null)
            {
                return Reply.Invalid("unknown hardCurrencyIapType " + type);
            }
            string receipt = Text(message, "receipt");
            string transaction;
            Reply refused = CheckReceipt(account, receipt, offer.GooglePlayStoreId, out transaction);
            if (refused != null)
            {
                return refused;
            }
            account.Stats.HardCurrency += offer.HardCurrencyReward;
            account.UsedReceipts.Add(transaction);
            account.UserInfo.HardCurrencyPurchaseInfoList.Add(new JObject
            {
                ["hardCurrencyIapType"] = type,
                ["purchaseDate"] = now,
                ["receipt"] = receipt
            });
            return Reply.Ok(new { hardCurrency = account.Stats.HardCurrency }, type + ": +" + offer.HardCurrencyReward + " trophies");
        }

        private Reply BuyKit(Account account, JObject message, long now)
        {
            string type = Text(message, "kitIapType");
            KitConfig kit = type == null ? null : data.Game.Kit(type);
            if (kit == null)
            {
                return Reply.Invalid("unknown kitIapType " + type);
            }
            string receipt = Text(message, "receipt");
            string transaction;
            Reply refused = CheckReceipt(account, receipt, kit.GooglePlayStoreId, out transaction);
            if (refused != null)
            {
                return refused;
            }
            StatsInfoDoc stats = account.Stats;
            stats.SoftCurrency += kit.SoftCurrency;
            stats.HardCurrency += kit.HardCurrency;
            Rewards.AddFanBoostDays(account, kit.DaysOfFanBoost, now);
            stats.Rewards.AddRange(kit.PackRewardTypes ?? new List<string>());
            account.UsedReceipts.Add(transaction);
            account.UserInfo.KitPurchaseInfoList.Add(new JObject
            {
                ["kitIapType"] = type,
                ["purchaseDate"] = now,
                ["receipt"] = receipt
            });
            return Reply.Ok(new { softCurrency = stats.SoftCurrency, hardCurrency = stats.HardCurrency, xpBoostEndTime = stats.XpBoostEndTime, rewards = stats.Rewards },
                "kit " + type);
        }

        private Reply BuySoftCurrency(Account account, JObject message, long now)
        {
            string type = Text(message, "softCurrencyIapType");
            SoftCurrencyOffer offer;
            if (type == null || data.Store.SoftCurrency == null || !data.Store.SoftCurrency.TryGetValue(type, out offer))
            {
                return Reply.Invalid("unknown softCurrencyIapType " + type);
            }
            if (account.Stats.HardCurrency < offer.HardCurrencyPrice)
            {
                return Reply.Invalid(type + " costs " + offer.HardCurrencyPrice + " trophies, has " + account.Stats.HardCurrency);
            }
            account.Stats.HardCurrency -= offer.HardCurrencyPrice;
            account.Stats.SoftCurrency += offer.SoftCurrencyReward;
            account.UserInfo.SoftCurrencyPurchaseInfoList.Add(new JObject
            {
                ["softCurrencyIapType"] = type,
                ["purchaseDate"] = now
            });
            return Reply.Ok(new { softCurrency = account.Stats.SoftCurrency, hardCurrency = account.Stats.HardCurrency }, type);
        }

        private Reply BuyExperienceBoost(Account account, JObject message, long now)
        {
            string type = Text(message, "experienceBoostIapType");
            ExperienceBoostOffer offer;
            if (type == null || data.Store.ExperienceBoosts == null || !data.Store.ExperienceBoosts.TryGetValue(type, out offer))
            {
                return Reply.Invalid("unknown experienceBoostIapType " + type);
            }
            if (account.Stats.HardCurrency < offer.HardCurrencyPrice)
            {
                return Reply.Invalid(type + " costs " + offer.HardCurrencyPrice + " trophies, has " + account.Stats.HardCurrency);
            }
            account.Stats.HardCurrency -= offer.HardCurrencyPrice;
            Rewards.AddFanBoostMilliseconds(account, offer.Hours * 3600L * 1000, now);
            account.UserInfo.ExperienceBoostPurchaseInfoList.Add(new JObject
            {
                ["experienceIapType"] = type,
                ["purchaseDate"] = now,
                ["expirationDate"] = account.Stats.XpBoostEndTime
            });
            return Reply.Ok(new { xpBoostEndTime = account.Stats.XpBoostEndTime, hardCurrency = account.Stats.HardCurrency }, type);
        }

        /// <summary>A bought pack joins the rewards waiting to be opened (CONSUME_PACK opens it).</summary>
        private Reply BuyPack(Account account, JObject message, long now)
        {
            string type = Text(message, "packType");
            PackOffer offer;
            if (type == null || data.Store.Packs == null || !data.Store.Packs.TryGetValue(type, out offer) || !rewards.HasTable(type))
            {
                return Reply.Invalid("pack not for sale: " + type);
            }
            if (account.Stats.HardCurrency < offer.HardCurrencyPrice)
            {
                return Reply.Invalid(type + " costs " + offer.HardCurrencyPrice + " trophies, has " + account.Stats.HardCurrency);
            }
            account.Stats.HardCurrency -= offer.HardCurrencyPrice;
            account.Stats.Rewards.Add(type);
            return Reply.Ok(new { hardCurrency = account.Stats.HardCurrency, rewards = account.Stats.Rewards }, type);
        }

        /// <summary>
        /// The stand-in's receipt check. A Unity IAP receipt (Store, TransactionID, Payload holding
        /// Google Play's purchase data as "json") must come from Google Play, be a purchase of the
        /// product's store id, and its order must not have been used before by this account.
        /// </summary>
        private static Reply CheckReceipt(Account account, string receipt, string storeId, out string order)
        {
            order = null;
            JObject unified, purchase;
            try
            {
                unified = JObject.Parse(receipt);
                purchase = JObject.Parse((string)JObject.Parse((string)unified["Payload"])["json"]);
            }
            catch (Exception)
            {
                return Reply.Invalid("unreadable receipt");
            }
            order = (string)purchase["orderId"];
            if ((string)unified["Store"] != "GooglePlay" || string.IsNullOrEmpty(order) || (int?)purchase["purchaseState"] != 0)
            {
                return Reply.Invalid("not a Google Play purchase");
            }
            if ((string)purchase["productId"] != storeId)
            {
                return Reply.Invalid("receipt of " + purchase["productId"] + ", not of " + storeId);
            }
            if (account.UsedReceipts.Contains(order))
            {
                return Reply.Invalid("receipt already used");
            }
            return null;
        }

        // ---------------------------------------------------------------- fields

        /// <summary>A string field (enums come by name).</summary>
        public static string Text(JObject message, string name)
        {
            JToken token = message[name];
            return token != null && token.Type == JTokenType.String ? (string)token : null;
        }

        public static int? Number(JObject message, string name)
        {
            JToken token = message[name];
            if (token == null || token.Type != JTokenType.Integer)
            {
                return null;
            }
            long value = (long)token;
            return value < int.MinValue || value > int.MaxValue ? (int?)null : (int)value;
        }

        private static string Describe(PackRewardDoc reward)
        {
            var parts = new List<string> { reward.PackType + " #" + reward.RewardId };
            if (reward.Coins > 0) parts.Add(reward.Coins + " coins");
            if (reward.Trophies > 0) parts.Add(reward.Trophies + " trophies");
            parts.AddRange(reward.CommonCardReward.Select(pair => pair.Value + " " + pair.Key));
            parts.AddRange(reward.SpecialCardsReward);
            if (reward.DaysOfFanBoost > 0) parts.Add(reward.DaysOfFanBoost + " fan boost days");
            return string.Join(", ", parts);
        }
    }
}
