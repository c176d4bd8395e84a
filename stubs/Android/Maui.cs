// Stand-in for the Android host (not the real API): Maui's Platform.Init as 001 calls it, and a namespace placeholder.
namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }
    }
}

namespace Microsoft.Maui.Networking
{
    /// <summary>Placeholder: AndroidReaderApplication.cs imports this namespace and uses nothing in it.</summary>
    public enum NetworkAccess
    {
        Unknown = 0,
    }
}
