// Part of the stand-in backend: packs drawn from Data/Packs.json and rewards applied to accounts.

namespace StandInServer
{
    /// <summary>The client's PackRewardData (same JSON names; empty map and list rather than null).</summary>
    public sealed class PackRewardDoc
    {
        public int RewardId { get; set; }
        public string PackType { get; set; }
        public Dictionary<string, int> CommonCardReward { get; set; } = new Dictionary<string, int>();
        public List<string> SpecialCardsReward { get; set; } = new List<string>();
        public int Coins { get; set; }
        public int Trophies { get; set; }
        public int DaysOfFanBoost { get; set; }
    }

    /// <summary>
    /// Opens packs into rewards and applies rewards to a stored account the way the client
    /// applies them to its copy: coins to softCurrency, trophies to hardCurrency, common cards to
    /// the card's count, special cards as owned (cardInfos key with null), fan boost days onto
    /// xpBoostEndTime (from now, or from its end if it is still running).
    /// </summary>
    public sealed class Rewards
    {
        private readonly ServerData data;

        public Rewards(ServerData data)
        {
            this.data = data;
        }

        public bool HasTable(string table) => table != null && data.Packs.Packs.ContainsKey(table);

        /// <summary>Draws a pack from the table for this account (not yet applied).</summary>
        public PackRewardDoc Draw(Account account, string table, string packType)
        {
            PackTable pack = data.Packs.Packs[table];
            Random random = Random.Shared;
            var reward = new PackRewardDoc
            {
                RewardId = account.NextRewardId++,
                PackType = packType,
                Coins = Between(pack.Coins, random),
                Trophies = Between(pack.Trophies, random),
                DaysOfFanBoost = Math.Max(0, pack.DaysOfFanBoost)
            };

            int level = Math.Max(1, account.Stats.Level);
            double scale = 1 + Math.Max(0, pack.CardsPerLevel) * (level - 1);

            // Only card types the client already has an entry for: it adds to that entry's count.
            List<string> owned = data.CommonCards.Where(card => account.UserInfo.CardInfos.TryGetValue(card, out var info) && info != null).ToList();
            foreach (var fixedCards in pack.CommonCards ?? new Dictionary<string, int>())
            {
                if (owned.Contains(fixedCards.Key) && fixedCards.Value > 0)
                {
                    Add(reward.CommonCardReward, fixedCards.Key, (int)Math.Round(fixedCards.Value * scale));
                }
            }
            foreach (string card in owned.OrderBy(card => random.Next()).Take(Math.Max(0, pack.CommonCardKinds)))
            {
                int count = (int)Math.Round(Between(pack.CommonCardsEach, random) * scale);
                if (count > 0)
                {
                    Add(reward.CommonCardReward, card, count);
                }
            }

            var missing = (data.Packs.SpecialCards ?? new List<string>()).Where(card => !account.UserInfo.CardInfos.ContainsKey(card)).ToList();
            for (int i = 0; i < pack.SpecialCards && missing.Count > 0; i++)
            {
                if (random.NextDouble() < pack.SpecialCardChance)
                {
                    string card = missing[random.Next(missing.Count)];
                    missing.Remove(card);
                    reward.SpecialCardsReward.Add(card);
                }
            }
            return reward;
        }

        public void Apply(Account account, PackRewardDoc reward, long now)
        {
            StatsInfoDoc stats = account.Stats;
            stats.SoftCurrency += reward.Coins;
            stats.HardCurrency += reward.Trophies;
            foreach (var cards in reward.CommonCardReward)
            {
                CardInfoDoc info;
                if (!account.UserInfo.CardInfos.TryGetValue(cards.Key, out info) || info == null)
                {
                    info = new CardInfoDoc { Level = 1 };
                    account.UserInfo.CardInfos[cards.Key] = info;
                }
                info.Cards += cards.Value;
            }
            foreach (string card in reward.SpecialCardsReward)
            {
                if (!account.UserInfo.CardInfos.ContainsKey(card))
                {
                    account.UserInfo.CardInfos[card] = null;
                }
            }
            AddFanBoostDays(account, reward.DaysOfFanBoost, now);
        }

        public static void AddFanBoostDays(Account account, int days, long now)
        {
            AddFanBoostMilliseconds(account, days * Clock.DAY_MS, now);
        }

        public static void AddFanBoostMilliseconds(Account account, long milliseconds, long now)
        {
            if (milliseconds <= 0)
            {
                return;
            }
            StatsInfoDoc stats = account.Stats;
            stats.XpBoostEndTime = Math.Max(stats.XpBoostEndTime, now) + milliseconds;
        }

        private static void Add(Dictionary<string, int> cards, string card, int count)
        {
            int had;
            cards.TryGetValue(card, out had);
            cards[card] = had + count;
        }

        private static int Between(int[] range, Random random)
        {
            if (range == null || range.Length == 0)
            {
                return 0;
            }
            int min = range[0];
            int max = range.Length > 1 ? Math.Max(range[0], range[1]) : range[0];
            return Math.Max(0, random.Next(min, max + 1));
        }
    }
}
