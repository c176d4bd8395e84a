// Stand-in for the publisher's server: turns a book's text (data folder, books/*.txt) into what the app downloads.
// The book file is written with the project's own ContentGen (Header, Spine, Term, TermToDoc, LastPositionForDoc,
// BookMeta, Resource/ResourceMeta); its Document rows are not in the file: the app fetches them by row range
// (RequCh) and stores them itself, so they are served as rows (RowSerializer) computed from the same text.
// TableShells gives the row counts, and an update between two versions is the row difference of their tables.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Model;
using RALROZA.Model.sqlitenet;
using RALROZA.Model.sqlitenet.Content;
using SQLite;

namespace PublisherServer
{
    public class Chapter
    {
        public int Id;
        public string Title;
        /// <summary>The chapter's persistent document id, the same in every version of its title (its number where the text gives none).</summary>
        public string PersistentId;
        public List<string> Paragraphs = new();

        /// <summary>The HTML the reader shows for this chapter (the Document row's Value).</summary>
        public string Html()
        {
            var sb = new StringBuilder();
            sb.Append("<h1>").Append(Encode(Title)).Append("</h1>");
            foreach (var p in Paragraphs)
                sb.Append("<p>").Append(Encode(p)).Append("</p>");
            return sb.ToString();
        }

        /// <summary>The text nodes of Html() in order, as the reader's highlighter sees them.</summary>
        public IEnumerable<string> TextNodes() => new[] { Encode(Title) }.Concat(Paragraphs.Select(Encode));

        public string PlainText() => Title + "\n" + string.Join("\n", Paragraphs);

        static string Encode(string s) => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
    }

    public static class BookFiles
    {
        /// <summary>The word pattern of the reader's highlighter: term positions must follow it.</summary>
        static readonly Regex Words = new(@"(&#x?[a-fA-F\d]+;)|(&[a-z][a-z\d\.\-_]*;)|[a-zA-Z\d\u00c0-\u00d6\u00d8-\u00F6\u00F8-\u024F]+", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        static readonly object BuildLock = new();
        static readonly RowSerializer Rows = new();

        public static List<Chapter> Parse(string text)
        {
            var chapters = new List<Chapter>();
            Chapter current = null;
            var paragraph = new StringBuilder();
            void EndParagraph()
            {
                if (paragraph.Length > 0 && current != null)
                    current.Paragraphs.Add(paragraph.ToString().Trim());
                paragraph.Clear();
            }
            foreach (var raw in text.Replace("\r", "").Split('\n'))
            {
                var line = raw.TrimEnd();
                if (line.StartsWith("# "))
                {
                    EndParagraph();
                    var heading = Regex.Match(line.Substring(2).Trim(), @"^(.*?)(?:\s*\{#([^}]*)\})?$");
                    current = new Chapter { Id = chapters.Count + 1, Title = heading.Groups[1].Value, PersistentId = heading.Groups[2].Success ? heading.Groups[2].Value : (chapters.Count + 1).ToString() };
                    chapters.Add(current);
                }
                else if (line.Trim().Length == 0)
                {
                    EndParagraph();
                }
                else
                {
                    if (current == null)
                    {
                        current = new Chapter { Id = 1, Title = "Text" };
                        chapters.Add(current);
                    }
                    if (paragraph.Length > 0)
                        paragraph.Append(' ');
                    paragraph.Append(line.Trim());
                }
            }
            EndParagraph();
            return chapters;
        }

        public static List<Chapter> Chapters(Store store, VersionRec version) =>
            Parse(File.ReadAllText(store.PathOf(version.Source)));

        public static IEnumerable<string> Tokens(Chapter chapter) =>
            chapter.TextNodes().SelectMany(node => Words.Matches(node).Select(m => m.Value.ToLowerInvariant()));

        /// <summary>
        /// Term ids: one per distinct word (lower case), numbered in order of first appearance through the title's
        /// versions up to this one, so a word keeps its id from one version to the next.
        /// </summary>
        static Dictionary<string, int> TermIds(Store store, VersionRec version)
        {
            var (title, _) = store.Version(version.Ref);
            var versions = title == null ? new List<VersionRec> { version } : title.Versions.TakeWhile(v => v != version).Append(version).ToList();
            var termIds = new Dictionary<string, int>();
            foreach (var v in versions)
                foreach (var chapter in Chapters(store, v))
                    foreach (var token in Tokens(chapter))
                        if (!termIds.ContainsKey(token))
                            termIds[token] = termIds.Count + 1;
            return termIds;
        }

        /// <summary>Path of the version's book file, (re)built when missing or older than its text.</summary>
        public static string FileOf(Store store, VersionRec version)
        {
            var source = store.PathOf(version.Source);
            var target = store.PathOf(Path.Combine("books", version.Ref + ".book"));
            lock (BuildLock)
            {
                if (!File.Exists(target) || File.GetLastWriteTimeUtc(target) < File.GetLastWriteTimeUtc(source))
                    Build(store, version, target);
            }
            return target;
        }

        static void Build(Store store, VersionRec version, string target)
        {
            var (title, _) = store.Version(version.Ref);
            var chapters = Chapters(store, version);
            var temp = target + ".tmp";
            if (File.Exists(temp))
                File.Delete(temp);

            using (var gen = new ContentGen(temp))
            {
                var termIds = TermIds(store, version);
                gen.AddTerms(termIds.Select(kv => new KeyValuePair<int, string>(kv.Value, kv.Key)).ToList());

                // The chapter headings are the book's one search field ("Heading") and its title index (TermToTitle).
                var headingTerms = new HashSet<int>();
                foreach (var chapter in chapters)
                {
                    gen.AddHeader(chapter.Id, 0, chapter.Title, 0);
                    gen.AddSpine(chapter.Id);
                    gen.AddTermToDoc(chapter.Id, Tokens(chapter).Select(t => termIds[t]).ToArray());
                    var heading = Words.Matches(chapter.TextNodes().First()).Select(m => m.Value).ToList();
                    gen.AddTermToTitle(chapter.Id, heading.Select(w => termIds[w.ToLowerInvariant()]).ToArray());
                    headingTerms.UnionWith(heading.Select(w => termIds[w.ToLowerInvariant()]));
                    if (heading.Count > 0)
                        gen.AddFieldRangeToDoc(1, chapter.Id, 0, 0, heading.Count - 1, heading[^1].Length);
                }
                gen.AddFields(new[] { new KeyValuePair<int, string>(1, "Heading") });
                gen.AddFieldToTerm(1, headingTerms);
                var fielding = Encoding.UTF8.GetBytes("{\"items\":[{\"tableref\":" + (int)ResourceType.SearchField + ",\"id\":\"1\",\"name\":\"Heading\"}]}");
                gen.AddResource(new Resource(0, fielding), new ResourceMeta(0, "fields", "Search fields of the book", ResourceType.SearchFielding));

                gen.AddBookMetas(new[]
                {
                    new KeyValuePair<string, string>("Title", title?.Name ?? ""),
                    new KeyValuePair<string, string>("Creator", title?.Creator ?? ""),
                    new KeyValuePair<string, string>("Version", version.Name ?? ""),
                    new KeyValuePair<string, string>("Language", title?.Language ?? "en")
                });

                var css = Encoding.UTF8.GetBytes("h1 { font-size: 1.4em; } p { text-indent: 1.2em; margin: 0 0 .6em 0; }");
                gen.AddResource(new Resource(0, css), new ResourceMeta(0, "book.css", "Style sheet of the book", ResourceType.Css));
                // A picture of the book: a one-pixel PNG.
                var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
                gen.AddResource(new Resource(0, png), new ResourceMeta(0, "lamp.png", "The lamp", ResourceType.PNG));
                // The book's "more info" list (MoreInfo): one about page, named by its resource id.
                var about = new Resource(0, Encoding.UTF8.GetBytes("<h1>" + (title?.Name ?? "") + "</h1><p>" + (title?.Description ?? "") + "</p>"));
                gen.AddResource(about, new ResourceMeta(0, "about.html", "About the book", ResourceType.HTML));
                var moreInfo = Encoding.UTF8.GetBytes("{\"items\":[{\"id\":" + about.Id + ",\"name\":\"About this book\"}]}");
                gen.AddResource(new Resource(0, moreInfo), new ResourceMeta(0, "moreinfo", "More info pages of the book", ResourceType.MoreInfo));
                // The book's type face: a WOFF2 font shipped with this stand-in (fonts/, under its own licence).
                var font = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "fonts", "source-code-pro-500.woff2"));
                gen.AddResource(new Resource(0, font), new ResourceMeta(0, "type.woff2", "Type face of the book", ResourceType.WOFF2));
                // The Lighthouse Keeper's document and video, which the app opens natively: a minimal valid one-page PDF,
                // and an MP4 of placeholder bytes (an ftyp and an empty mdat box: nothing here decodes it).
                if (title?.Id == 1)
                {
                    var pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n"
                        + "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]>>endobj\nxref\n0 4\n0000000000 65535 f \n0000000009 00000 n \n"
                        + "0000000052 00000 n \n0000000101 00000 n \ntrailer<</Size 4/Root 1 0 R>>\nstartxref\n164\n%%EOF\n");
                    gen.AddResource(new Resource(0, pdf), new ResourceMeta(0, "logbook", "The keeper's logbook", ResourceType.PDF));
                    var mp4 = Encoding.Latin1.GetBytes("\0\0\0\u0014ftypisom\0\0\u0002\0isom\0\0\0\bmdat");
                    gen.AddResource(new Resource(0, mp4), new ResourceMeta(0, "storm", "The storm at night", ResourceType.MP4));
                    // A chart of the bay (SVG), and a page that shows it (XHTML, with no scripts of its own).
                    gen.AddResource(new Resource(0, Encoding.UTF8.GetBytes("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1\" height=\"1\"/>")), new ResourceMeta(0, "bay.svg", "Chart of the bay", ResourceType.SVG));
                    gen.AddResource(new Resource(0, Encoding.UTF8.GetBytes("<html><head><title>The bay</title></head><body><p>The chart of the bay.</p></body></html>")), new ResourceMeta(0, "bay.xhtml", "The bay", ResourceType.Xhtml));
                }
            }
            if (File.Exists(target))
                File.Delete(target);
            File.Move(temp, target);
        }

        /// <summary>The table sizes the app reads from RequBk: Document (BookTable) rows, Spine and Header rows, Term rows.</summary>
        public static byte[] Shells(Store store, VersionRec version)
        {
            var chapters = Chapters(store, version);
            var shells = new TableShells();
            shells.Add(TableRef.Document, chapters.Count);
            shells.Add(TableRef.Spine, chapters.Count);
            shells.Add(TableRef.Header, chapters.Count);
            shells.Add(TableRef.Term, TermIds(store, version).Count);
            return Rows.Serialize(TableRef.TableShells, shells);
        }

        /// <summary>Rows of one table of a version whose ids are wanted, keyed by that table.</summary>
        public static List<ICorrelatedIds> RowsOf(Store store, VersionRec version, TableRef table, Func<int, bool> wanted)
        {
            var result = new List<ICorrelatedIds>();
            foreach (var (id, model) in Models(store, version, table))
                if (wanted(id))
                    result.Add(new CorrelatedIds(id, Rows.Serialize(table, model), table));
            return result;
        }

        /// <summary>Every row of a table of a version, with its id (Document from the text, the others from the book file).</summary>
        public static List<(int id, IModel model)> Models(Store store, VersionRec version, TableRef table)
        {
            if (table == TableRef.Document)
                return Chapters(store, version).Select(c => (c.Id, (IModel)new Document(c.Id, c.Html()))).ToList();

            var path = FileOf(store, version);
            using var db = SqliteHelper.CreateConnection(path, "");
            switch (table)
            {
                case TableRef.Header:
                    return db.Table<Header>().ToList().Select(h => (h.Id, (IModel)h)).ToList();
                case TableRef.Spine:
                    return db.Table<Spine>().ToList().Select(s => (s.Id, (IModel)s)).ToList();
                case TableRef.Term:
                    return db.Table<Term>().ToList().Select(t => (t.Id, (IModel)t)).ToList();
                case TableRef.BookMeta:
                    return db.Table<BookMeta>().ToList().Select(b => (b.Id, (IModel)b)).ToList();
                case TableRef.Resource:
                    return db.Table<Resource>().ToList().Select(r => (r.Id, (IModel)r)).ToList();
                case TableRef.ResourceMeta:
                    return db.Table<ResourceMeta>().ToList().Select(r => (r.Id, (IModel)r)).ToList();
                case TableRef.MetaDocument:
                {
                    // A chapter's search index: its term ids in order (TermToDoc) and its field ranges.
                    var fields = db.Table<FieldRangeToDoc>().ToList();
                    return db.Table<RALROZA.Model.TermToDoc>().ToList().GroupBy(t => t.HeadId).Select(g => (g.Key, (IModel)new MetaDocument(g.Key, g.OrderBy(t => t.Position).Select(t => t.TermId)) { _Fields = fields.Where(f => f.DocId == g.Key).ToList() })).ToList();
                }
                case TableRef.MetaTitle:
                    return db.Table<TermToTitle>().ToList().GroupBy(t => t.HeadId).Select(g => (g.Key, (IModel)new MetaTitle(g.Key, g.OrderBy(t => t.Position).Select(t => t.TermId)))).ToList();
                default:
                    return new List<(int, IModel)>();
            }
        }

        /// <summary>
        /// The instructions that turn one version into another: per table, rows only in the new version are
        /// insertions, rows only in the old one deletions, rows whose bytes differ modifications.
        /// </summary>
        public static byte[] UpdateInstructions(Store store, VersionRec from, VersionRec to)
        {
            var set = new UpdateInstructionCollection();
            foreach (var table in new[] { TableRef.Document, TableRef.Header, TableRef.Spine, TableRef.Term, TableRef.MetaDocument, TableRef.MetaTitle })
            {
                var before = Models(store, from, table).ToDictionary(r => r.id, r => Rows.Serialize(table, r.model));
                var after = Models(store, to, table).ToDictionary(r => r.id, r => Rows.Serialize(table, r.model));
                foreach (var (id, bytes) in after)
                {
                    if (!before.TryGetValue(id, out var old))
                        set.AddAction(UpdateAction.Insert, id, id, table);
                    else if (!old.AsSpan().SequenceEqual(bytes))
                        set.AddAction(UpdateAction.Modify, id, id, table);
                }
                foreach (var id in before.Keys.Where(id => !after.ContainsKey(id)))
                    set.AddAction(UpdateAction.Delete, id, id, table);
            }
            return Rows.Serialize(TableRef.UpdateInstructionCollection, set);
        }

        /// <summary>
        /// The professor stand-in: the sentences of the book that share the most words with the question,
        /// in reading order, with the chapter they come from.
        /// </summary>
        public static string Answer(Store store, VersionRec version, string question)
        {
            var stop = new HashSet<string> { "the", "a", "an", "and", "or", "of", "to", "in", "on", "is", "are", "was", "what", "who", "when", "where", "why", "how", "does", "do", "did", "it", "its", "at", "by", "for", "with", "book", "about", "tell", "me" };
            var asked = Words.Matches(question ?? "").Select(m => m.Value.ToLowerInvariant()).Where(w => !stop.Contains(w)).ToHashSet();
            var chapters = Chapters(store, version);
            var sentences = chapters
                .SelectMany(c => c.Paragraphs.SelectMany(p => Regex.Split(p, @"(?<=[.!?])\s+")).Select(s => (chapter: c, sentence: s)))
                .Select((x, i) => (x.chapter, x.sentence, order: i, score: Words.Matches(x.sentence).Select(m => m.Value.ToLowerInvariant()).Distinct().Count(asked.Contains)))
                .ToList();
            var best = sentences.Where(s => s.score > 0).OrderByDescending(s => s.score).ThenBy(s => s.order).Take(3).OrderBy(s => s.order).ToList();
            if (best.Count == 0)
            {
                var first = chapters.FirstOrDefault();
                return first == null
                    ? "This book has no text yet."
                    : $"The book does not say. It begins with \"{first.Title}\": {first.Paragraphs.FirstOrDefault()}";
            }
            return string.Join(" ", best.Select(s => $"In \"{s.chapter.Title}\": {s.sentence}"));
        }
    }
}
