// Stand-in for the publisher's server: its data, kept as plain JSON files (and the books' text files) in one
// data folder. The folder is created with sample data on first start and rewritten after every change.
// Sample data: one publisher (its brand is the app's shipped brand key), two users (alice / alice-pass and
// bob / bob-pass), two small books ("The Lighthouse Keeper" with two versions, for migration, and
// "A Short Garden Almanac"), one subscription past its end date (alice's Almanac), a tip and a bulletin form definition,
// two critical bulletins on The Lighthouse Keeper and two announcements (the second with an attachment).
// The brand prints at most 50 words at once and copies 30 a day; alice may print and copy The Lighthouse Keeper, bob
// only print it, and neither may print or copy the Almanac.
using System.Text.Json;
using System.Text.Json.Serialization;
using Common.Utility;
using RALROZA.Common;

namespace PublisherServer
{
    public class PublisherRec
    {
        public long Id { get; set; }
        public Guid Ref { get; set; }
        public string Name { get; set; }
        public string BrandKey { get; set; }
        /// <summary>May the app create anonymous users (RequPreUser) for this publisher.</summary>
        public bool AnonymousEnabled { get; set; }
        /// <summary>The brand's limits: words printed at once, words copied a day from one title.</summary>
        public int PrintMaxWordCount { get; set; } = 1000;
        public int CopyMaxWordCountDaily { get; set; } = 1000;
    }

    public class UserRec
    {
        public long Id { get; set; }
        public Guid Ref { get; set; }
        public string UserName { get; set; }
        /// <summary>PasswordHash.CreateHash of the password.</summary>
        public string PasswordHash { get; set; }
        /// <summary>The account name the sign-in stand-in issues tokens for (null: no Microsoft sign-in).</summary>
        public string SsoName { get; set; }
        public bool Anonymous { get; set; }
        public long PublisherId { get; set; }
        /// <summary>Plan limits sent as the user's subscription plan (0 titles: no plan is sent).</summary>
        public int PlanTitles { get; set; }
        public int PlanProfessorQueries { get; set; }
    }

    public class SessionRec
    {
        public Guid Ref { get; set; }
        public long UserId { get; set; }
        public string DeviceId { get; set; }
        public string Description { get; set; }
        public string AppConfigId { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastSeen { get; set; }
        /// <summary>The salted value the app stored with PutHash for a remembered login.</summary>
        public string RememberHash { get; set; }
    }

    public class VersionRec
    {
        public long Id { get; set; }
        public Guid Ref { get; set; }
        public string Name { get; set; }
        /// <summary>Key of the book file, sent by RequFile.</summary>
        public string Phrase { get; set; }
        /// <summary>Text of the book, relative to the data folder (books/...txt).</summary>
        public string Source { get; set; }
        public DateTime Date { get; set; }
        public short Status { get; set; } = (short)VersionStatus.Published;
        /// <summary>How far the professor chat has been prepared for this version (PostProcessBook).</summary>
        public ProfessorProcessingState ProfessorState { get; set; }
    }

    public class TitleRec
    {
        public long Id { get; set; }
        public Guid Ref { get; set; }
        public long PublisherId { get; set; }
        public string Name { get; set; }
        public string Creator { get; set; }
        public string Description { get; set; }
        public string Language { get; set; } = "en";
        public List<VersionRec> Versions { get; set; } = new();
        /// <summary>Set for a book a user uploaded: only that user sees it.</summary>
        public long OwnerUserId { get; set; }
        /// <summary>The title's splash pictures (RequSplash), PNG.</summary>
        public byte[] SplashLandscape { get; set; }
        public byte[] SplashPortrait { get; set; }
    }

    public class SubscriptionRec
    {
        public long UserId { get; set; }
        public long TitleId { get; set; }
        public DateTime Start { get; set; }
        /// <summary>DateTime.MinValue: never ends.</summary>
        public DateTime End { get; set; }
        public int OfflineLogins { get; set; } = 1000;
        public int OfflineAccessDuration { get; set; } = 365;
        public short DurationType { get; set; }
        public short ContentPermissions { get; set; }
        public bool AccessAfterExpiration { get; set; }
    }

    /// <summary>One row of a user's content (notes, highlights, favourites, history ...) of one version, as the app sent it.</summary>
    public class UcRow
    {
        public long UserId { get; set; }
        public Guid VersionRef { get; set; }
        public TableRef Table { get; set; }
        public Guid RowRef { get; set; }
        public byte[] Data { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public bool Deleted { get; set; }
    }

    /// <summary>A purchase the app started (PutPurchaseIntent): never paid here; Cancelled once the app gives it up.</summary>
    public class PurchaseIntentRec
    {
        public Guid Ref { get; set; }
        public long UserId { get; set; }
        public long PublisherId { get; set; }
        public int StoreId { get; set; }
        public string ProductCode { get; set; }
        public DateTime Created { get; set; }
        public bool Cancelled { get; set; }
    }

    public class ActivityRec
    {
        public long UserId { get; set; }
        public Guid TitleRef { get; set; }
        public DateTime Start { get; set; }
        public int Minutes { get; set; }
        public string Ip { get; set; }
    }

    public class OperationRec
    {
        public long UserId { get; set; }
        public Operation Op { get; set; }
        public string Args { get; set; }
        public DateTime At { get; set; }
    }

    public class FormDefinitionRec
    {
        public long Id { get; set; }
        public Guid Ref { get; set; }
        public long PublisherId { get; set; }
        public short FormType { get; set; }
        public DateTime Created { get; set; }
        public string DataSchema { get; set; }
        public string ReaderUiSchema { get; set; }
        public string DashboardUiSchema { get; set; }
    }

    public class SubmissionRec
    {
        public long Id { get; set; }
        public Guid Ref { get; set; }
        public long UserId { get; set; }
        public long DefinitionId { get; set; }
        public Guid VersionRef { get; set; }
        public List<Guid> TitleRefs { get; set; } = new();
        public short State { get; set; }
        public string Submission { get; set; }
        public string DeepLink { get; set; }
        public string BreadCrumb { get; set; }
        public long? SegmentId { get; set; }
        public bool? ReadReceiptNeeded { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public List<long> ReadBy { get; set; } = new();
        /// <summary>Turned down by the publisher: only its author gets it back, as a rejection.</summary>
        public bool Rejected { get; set; }
    }

    public class AttachmentRec
    {
        public long Id { get; set; }
        public Guid Ref { get; set; }
        public long SubmissionId { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public byte[] Data { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }

    public class AnnouncementRec
    {
        public long Id { get; set; }
        public Guid Ref { get; set; }
        public long PublisherId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public bool AllowComments { get; set; }
        public bool AllowScoreDisplay { get; set; }
        public DateTime Modified { get; set; }
        public List<string> Tags { get; set; } = new();
        public List<long> ReadBy { get; set; } = new();
        public List<AnnouncementAttachmentRec> Attachments { get; set; } = new();
    }

    public class AnnouncementAttachmentRec
    {
        public Guid Ref { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public byte[] Data { get; set; }
        public DateTime Added { get; set; }
    }

    public class CommentRec
    {
        public long Id { get; set; }
        public long AnnouncementId { get; set; }
        public long UserId { get; set; }
        public string Content { get; set; }
        public short State { get; set; }
        public DateTime Created { get; set; }
    }

    public class RatingRec
    {
        public long UserId { get; set; }
        public long AnnouncementId { get; set; }
        public short Value { get; set; }
    }

    public class GlobalNoteRec
    {
        public long Id { get; set; }
        public Guid Ref { get; set; }
        public Guid VersionRef { get; set; }
        public long UserId { get; set; }
        public short State { get; set; }
        public short Type { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public string Breadcrumb { get; set; }
        public bool IsVisible { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public List<GlobalNoteRangeRec> Ranges { get; set; } = new();
    }

    public class GlobalNoteRangeRec
    {
        public long Id { get; set; }
        public Guid Ref { get; set; }
        public int DocumentId { get; set; }
        public int StartTermIndex { get; set; }
        public int StartTermCharacterIndex { get; set; }
        public int EndTermIndex { get; set; }
        public int EndTermCharacterIndex { get; set; }
    }

    /// <summary>A book a user uploaded, and how far the server has made it into a title of its own.</summary>
    public class UserBookRec
    {
        public long Id { get; set; }
        public Guid Ref { get; set; }
        public long UserId { get; set; }
        public string BookName { get; set; }
        public string FileName { get; set; }
        /// <summary>0 uploaded, 1 processing, 2 ready, 3 failed.</summary>
        public short State { get; set; }
        public long TitleId { get; set; }
        public Guid TitleRef { get; set; }
        public Guid VersionRef { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }

    /// <summary>All of the server's data, one JSON file per list in the data folder.</summary>
    public class Store
    {
        // Ready is the state the app calls EnumUserUploadedTitleState.Completed.
        public const short UserBookUploaded = 0, UserBookProcessing = 1, UserBookReady = RALROZA.Common.EnumUserUploadedTitleState.Completed, UserBookFailed = 3;

        public readonly string Folder;
        public readonly object Sync = new();

        public List<PublisherRec> Publishers = new();
        public List<UserRec> Users = new();
        public List<SessionRec> Sessions = new();
        public List<TitleRec> Titles = new();
        public List<SubscriptionRec> Subscriptions = new();
        public List<UcRow> UserContent = new();
        public List<ActivityRec> Activity = new();
        public List<OperationRec> Operations = new();
        public List<FormDefinitionRec> FormDefinitions = new();
        public List<SubmissionRec> Submissions = new();
        public List<AttachmentRec> Attachments = new();
        public List<AnnouncementRec> Announcements = new();
        public List<CommentRec> Comments = new();
        public List<RatingRec> Ratings = new();
        public List<GlobalNoteRec> GlobalNotes = new();
        public List<UserBookRec> UserBooks = new();
        public List<PurchaseIntentRec> PurchaseIntents = new();

        static readonly JsonSerializerOptions Json = new()
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public Store(string folder)
        {
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            Directory.CreateDirectory(Path.Combine(Folder, "books"));
            Directory.CreateDirectory(Path.Combine(Folder, "logs"));
            if (!File.Exists(Path.Combine(Folder, "users.json")))
            {
                CreateSample();
                Save();
            }
            Load();
        }

        public string PathOf(string relative) => Path.Combine(Folder, relative);

        void Load()
        {
            Publishers = Read<PublisherRec>("publishers");
            Users = Read<UserRec>("users");
            Sessions = Read<SessionRec>("sessions");
            Titles = Read<TitleRec>("titles");
            Subscriptions = Read<SubscriptionRec>("subscriptions");
            UserContent = Read<UcRow>("usercontent");
            Activity = Read<ActivityRec>("activity");
            Operations = Read<OperationRec>("operations");
            FormDefinitions = Read<FormDefinitionRec>("formdefinitions");
            Submissions = Read<SubmissionRec>("formsubmissions");
            Attachments = Read<AttachmentRec>("formattachments");
            Announcements = Read<AnnouncementRec>("announcements");
            Comments = Read<CommentRec>("announcementcomments");
            Ratings = Read<RatingRec>("announcementratings");
            GlobalNotes = Read<GlobalNoteRec>("globalnotes");
            UserBooks = Read<UserBookRec>("userbooks");
            PurchaseIntents = Read<PurchaseIntentRec>("purchaseintents");
        }

        /// <summary>Writes every list back; callers hold Sync.</summary>
        public void Save()
        {
            Write("publishers", Publishers);
            Write("users", Users);
            Write("sessions", Sessions);
            Write("titles", Titles);
            Write("subscriptions", Subscriptions);
            Write("usercontent", UserContent);
            Write("activity", Activity);
            Write("operations", Operations);
            Write("formdefinitions", FormDefinitions);
            Write("formsubmissions", Submissions);
            Write("formattachments", Attachments);
            Write("announcements", Announcements);
            Write("announcementcomments", Comments);
            Write("announcementratings", Ratings);
            Write("globalnotes", GlobalNotes);
            Write("userbooks", UserBooks);
            Write("purchaseintents", PurchaseIntents);
        }

        List<T> Read<T>(string name)
        {
            var path = PathOf(name + ".json");
            if (!File.Exists(path))
                return new List<T>();
            return JsonSerializer.Deserialize<List<T>>(File.ReadAllText(path), Json) ?? new List<T>();
        }

        void Write<T>(string name, List<T> list)
        {
            var path = PathOf(name + ".json");
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(list, Json));
            File.Move(temp, path, true);
        }

        public static long NextId<T>(IEnumerable<T> list, Func<T, long> id) => list.Any() ? list.Max(id) + 1 : 1;

        #region Look-ups

        public SessionRec Session(Guid sessionRef) => Sessions.FirstOrDefault(s => s.Ref == sessionRef && sessionRef != Guid.Empty);

        public UserRec UserOfSession(Guid sessionRef)
        {
            var session = Session(sessionRef);
            if (session == null)
                return null;
            session.LastSeen = DateTime.UtcNow;
            return Users.FirstOrDefault(u => u.Id == session.UserId);
        }

        public UserRec UserByName(string name) =>
            Users.FirstOrDefault(u => string.Equals(u.UserName, name?.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>The publisher a request names; Guid.Empty (the app's shipped brand row has no reference) is the user's publisher or the first one.</summary>
        public PublisherRec Publisher(Guid publisherRef, UserRec user = null) =>
            Publishers.FirstOrDefault(p => p.Ref == publisherRef && publisherRef != Guid.Empty)
            ?? (publisherRef == Guid.Empty ? (Publishers.FirstOrDefault(p => user != null && p.Id == user.PublisherId) ?? Publishers.FirstOrDefault()) : null);

        public TitleRec Title(Guid titleRef) => Titles.FirstOrDefault(t => t.Ref == titleRef);

        public (TitleRec title, VersionRec version) Version(Guid versionRef)
        {
            foreach (var t in Titles)
                foreach (var v in t.Versions)
                    if (v.Ref == versionRef)
                        return (t, v);
            return (null, null);
        }

        public SubscriptionRec Subscription(UserRec user, TitleRec title) =>
            user == null || title == null ? null : Subscriptions.FirstOrDefault(s => s.UserId == user.Id && s.TitleId == title.Id);

        /// <summary>
        /// May the user read this title now: Success, or why not (no subscription, not started, ended).
        /// A user's own uploaded book is always readable by that user.
        /// </summary>
        public StatusCode Access(UserRec user, TitleRec title)
        {
            if (user == null)
                return StatusCode.InvalidAccess;
            if (title == null)
                return StatusCode.NoAccess;
            if (title.OwnerUserId != 0)
                return title.OwnerUserId == user.Id ? StatusCode.Success : StatusCode.NoAccess;
            var sub = Subscription(user, title);
            if (sub == null)
                return StatusCode.NoSubscription;
            var now = DateTime.UtcNow;
            if (sub.Start > now)
                return StatusCode.NoAccess;
            if (sub.End != DateTime.MinValue && sub.End < now && !sub.AccessAfterExpiration)
                return StatusCode.SubscriptionExpired;
            return StatusCode.Success;
        }

        #endregion

        #region Sample data

        void CreateSample()
        {
            var now = DateTime.UtcNow;
            var publisher = new PublisherRec { Id = 1, Ref = Guid.NewGuid(), Name = "Harbour Light Press", BrandKey = "prolibro", AnonymousEnabled = true, PrintMaxWordCount = 50, CopyMaxWordCountDaily = 30 };
            Publishers.Add(publisher);

            Users.Add(new UserRec { Id = 1, Ref = Guid.NewGuid(), UserName = "alice", PasswordHash = RALROZA.Utility.PasswordHash.CreateHash("alice-pass"), SsoName = "alice@harbourlight.example", PublisherId = 1, PlanTitles = 5, PlanProfessorQueries = 100 });
            Users.Add(new UserRec { Id = 2, Ref = Guid.NewGuid(), UserName = "bob", PasswordHash = RALROZA.Utility.PasswordHash.CreateHash("bob-pass"), PublisherId = 1 });

            File.WriteAllText(PathOf("books/lighthouse-1.txt"), SampleBooks.LighthouseFirst);
            File.WriteAllText(PathOf("books/lighthouse-2.txt"), SampleBooks.LighthouseSecond);
            File.WriteAllText(PathOf("books/almanac-1.txt"), SampleBooks.Almanac);
            // The published app versions, per brand and platform, that the app's update check reads (a newer one, not required).
            File.WriteAllText(PathOf("versions.xml"), "<versions><velsavik><android><current>3.3.0</current><currentpath>https://downloads.harbourlight.example/reader-3.3.0.apk</currentpath>"
                + "<ispatch>false</ispatch><latestfullversion>3.3.0</latestfullversion><latestfullpath>https://downloads.harbourlight.example/reader-3.3.0.apk</latestfullpath>"
                + "<minimumVersion>3.0.0</minimumVersion></android></velsavik></versions>");

            var lighthouse = new TitleRec
            {
                Id = 1, Ref = Guid.NewGuid(), PublisherId = 1, Name = "The Lighthouse Keeper", Creator = "M. Ferrand",
                Description = "A keeper, a storm and a logbook.",
                Versions =
                {
                    new VersionRec { Id = 1, Ref = Guid.NewGuid(), Name = "First edition", Phrase = NewPhrase(), Source = "books/lighthouse-1.txt", Date = now.AddYears(-2) },
                    new VersionRec { Id = 2, Ref = Guid.NewGuid(), Name = "Second edition", Phrase = NewPhrase(), Source = "books/lighthouse-2.txt", Date = now.AddMonths(-1) }
                }
            };
            var almanac = new TitleRec
            {
                Id = 2, Ref = Guid.NewGuid(), PublisherId = 1, Name = "A Short Garden Almanac", Creator = "R. Okafor",
                Description = "What to sow, when to prune.",
                Versions = { new VersionRec { Id = 3, Ref = Guid.NewGuid(), Name = "First edition", Phrase = NewPhrase(), Source = "books/almanac-1.txt", Date = now.AddYears(-1) } }
            };
            Titles.Add(lighthouse);
            Titles.Add(almanac);
            foreach (var t in Titles)
            {
                t.SplashLandscape = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAADCAIAAAA7ljmRAAAAEElEQVR4nGOQs6mAIwacHAC74wnZDLXw0QAAAABJRU5ErkJggg==");
                t.SplashPortrait = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAAECAIAAADETxJQAAAAEElEQVR4nGOQs6mAIAa8LADA0AnZZOyOcQAAAABJRU5ErkJggg==");
            }

            var today = now.Date;
            Subscriptions.Add(new SubscriptionRec { UserId = 1, TitleId = 1, Start = today.AddYears(-1), End = DateTime.MinValue, ContentPermissions = (short)(RALROZA.Utility.Enums.SubscriptionContentPermissions.Print | RALROZA.Utility.Enums.SubscriptionContentPermissions.Copy) });
            Subscriptions.Add(new SubscriptionRec { UserId = 1, TitleId = 2, Start = today.AddYears(-1), End = today.AddDays(-10), OfflineLogins = 10, OfflineAccessDuration = 30 });
            Subscriptions.Add(new SubscriptionRec { UserId = 2, TitleId = 1, Start = today.AddYears(-1), End = today.AddYears(1), ContentPermissions = (short)RALROZA.Utility.Enums.SubscriptionContentPermissions.Print });
            Subscriptions.Add(new SubscriptionRec { UserId = 2, TitleId = 2, Start = today.AddYears(-1), End = today.AddYears(1) });

            FormDefinitions.Add(new FormDefinitionRec
            {
                Id = 1, Ref = Guid.NewGuid(), PublisherId = 1, FormType = (short)FormType.AnnotationTip, Created = now,
                DataSchema = "{\"type\":\"object\",\"properties\":{\"question\":{\"type\":\"string\",\"title\":\"Question\"}},\"required\":[\"question\"]}",
                ReaderUiSchema = "{\"question\":{\"ui:widget\":\"textarea\"}}",
                DashboardUiSchema = "{}"
            });
            FormDefinitions.Add(new FormDefinitionRec
            {
                Id = 2, Ref = Guid.NewGuid(), PublisherId = 1, FormType = (short)FormType.PublisherBulletin, Created = now,
                DataSchema = "{\"type\":\"object\",\"properties\":{\"message\":{\"type\":\"string\",\"title\":\"Message\"}},\"required\":[\"message\"]}",
                ReaderUiSchema = "{}", DashboardUiSchema = "{}"
            });
            // Two critical bulletins of the publisher (user 0) on The Lighthouse Keeper: each reader confirms having read them.
            foreach (var (id, text) in new[] { (1L, "Chapter 3 of the first edition has a misprinted date."), (2L, "The logbook pages are reproduced in the appendix.") })
                Submissions.Add(new SubmissionRec
                {
                    Id = id, Ref = Guid.NewGuid(), UserId = 0, DefinitionId = 2, VersionRef = lighthouse.Versions[0].Ref, TitleRefs = { lighthouse.Ref },
                    Submission = "{\"message\":\"" + text + "\"}", BreadCrumb = "The Lighthouse Keeper", ReadReceiptNeeded = true, Created = now, Modified = now
                });

            Announcements.Add(new AnnouncementRec
            {
                Id = 1, Ref = Guid.NewGuid(), PublisherId = 1, Title = "Second edition of The Lighthouse Keeper",
                Content = "The second edition is out: a corrected first chapter and a new epilogue. Your notes move with you.",
                AllowComments = true, AllowScoreDisplay = true, Modified = now, Tags = { "editions" }
            });
            Announcements.Add(new AnnouncementRec
            {
                Id = 2, Ref = Guid.NewGuid(), PublisherId = 1, Title = "Reading week timetable",
                Content = "The timetable of the reading week is attached.",
                AllowComments = true, AllowScoreDisplay = true, Modified = now, Tags = { "events" },
                Attachments = { new AnnouncementAttachmentRec { Ref = Guid.NewGuid(), Name = "timetable.txt", Extension = ".txt", Data = System.Text.Encoding.UTF8.GetBytes("Monday: chapters 1-2\nTuesday: chapter 3\n"), Added = now } }
            });
        }

        public static string NewPhrase() => Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();

        #endregion
    }
}
