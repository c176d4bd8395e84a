// Stand-in for the publisher's server: books that users upload. The file is kept in the data folder
// (userbooks/), then "processed" in the background into a title of that user's own: its text (plain text,
// Markdown, HTML or the XHTML pages of an EPUB) becomes a book text file like the sample books. The state
// goes uploaded -> processing -> ready, or failed when no text could be read.
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using RALROZA.Common;
using RALROZA.Model;

namespace PublisherServer
{
    public static class UserBooks
    {
        public static (StatusCode, UserBookRec) Upload(Store store, UserRec user, string bookName, string fileName, byte[] bytes)
        {
            if (string.IsNullOrWhiteSpace(bookName) || bytes == null || bytes.Length == 0)
                return (StatusCode.InvalidInputParameter, null);
            if (store.UserBooks.Any(b => b.UserId == user.Id && string.Equals(b.BookName, bookName.Trim(), StringComparison.OrdinalIgnoreCase)))
                return (StatusCode.Title_Upload_Failed__Duplicated_Title, null);

            var now = DateTime.UtcNow;
            var book = new UserBookRec
            {
                Id = Store.NextId(store.UserBooks, b => b.Id), Ref = Guid.NewGuid(), UserId = user.Id, BookName = bookName.Trim(),
                FileName = Path.GetFileName(string.IsNullOrWhiteSpace(fileName) ? "book.txt" : fileName), State = Store.UserBookUploaded,
                TitleRef = Guid.NewGuid(), VersionRef = Guid.NewGuid(), Created = now, Modified = now
            };
            var folder = store.PathOf(Path.Combine("userbooks", book.Ref.ToString()));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, book.FileName), bytes);
            store.UserBooks.Add(book);

            Task.Run(async () =>
            {
                await Task.Delay(500);
                lock (store.Sync)
                {
                    book.State = Store.UserBookProcessing;
                    book.Modified = DateTime.UtcNow;
                    store.Save();
                }
                await Task.Delay(1500);
                lock (store.Sync)
                {
                    Process(store, user, book, bytes);
                    store.Save();
                }
            });
            return (StatusCode.OK, book);
        }

        static void Process(Store store, UserRec user, UserBookRec book, byte[] bytes)
        {
            if (!store.UserBooks.Contains(book))
                return;
            string text;
            try
            {
                text = ToText(book.FileName, bytes);
            }
            catch (Exception)
            {
                text = null;
            }
            book.Modified = DateTime.UtcNow;
            if (string.IsNullOrWhiteSpace(text))
            {
                book.State = Store.UserBookFailed;
                return;
            }
            var source = Path.Combine("books", "user-" + book.Ref + ".txt");
            File.WriteAllText(store.PathOf(source), text);
            var title = new TitleRec
            {
                Id = Store.NextId(store.Titles, t => t.Id), Ref = book.TitleRef, PublisherId = user.PublisherId, Name = book.BookName,
                Creator = user.UserName, Description = "Uploaded by " + user.UserName + ".", OwnerUserId = user.Id,
                Versions = { new VersionRec { Id = store.Titles.SelectMany(t => t.Versions).Select(v => v.Id).DefaultIfEmpty(0).Max() + 1, Ref = book.VersionRef, Name = book.FileName, Phrase = Store.NewPhrase(), Source = source, Date = book.Created } }
            };
            store.Titles.Add(title);
            book.TitleId = title.Id;
            book.State = Store.UserBookReady;
        }

        /// <summary>The book's text in the form BookFiles reads: "# Title" lines start chapters, blank lines end paragraphs.</summary>
        static string ToText(string fileName, byte[] bytes)
        {
            var ext = Path.GetExtension(fileName).ToLowerInvariant();
            switch (ext)
            {
                case ".txt":
                case ".md":
                    var plain = Encoding.UTF8.GetString(bytes);
                    return plain.Contains("\n# ") || plain.StartsWith("# ") ? plain : "# " + Path.GetFileNameWithoutExtension(fileName) + "\n\n" + plain;
                case ".html":
                case ".htm":
                case ".xhtml":
                    return HtmlToText(Encoding.UTF8.GetString(bytes), Path.GetFileNameWithoutExtension(fileName));
                case ".epub":
                    using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                    {
                        var pages = zip.Entries.Where(e => Regex.IsMatch(e.FullName, @"\.x?html?$", RegexOptions.IgnoreCase)).OrderBy(e => e.FullName, StringComparer.Ordinal);
                        var sb = new StringBuilder();
                        foreach (var page in pages)
                        {
                            using var reader = new StreamReader(page.Open());
                            sb.Append(HtmlToText(reader.ReadToEnd(), Path.GetFileNameWithoutExtension(page.Name))).Append("\n\n");
                        }
                        return sb.ToString();
                    }
                default:
                    return null;
            }
        }

        static string HtmlToText(string html, string fallbackTitle)
        {
            html = Regex.Replace(html, @"<(script|style|head)[\s\S]*?</\1>", "", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<h[1-3][^>]*>([\s\S]*?)</h[1-3]>", m => "\n\n# " + Regex.Replace(m.Groups[1].Value, "<[^>]+>|\\s+", " ").Trim() + "\n\n", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"</(p|div|li|br)\s*>|<br\s*/?>", "\n\n", RegexOptions.IgnoreCase);
            var text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " "));
            text = Regex.Replace(text, @"[ \t]+", " ");
            if (string.IsNullOrWhiteSpace(text))
                return null;
            return text.TrimStart().StartsWith("# ") ? text : "# " + fallbackTitle + "\n\n" + text;
        }

        public static bool Delete(Store store, UserRec user, Guid bookRef)
        {
            var book = store.UserBooks.FirstOrDefault(b => b.UserId == user.Id && (b.Ref == bookRef || b.TitleRef == bookRef));
            if (book == null)
                return false;
            store.UserBooks.Remove(book);
            store.Titles.RemoveAll(t => t.Ref == book.TitleRef && t.OwnerUserId == user.Id);
            store.UserContent.RemoveAll(x => x.UserId == user.Id && x.VersionRef == book.VersionRef);
            return true;
        }

        public static UserUploadedTitle Info(UserBookRec b) => new UserUploadedTitle
        {
            TableId = b.Id, TableGuid = b.Ref, UserId = b.UserId, TitleId = b.TitleId, UploadState = b.State,
            LastModified = DateTime.SpecifyKind(b.Modified, DateTimeKind.Utc), CreationDate = DateTime.SpecifyKind(b.Created, DateTimeKind.Utc),
            BookName = b.BookName, TitleRef = b.TitleRef
        };
    }
}
