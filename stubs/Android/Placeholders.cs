// Stand-in for the Android host (not the real API): placeholders for namespaces 001 imports but uses nothing from.
namespace Android.Provider
{
    /// <summary>Placeholder so that the namespace exists.</summary>
    public static class MediaStore
    {
    }
}

namespace Android.Print
{
    /// <summary>Placeholder so that the namespace exists.</summary>
    public sealed class PrintAttributes
    {
    }
}

namespace Java.Util.Zip
{
    /// <summary>Placeholder so that the namespace exists.</summary>
    public sealed class CRC32
    {
    }
}

namespace Java.Nio.Channels
{
    /// <summary>Placeholder so that the namespace exists.</summary>
    public abstract class FileChannel
    {
    }
}
