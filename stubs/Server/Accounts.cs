// Part of the stand-in backend: the stored accounts (one JSON file per account).
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace StandInServer
{
    /// <summary>
    /// The user's information in the client's UserInfo JSON shape (camelCase names, enums by name,
    /// observable values as plain values). cardInfos maps every owned card type to its level and
    /// count; an owned special card maps to null, as ObsDictionary.Add(card) leaves it.
    /// </summary>
    public sealed class UserInfoDoc
    {
        public Dictionary<string, CardInfoDoc> CardInfos { get; set; } = new Dictionary<string, CardInfoDoc>();
        public AccountInfoDoc AccountInfo { get; set; } = new AccountInfoDoc();
        public StatsInfoDoc StatsInfo { get; set; } = new StatsInfoDoc();
        public List<JObject> SoftCurrencyPurchaseInfoList { get; set; } = new List<JObject>();
        public List<JObject> HardCurrencyPurchaseInfoList { get; set; } = new List<JObject>();
        public List<JObject> ExperienceBoostPurchaseInfoList { get; set; } = new List<JObject>();
        public List<JObject> KitPurchaseInfoList { get; set; } = new List<JObject>();
        public List<string> SpecialCardsDeck { get; set; } = new List<string>();
    }

    public sealed class CardInfoDoc
    {
        public int Level { get; set; }
        public int Cards { get; set; }
    }

    public sealed class AccountInfoDoc
    {
        public long UserId { get; set; }
        /// <summary>Spelled as the client spells it. Here: the Facebook token the account signed in with.</summary>
        public string FacebooId { get; set; }
        public string GooglePlayId { get; set; }
        public string GameCenterId { get; set; }
        public string Alias { get; set; }
        public int PictureId { get; set; }
    }

    public sealed class StatsInfoDoc
    {
        public int Level { get; set; }
        public int LevelExperience { get; set; }
        public int TotalExperience { get; set; }
        public long XpBoostEndTime { get; set; }
        public int SoftCurrency { get; set; }
        public int HardCurrency { get; set; }
        public int Wins { get; set; }
        public int Losses { get; set; }
        public int Ties { get; set; }
        public List<string> Rewards { get; set; } = new List<string>();
        public int LastRedeemedDailyReward { get; set; }
        public long FirstDailyRewardDate { get; set; }
        /// <summary>Start of the time pack clock: a pack is ready once TimePackWaitTimeInSeconds have passed since.</summary>
        public long TimePackRewardAvailableDate { get; set; }
        public int GoalsScored { get; set; }
        /// <summary>Start of the goal pack clock (as the client reads it).</summary>
        public long GoalPackAvailableDate { get; set; }
    }

    /// <summary>One stored account: the user's information and what only the server knows.</summary>
    public sealed class Account
    {
        public UserInfoDoc UserInfo { get; set; } = new UserInfoDoc();
        public List<string> Sessions { get; set; } = new List<string>();
        public List<string> RedeemedCodes { get; set; } = new List<string>();
        public List<string> UsedReceipts { get; set; } = new List<string>();
        public int NextRewardId { get; set; } = 1;
        public long CreatedAt { get; set; }

        [JsonIgnore] public long UserId => UserInfo.AccountInfo.UserId;
        [JsonIgnore] public StatsInfoDoc Stats => UserInfo.StatsInfo;
    }

    /// <summary>
    /// All accounts, kept in memory and written to DATA_DIR/accounts/&lt;userId&gt;.json on each
    /// change. Callers change accounts inside lock (store.Sync) and then call Save.
    /// </summary>
    public sealed class AccountStore
    {
        public static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = false, OverrideSpecifiedNames = false }
            },
            NullValueHandling = NullValueHandling.Include,
            Formatting = Formatting.None
        };

        public readonly object Sync = new object();

        private readonly string folder;
        private readonly ServerData data;
        private readonly Dictionary<long, Account> byId = new Dictionary<long, Account>();
        private readonly Dictionary<string, Account> bySession = new Dictionary<string, Account>();

        public AccountStore(string dataDir, ServerData data)
        {
            this.data = data;
            folder = Path.Combine(dataDir, "accounts");
            Directory.CreateDirectory(folder);

            foreach (string file in Directory.GetFiles(folder, "*.json"))
            {
                try
                {
                    var account = JsonConvert.DeserializeObject<Account>(File.ReadAllText(file), Json);
                    if (account == null || account.UserId <= 0)
                    {
                        throw new InvalidDataException("no user id");
                    }
                    byId[account.UserId] = account;
                    foreach (string session in account.Sessions)
                    {
                        bySession[session] = account;
                    }
                }
                catch (Exception exception)
                {
                    ServerLog.Line("Skipped unreadable account file " + file + ": " + exception.Message);
                }
            }
        }

        public int Count
        {
            get { lock (Sync) return byId.Count; }
        }

        public Account BySession(string session)
        {
            if (string.IsNullOrEmpty(session))
            {
                return null;
            }
            lock (Sync)
            {
                Account account;
                return bySession.TryGetValue(session, out account) ? account : null;
            }
        }

        public Account ById(long userId)
        {
            lock (Sync)
            {
                Account account;
                return byId.TryGetValue(userId, out account) ? account : null;
            }
        }

        public Account ByGooglePlayId(string googlePlayId)
        {
            lock (Sync)
            {
                return byId.Values.FirstOrDefault(a => a.UserInfo.AccountInfo.GooglePlayId == googlePlayId);
            }
        }

        public Account ByFacebookToken(string token)
        {
            lock (Sync)
            {
                return byId.Values.FirstOrDefault(a => a.UserInfo.AccountInfo.FacebooId == token);
            }
        }

        /// <summary>
        /// A new account from Data/NewAccount.json: the next free positive user id, the alias given
        /// (or a generated "Guest1234"), the time pack clock started now. Stored at once.
        /// </summary>
        public Account Create(string alias, string googlePlayId, string facebookToken, long now)
        {
            lock (Sync)
            {
                var account = new Account
                {
                    UserInfo = data.NewAccount.ToObject<UserInfoDoc>(JsonSerializer.Create(Json)),
                    CreatedAt = now
                };
                AccountInfoDoc info = account.UserInfo.AccountInfo ?? (account.UserInfo.AccountInfo = new AccountInfoDoc());
                info.UserId = byId.Count == 0 ? 1 : byId.Keys.Max() + 1;
                info.Alias = alias ?? GuestAlias();
                info.GooglePlayId = googlePlayId;
                info.FacebooId = facebookToken;
                account.Stats.TimePackRewardAvailableDate = now;
                // Stored first: an account that could not be written does not exist.
                Save(account);
                byId[info.UserId] = account;
                return account;
            }
        }

        /// <summary>Opens a new session (the cookie value) for the account; old ones past the kept count end.</summary>
        public string NewSession(Account account)
        {
            lock (Sync)
            {
                string session = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
                account.Sessions.Add(session);
                bySession[session] = account;
                while (account.Sessions.Count > Math.Max(1, data.Settings.SessionsKeptPerAccount))
                {
                    bySession.Remove(account.Sessions[0]);
                    account.Sessions.RemoveAt(0);
                }
                Save(account);
                return session;
            }
        }

        public void Save(Account account)
        {
            lock (Sync)
            {
                string path = Path.Combine(folder, account.UserId + ".json");
                string temp = path + ".tmp";
                File.WriteAllText(temp, JsonConvert.SerializeObject(account, Formatting.Indented, Json));
                File.Move(temp, path, true);
            }
        }

        /// <summary>The UserInfo JSON text the client gets in INITIAL_DATA.</summary>
        public string UserInfoJson(Account account)
        {
            lock (Sync)
            {
                return JsonConvert.SerializeObject(account.UserInfo, Json);
            }
        }

        private string GuestAlias()
        {
            string prefix = data.Settings.GuestAliasPrefix ?? "Guest";
            return prefix + RandomNumberGenerator.GetInt32(1000, 10000);
        }
    }
}
