/*
 * Turns a book's binary resources into displayable HTML and looks up resources, resource metadata,
 * stylesheets and scripts from the injected book. FormatResource picks a MIME type, an HTML
 * element and extra script statements for each resource type. Images then fill a template embedded
 * in Utility.dll, while other media fill an inline script template that rebuilds the bytes in the
 * browser. Text and HTML are returned decoded, and unknown types get a fixed message. The
 * remaining methods read book.Content or book.MetaContent directly, and the stylesheet and script
 * getters decode each matching resource as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using RALROZA.Common;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;

namespace RALROZA.Presenters.Default
{
    public class ResourcePresenter
    {
        private readonly RALROZA.Interfaces.IBookClass book;

        public ResourcePresenter(RALROZA.Interfaces.IBookClass book)
        {
            this.book = book;
        }

        public String FormatResource(ResourceType type, byte[] value, String title)
        {
            var html = "";
            // The bytes are encoded up front for every type so the templates below can splice them
            // in. The text branches return before this value is used, and the Base64 branch
            // re-encodes.
            var base64 = Convert.ToBase64String(value);
            var resourceType = "";
            var elementType = "";
            var extraArgs = "";


            // Each media case only records its MIME type, element name and extra script
            // statements, and the HTML is built after the switch. For images the title is
            // concatenated into a single-quoted JavaScript string for the alt text.
            switch (type)
            {
                case ResourceType.Video:
                    resourceType = "video/mp4";
                    elementType = "video";
                    extraArgs =
                        "emb.controls = true;emb.controlsList = 'nodownload';emb.type='video/mp4';";
                    break;
                case ResourceType.GIF:
                    resourceType = "image/gif";
                    elementType = "img";
                    extraArgs = "emb.alt = '" + title + "';";
                    break;
                case ResourceType.JPG:
                    resourceType = "image/jpg";
                    elementType = "img";
                    extraArgs = "emb.alt = '" + title + "';";
                    break;
                case ResourceType.PNG:
                    resourceType = "image/png";
                    elementType = "img";
                    extraArgs = "emb.alt = '" + title + "';";
                    break;
                case ResourceType.AudioEffect:
                    resourceType = "audio/mp3";
                    elementType = "audio";
                    extraArgs = "emb.controls = true;emb.controlsList = 'nodownload';";
                    break;
                case ResourceType.PDF:
                    resourceType = "application/pdf";
                    elementType = "embed";
                    extraArgs = "emb.style.width='100%';emb.style.height='100%';";
                    break;
                // Text-like resources are returned as their UTF-8 decoding, with no wrapping.
                case ResourceType.Html:
                case ResourceType.Text:
                {
                    return System.Text.Encoding.UTF8.GetString(value);
                }
                case ResourceType.Base64:
                {
                    // The bytes are shown as their base64 text inside a paragraph, with angle
                    // brackets and closing-tag markers stripped from it.
                    var b64EncodedHtml = Convert.ToBase64String(value);
                    return "<p>" + b64EncodedHtml.Replace("</", "").Replace("<", "").Replace(">", "") + "</p>";
                }

                // Types without a case, including StyleSheet and JavaScript, get a fixed heading.
                default:
                    return "<h2>This resource is unknown.</h2>";
            }

            // Images use the shared template from Utility.dll instead of the blob script.
            if (type == ResourceType.PNG || type == ResourceType.JPG || type == ResourceType.GIF)
            {
                Assembly assembly;
                try
                {
                    // The path is first resolved relative to the current directory. Only a missing
                    // file triggers the second path, and any other load failure, or a miss on the
                    // second path, propagates.
                    assembly = Assembly.LoadFrom("Utility.dll");
                }
                catch (System.IO.FileNotFoundException)
                {
                    assembly = Assembly.LoadFrom("Contents/MonoBundle/Utility.dll");
                }

                // If the named resource is absent, the stream is null and the StreamReader
                // constructor throws ArgumentNullException.
                using (Stream? manifestResourceStream = assembly.GetManifestResourceStream("Utility.DestinationScript.html"))
                using (StreamReader reader = new StreamReader(manifestResourceStream))
                {
                    html = reader.ReadToEnd();
                    // Turns the bare base64 into a data URL that the template uses as the image
                    // source. For example, PNG bytes become data:image/png;base64, followed by the
                    // encoded text.
                    base64 = "data:" + resourceType + ";base64," + base64;
                    // Placeholder names must match the embedded template exactly, including the
                    // spaces in the document-id placeholder, and a name that differs is left
                    // untouched in the output. The size is fixed at 1000 by 1000 and the stroke
                    // width at 4, whatever the actual image is.
                    html = html.Replace("{ DEFAULT_DOC_ID }", "-1")
                        .Replace("{RAW_IMAGE_BYTES}", base64)
                        .Replace("{IMAGE_WIDTH}", "1000")
                        .Replace("{IMAGE_HEIGHT}", "1000")
                        .Replace("{STROKE_WIDTH}", "4");
                }
            }
            else
            {
                // On DOMContentLoaded the script strips whitespace from the base64 and decodes it
                // with atob. It copies each character code into a byte array, wraps the array in a
                // Blob of the chosen MIME type, and points a new element at the Blob's object URL
                // inside objectHolder.
                var htmlTemplate =
                    "<div height='100%' width='100%' id='objectHolder'></div>" +
                    "<script>" +
                        "document.addEventListener('DOMContentLoaded',function () {" +
                            "var base64str = '{CURRENT_BASE64}';" +
                            "var binary = atob(base64str.replace(/\\s/g, ''));" +
                            "var len = binary.length;" +
                            "var buffer = new ArrayBuffer(len);" +
                            "var view = new Uint8Array(buffer);" +
                            "for (var i = 0; i < len; i++) {" +
                                "view[i] = binary.charCodeAt(i);" +
                            "}" +
                            "var blob = new Blob([view], { type: '{MIME_TYPE}' });" +
                            "var url = URL.createObjectURL(blob);" +
                            "const emb = document.createElement('{ELEMENT_TYPE}');" +
                            "emb.id='someId';" +
                            "emb.src = url;" +
                            "emb.style.width='100%';" +
                            "emb.style.height='auto';" +
                            "{EXTRA_ARGS}" +
                            "document.getElementById('objectHolder').appendChild(emb);" +
                        "},false);" +
                    "</script>";
                // The extra arguments are inserted as raw script statements after the common width
                // and height settings. That order lets a PDF's height of 100% override the default
                // auto.
                html = htmlTemplate.Replace("{CURRENT_BASE64}", base64).Replace("{MIME_TYPE}", resourceType)
                    .Replace("{ELEMENT_TYPE}", elementType).Replace("{EXTRA_ARGS}", extraArgs);
            }

            return html;
        }

        public IResource GetResource(int id)
        {
            return book.Content.GetResource(id);
        }

        public IResourceMeta GetMetaResource(int id)
        {
            return book.MetaContent.GetResource(id);
        }

        public IEnumerable<IResource> GetResourcesByType(ResourceType type)
        {
            return book.Content.GetResourcesByType(type);
        }

        public String GetStylesheet()
        {
            using (var writer = new StringWriter(new StringBuilder()))
            {
                var toRet = GetResourcesByType(ResourceType.StyleSheet);

                foreach (var res in toRet)
                {
                    // Each stylesheet is decoded as UTF-8 and written on its own line, so all
                    // stylesheets come back as one concatenated string. With no stylesheets the
                    // result is empty.
                    writer.WriteLine(new UTF8Encoding().GetString(res.Value));
                }
                return "" + writer;
            }
        }

        /// <summary>
        /// Unlike GetStylesheet, this returns one string per script resource, in the order the book
        /// yields them.
        /// </summary>
        public IEnumerable<String> GetJavascript()
        {
            using (var writer = new StringWriter(new StringBuilder()))
            {
                var toRet = GetResourcesByType(ResourceType.JavaScript);

                var list = new List<string>();
                foreach (var res in toRet)
                {
                    list.Add(new UTF8Encoding().GetString(res.Value));
                }

                return list;
            }
        }
    }
}
