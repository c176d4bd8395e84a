using System;
using System.Collections.Generic;

namespace RALROZA.Utility.Constants
{
    /// <summary>
    /// Media types of the web resources a book carries, keyed by file extension (lower case, with the dot).
    /// </summary>
    public static class WebMimeTypes
    {
        public static readonly Dictionary<string, string> WebMappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".woff", "font/woff" },
            { ".woff2", "font/woff2" },
            { ".eot", "application/vnd.ms-fontobject" },
            { ".ttf", "font/ttf" },
            { ".glb", "model/gltf-binary" },
        };
    }
}
