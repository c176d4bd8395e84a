using System;
using System.IO;

namespace RALROZA.AndroidReader.Services
{
    /// <summary>
    /// Reads the files of the app's web bundle, which ship as app assets (build/...).
    /// </summary>
    public static class WebInterpreter
    {
        public class FileDispatcher
        {
            /// <summary>The asset's bytes; none when the app does not ship it.</summary>
            public byte[] GetBytes(string assetPath)
            {
                using (Stream stream = Open(assetPath))
                using (var buffer = new MemoryStream())
                {
                    stream?.CopyTo(buffer);
                    return buffer.ToArray();
                }
            }

            /// <summary>The asset as a stream, or null when the app does not ship it.</summary>
            public Stream Open(string assetPath)
            {
                try
                {
                    return global::Android.App.Application.Context.Assets.Open(assetPath);
                }
                catch (Exception)
                {
                    // A missing asset throws (FileNotFoundException).
                    return null;
                }
            }

            public bool Exists(string assetPath)
            {
                using (Stream stream = Open(assetPath))
                {
                    return stream != null;
                }
            }
        }
    }
}
