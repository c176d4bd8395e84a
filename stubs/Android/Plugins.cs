// Stand-in for the Android host (not the real API): Plugin.StoreReview and Plugin.SecureStorage as 001 calls them.
using System.Text.Json;
using Android.StandIn;

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        Task RequestReview(bool testMode);
    }

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new StoreReview();

        private sealed class StoreReview : IStoreReview
        {
            public Task RequestReview(bool testMode)
            {
                Device.Tell("store review requested");
                return Task.CompletedTask;
            }
        }
    }
}

namespace Plugin.SecureStorage
{
    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);

        bool SetValue(string key, string value);
    }

    public static class CrossSecureStorage
    {
        public static ISecureStorage Current { get; } = new FileSecureStorage();

        /// <summary>Keeps the values in a JSON file in the app's private data folder (no key store here).</summary>
        private sealed class FileSecureStorage : ISecureStorage
        {
            private readonly object gate = new object();

            private static string FilePath => Path.Combine(Device.DataDirectory, "data", Device.PackageName, "shared_prefs", "SecureStorage.json");

            public string GetValue(string key, string defaultValue = null)
            {
                lock (gate)
                {
                    return Load().TryGetValue(key, out var value) ? value : defaultValue;
                }
            }

            public bool SetValue(string key, string value)
            {
                lock (gate)
                {
                    var values = Load();
                    values[key] = value;
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                    return true;
                }
            }

            private static Dictionary<string, string> Load()
                => File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
        }
    }
}
