// Stand-in for the Android host (not the real API): Java.Lang, Java.IO, Java.Util, Java.Interop members 001 calls.
using System.Globalization;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public static class JavaSystem
    {
        // No proxy is configured on the stand-in device, so every property is unset.
        public static Java.Util.Properties Properties { get; } = new Java.Util.Properties();
    }
}

namespace Java.Util
{
    public class Properties : Java.Lang.Object
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetProperty(string name)
        {
            lock (values)
            {
                return values.TryGetValue(name, out var value) ? value : null;
            }
        }
    }

    public class Locale : Java.Lang.Object
    {
        private Locale(string language)
        {
            Language = language;
        }

        public static Locale Default => new Locale(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

        public string Language { get; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public string AbsolutePath => System.IO.Path.GetFullPath(path);

        public bool SetReadable(bool readable) => System.IO.File.Exists(path) || System.IO.Directory.Exists(path);

        public override string ToString() => path;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
    }
}
