// Part of the stand-in backend: the data files it answers from (game configuration, new-account
// template, pack tables, redeem codes, store prices, server settings).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    /// <summary>
    /// The read-only data of the server, loaded once from the Data folder next to the program.
    /// GameData.json is the game's own default configuration (linked from src/Data), sent to the
    /// client as it is plus the server clock, and read here in the client's GameData shape
    /// (its JsonProperty names).
    /// </summary>
    public sealed class ServerData
    {
        public GameConfig Game { get; private set; }
        public JObject GameDataJson { get; private set; }
        public JObject NewAccount { get; private set; }
        public PackTables Packs { get; private set; }
        public Dictionary<string, RedeemCodeDefinition> RedeemCodes { get; private set; }
        public StoreData Store { get; private set; }
        public ServerSettings Settings { get; private set; }

        /// <summary>Common card types: the keys of the configuration's cardDatas.</summary>
        public List<string> CommonCards { get; private set; }

        /// <summary>
        /// Loads the data files from folder; a ServerSettings.json or GameData.json in the accounts
        /// folder (dataDir) takes the place of the shipped one.
        /// </summary>
        public static ServerData Load(string folder, string dataDir)
        {
            var data = new ServerData();
            data.GameDataJson = JObject.Parse(Read(File.Exists(Path.Combine(dataDir, "GameData.json")) ? dataDir : folder, "GameData.json"));
            data.Game = data.GameDataJson.ToObject<GameConfig>();
            data.NewAccount = JObject.Parse(Read(folder, "NewAccount.json"));
            data.Packs = JsonConvert.DeserializeObject<PackTables>(Read(folder, "Packs.json"));
            data.RedeemCodes = new Dictionary<string, RedeemCodeDefinition>(StringComparer.OrdinalIgnoreCase);
            var codes = JsonConvert.DeserializeObject<RedeemCodeFile>(Read(folder, "RedeemCodes.json"));
            foreach (var pair in codes.Codes ?? new Dictionary<string, RedeemCodeDefinition>())
            {
                data.RedeemCodes[pair.Key.Trim()] = pair.Value;
            }
            data.Store = JsonConvert.DeserializeObject<StoreData>(Read(folder, "Store.json"));
            data.Settings = JsonConvert.DeserializeObject<ServerSettings>(Read(File.Exists(Path.Combine(dataDir, "ServerSettings.json")) ? dataDir : folder, "ServerSettings.json"));
            data.CommonCards = (data.Game.CardDatas ?? new Dictionary<string, JObject>()).Keys.ToList();
            data.Check();
            return data;
        }

        /// <summary>
        /// The configuration as the client gets it: the file plus serverTime (Unix ms), from which
        /// GameData.GetCurrentServerTimeInMilliseconds keeps the server's clock.
        /// </summary>
        public string GameDataForClient(long now)
        {
            var copy = (JObject)GameDataJson.DeepClone();
            copy["serverTime"] = now;
            return copy.ToString(Formatting.None);
        }

        private void Check()
        {
            if (CommonCards.Count == 0)
            {
                throw new InvalidDataException("GameData.json has no cardDatas: no common cards to deal.");
            }
            foreach (var pack in Packs.Packs ?? new Dictionary<string, PackTable>())
            {
                foreach (var card in (pack.Value.CommonCards ?? new Dictionary<string, int>()).Keys)
                {
                    if (!CommonCards.Contains(card))
                    {
                        throw new InvalidDataException("Packs.json: pack " + pack.Key + " names " + card + ", not a common card of GameData.json.");
                    }
                }
            }
            foreach (var code in RedeemCodes)
            {
                if (!Packs.Packs.ContainsKey(code.Value.Pack ?? ""))
                {
                    throw new InvalidDataException("RedeemCodes.json: code " + code.Key + " uses unknown pack " + code.Value.Pack + ".");
                }
            }
        }

        private static string Read(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Missing data file " + path, path);
            }
            return File.ReadAllText(path);
        }
    }

    /// <summary>The parts of the client's GameData the server computes with (same JSON names).</summary>
    public sealed class GameConfig
    {
        [JsonProperty("timePackWaitTimeInSeconds")] public int TimePackWaitTimeInSeconds { get; set; }
        [JsonProperty("goalPackWaitTimeInSeconds")] public int GoalPackWaitTimeInSeconds { get; set; }
        [JsonProperty("videoAdSoftCurrencyReward")] public int VideoAdSoftCurrencyReward { get; set; }
        [JsonProperty("upgradeCardCosts")] public List<int> UpgradeCardCosts { get; set; }
        [JsonProperty("upgradeSoftCurrencyCosts")] public List<int> UpgradeSoftCurrencyCosts { get; set; }
        [JsonProperty("experienceRequirements")] public List<int> ExperienceRequirements { get; set; }
        [JsonProperty("cardDatas")] public Dictionary<string, JObject> CardDatas { get; set; }
        [JsonProperty("arenaDatas")] public Dictionary<string, ArenaConfig> ArenaDatas { get; set; }
        [JsonProperty("dailyRewards")] public Dictionary<int, DailyRewardConfig> DailyRewards { get; set; }
        [JsonProperty("hardIapDatas")] public Dictionary<string, HardIapConfig> HardIapDatas { get; set; }
        [JsonProperty("starterKitIapData")] public KitConfig StarterKitIapData { get; set; }
        [JsonProperty("proKitIapData")] public KitConfig ProKitIapData { get; set; }

        /// <summary>As GameData.GetUpgradeCardCost: the table by level, the last entry past its end.</summary>
        public int UpgradeCardCost(int level) => ForLevel(UpgradeCardCosts, level);

        public int UpgradeSoftCurrencyCost(int level) => ForLevel(UpgradeSoftCurrencyCosts, level);

        public KitConfig Kit(string kitType)
        {
            if (kitType == "STARTER") return StarterKitIapData;
            if (kitType == "PRO") return ProKitIapData;
            return null;
        }

        private static int ForLevel(List<int> table, int level)
        {
            if (table == null || table.Count == 0)
            {
                return 0;
            }
            return table[Math.Max(0, Math.Min(level, table.Count - 1))];
        }
    }

    public sealed class ArenaConfig
    {
        [JsonProperty("minLevel")] public int MinLevel { get; set; }
        [JsonProperty("entryFee")] public int EntryFee { get; set; }
    }

    public sealed class DailyRewardConfig
    {
        /// <summary>A RewardType name: GOLD (coins), TROPHIES (hard currency) or FAN_BOOST (days).</summary>
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("amount")] public int Amount { get; set; }
    }

    public sealed class HardIapConfig
    {
        [JsonProperty("hardCurrencyReward")] public int HardCurrencyReward { get; set; }
        [JsonProperty("googlePlayStoreId")] public string GooglePlayStoreId { get; set; }
    }

    public sealed class KitConfig
    {
        [JsonProperty("softCurrency")] public int SoftCurrency { get; set; }
        [JsonProperty("hardCurrency")] public int HardCurrency { get; set; }
        [JsonProperty("daysOfFanBoost")] public int DaysOfFanBoost { get; set; }
        [JsonProperty("packRewardTypes")] public List<string> PackRewardTypes { get; set; }
        [JsonProperty("googlePlayStoreId")] public string GooglePlayStoreId { get; set; }
    }

    /// <summary>Packs.json: the special card types and, by PackType name, how each pack is drawn.</summary>
    public sealed class PackTables
    {
        [JsonProperty("specialCards")] public List<string> SpecialCards { get; set; }
        [JsonProperty("packs")] public Dictionary<string, PackTable> Packs { get; set; }
    }

    /// <summary>
    /// One pack's draw: coins and trophies in [min, max]; fixed common cards plus
    /// commonCardKinds distinct random common types with commonCardsEach [min, max] cards each,
    /// every count times (1 + cardsPerLevel × (level − 1)); specialCards draws, each of which gives
    /// a special card the player has not got with the chance specialCardChance; days of fan boost.
    /// </summary>
    public sealed class PackTable
    {
        [JsonProperty("coins")] public int[] Coins { get; set; }
        [JsonProperty("trophies")] public int[] Trophies { get; set; }
        [JsonProperty("commonCards")] public Dictionary<string, int> CommonCards { get; set; }
        [JsonProperty("commonCardKinds")] public int CommonCardKinds { get; set; }
        [JsonProperty("commonCardsEach")] public int[] CommonCardsEach { get; set; }
        [JsonProperty("cardsPerLevel")] public double CardsPerLevel { get; set; }
        [JsonProperty("specialCards")] public int SpecialCards { get; set; }
        [JsonProperty("specialCardChance")] public double SpecialCardChance { get; set; } = 1;
        [JsonProperty("daysOfFanBoost")] public int DaysOfFanBoost { get; set; }
    }

    public sealed class RedeemCodeFile
    {
        [JsonProperty("codes")] public Dictionary<string, RedeemCodeDefinition> Codes { get; set; }
    }

    /// <summary>A code's reward: drawn from the pack table named by pack, with extra coins/trophies.</summary>
    public sealed class RedeemCodeDefinition
    {
        [JsonProperty("pack")] public string Pack { get; set; }
        [JsonProperty("extraCoins")] public int ExtraCoins { get; set; }
        [JsonProperty("extraTrophies")] public int ExtraTrophies { get; set; }
        /// <summary>Unix ms after which the code no longer works; 0 for never.</summary>
        [JsonProperty("expires")] public long Expires { get; set; }
    }

    /// <summary>
    /// Store.json: prices of what is bought with the hard currency (trophies), in the client's
    /// SoftCurrencyIapData / PackIapData shapes, and the experience boosts.
    /// </summary>
    public sealed class StoreData
    {
        [JsonProperty("softCurrencyIapDatas")] public Dictionary<string, SoftCurrencyOffer> SoftCurrency { get; set; }
        [JsonProperty("experienceBoostIapDatas")] public Dictionary<string, ExperienceBoostOffer> ExperienceBoosts { get; set; }
        [JsonProperty("packIapDatas")] public Dictionary<string, PackOffer> Packs { get; set; }
    }

    public sealed class SoftCurrencyOffer
    {
        [JsonProperty("softCurrencyReward")] public int SoftCurrencyReward { get; set; }
        [JsonProperty("hardCurrencyPrice")] public int HardCurrencyPrice { get; set; }
    }

    public sealed class ExperienceBoostOffer
    {
        [JsonProperty("hours")] public int Hours { get; set; }
        [JsonProperty("hardCurrencyPrice")] public int HardCurrencyPrice { get; set; }
    }

    public sealed class PackOffer
    {
        [JsonProperty("hardCurrencyPrice")] public int HardCurrencyPrice { get; set; }
    }

    public sealed class ServerSettings
    {
        /// <summary>Client versions the balancer serves; others get NO_SERVER_FOUND.</summary>
        [JsonProperty("supportedVersions")] public List<string> SupportedVersions { get; set; }
        [JsonProperty("aliasMinLength")] public int AliasMinLength { get; set; } = 4;
        [JsonProperty("aliasMaxLength")] public int AliasMaxLength { get; set; } = 15;
        [JsonProperty("guestAliasPrefix")] public string GuestAliasPrefix { get; set; } = "Guest";
        [JsonProperty("maxPictureId")] public int MaxPictureId { get; set; } = 20;
        /// <summary>The most coins one CLAIM_AD_REWARD may claim (a video reward, a refunded fee, doubled winnings, or pending ones added up).</summary>
        [JsonProperty("maxAdReward")] public int MaxAdReward { get; set; } = 2000;
        [JsonProperty("maxDeckSize")] public int MaxDeckSize { get; set; } = 4;
        /// <summary>Goals that fill the goal pack (the client shows n/10).</summary>
        [JsonProperty("goalsForGoalPack")] public int GoalsForGoalPack { get; set; } = 10;
        /// <summary>How many time packs can wait at most (the client shows two).</summary>
        [JsonProperty("maxStoredTimePacks")] public int MaxStoredTimePacks { get; set; } = 2;
        /// <summary>Wait between a socket's open and its INITIAL_DATA (see GameSocket.OnOpen).</summary>
        [JsonProperty("initialDataDelayMs")] public int InitialDataDelayMs { get; set; } = 250;
        [JsonProperty("sessionsKeptPerAccount")] public int SessionsKeptPerAccount { get; set; } = 10;
    }
}
