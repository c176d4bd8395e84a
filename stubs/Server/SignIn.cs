// Stand-in for the publisher's server, and for the Microsoft sign-in service that cannot be reached here.
// GET /signin/token?user=<account> issues an id token for that account: a JWT (HS256) signed with the key in
// the data folder (signin-key.txt), valid one hour, with the account in "preferred_username". The server's
// SsoLoginReq accepts such a token when its signature and time hold and the account is a user's SsoName
// (sample: alice@harbourlight.example is alice); a ProvLoginReq carrying a token, only when the token names its user.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PublisherServer
{
    public static class SignIn
    {
        const string Audience = "publisher-server";

        static byte[] Key(Store store)
        {
            var path = store.PathOf("signin-key.txt");
            lock (store.Sync)
            {
                if (!File.Exists(path))
                    File.WriteAllText(path, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
                return Convert.FromBase64String(File.ReadAllText(path).Trim());
            }
        }

        static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        static byte[] UnB64(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }

        public static string Issue(Store store, string account)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var header = B64(JsonSerializer.SerializeToUtf8Bytes(new { alg = "HS256", typ = "JWT" }));
            var payload = B64(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
            {
                ["preferred_username"] = account, ["aud"] = Audience, ["iat"] = now, ["exp"] = now + 3600, ["nonce"] = Guid.NewGuid().ToString("N")
            }));
            var signature = B64(HMACSHA256.HashData(Key(store), Encoding.ASCII.GetBytes(header + "." + payload)));
            return header + "." + payload + "." + signature;
        }

        /// <summary>The user a token stands for, or null when the token is not one of ours, has expired or names no user.</summary>
        public static UserRec Verify(Store store, string token, string userName)
        {
            var parts = (token ?? "").Split('.');
            if (parts.Length != 3)
                return null;
            try
            {
                var expected = HMACSHA256.HashData(Key(store), Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
                if (!CryptographicOperations.FixedTimeEquals(expected, UnB64(parts[2])))
                    return null;
                using var doc = JsonDocument.Parse(UnB64(parts[1]));
                var claims = doc.RootElement;
                if (claims.GetProperty("aud").GetString() != Audience || claims.GetProperty("exp").GetInt64() < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                    return null;
                var account = claims.GetProperty("preferred_username").GetString();
                if (!string.IsNullOrEmpty(userName) && !string.Equals(userName, account, StringComparison.OrdinalIgnoreCase))
                    return null;
                return store.Users.FirstOrDefault(u => !string.IsNullOrEmpty(u.SsoName) && string.Equals(u.SsoName, account, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
            {
                return null;
            }
        }
    }
}
