// Part of the stand-in backend: names and numbers shared with the client, and small helpers.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    /// <summary>
    /// The client's UserServiceResult: HTTP error bodies carry the number ({"resultCode": n}),
    /// socket replies the name (SERVER_RESPONSE "message"). Keep both as the client has them.
    /// </summary>
    public enum UserServiceResult
    {
        SUCCESS = 0,
        CONNECTION_FAILED = 1,
        AUTHENTICATION_FAILED = 2,
        UNKNOWN_ERROR = 3,
        INVALID_DATA = 4
    }

    public static class Clock
    {
        public const long DAY_MS = 24L * 60 * 60 * 1000;

        /// <summary>Unix time in milliseconds, as the client's TimeUtils.GetEpochTime.</summary>
        public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public static class Aliases
    {
        /// <summary>The alias if its length is allowed (after trimming), else null.</summary>
        public static string Clean(string alias, ServerSettings settings)
        {
            if (alias == null)
            {
                return null;
            }
            alias = alias.Trim();
            return alias.Length >= settings.AliasMinLength && alias.Length <= settings.AliasMaxLength ? alias : null;
        }
    }

    /// <summary>Server-to-client socket frames: {"type": GameMessageType name, ...fields}.</summary>
    public static class Frames
    {
        public static JObject Of(string type, JObject fields = null)
        {
            var frame = new JObject { ["type"] = type };
            if (fields != null)
            {
                foreach (var property in fields.Properties())
                {
                    frame[property.Name] = property.Value;
                }
            }
            return frame;
        }

        /// <summary>An object as JSON text in the server's shapes (camelCase, nulls kept).</summary>
        public static string Text(object value) => JsonConvert.SerializeObject(value, AccountStore.Json);

        public static JToken Token(object value) => JToken.FromObject(value, JsonSerializer.Create(AccountStore.Json));
    }
}
