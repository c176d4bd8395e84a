/*
 * Request and response pairs for working through a migration; every request carries the whole
 * MigrationSet it acts on. Executing returns From and To style and JavaScript strings, an
 * AutomaticallyResolved flag, the first conflict and the set. Conflict paging, manipulation and
 * reapplying annotations or favourites each return a NewConflict.
 */
using RALROZA.Model.sqlitenet.Configuration;
using RALROZA.Model.sqlitenet.MetaContent;
using RALROZA.Model.sqlitenet.MetaUserContent;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.DTO
{
    /// <summary>
    /// Page and a ConflictNavigation value together choose which conflict comes back.
    /// </summary>
    public class ConflictRequest
    {
        public int Page { get; set; }

        public MigrationSet MigrationSet { get; set; }

        public ConflictNavigation Navigation { get; set; }
    }

    public class ConflictRequestR
    {
        public MigrationConflict NewConflict { get; set; }
    }

    /// <summary>
    /// DecideForMe, like ExitMigration, sends only the set, and both responses are empty.
    /// </summary>
    public class DecideForMe
    {
        public MigrationSet MigrationSet { get; set; }
    }

    public class DecideForMeR
    {

    }

    public class ExecuteMigration
    {
        public MigrationSet MigrationSet { get; set; }
    }

    public class ExecuteMigrationR
    {
        public bool AutomaticallyResolved { get; set; }

        public string FromStyle { get; set; }

        public string ToStyle { get; set; }

        public string FromJavascript { get; set; }

        public string ToJavascript { get; set; }

        public MigrationConflict FirstConflict { get; set; }

        public MigrationSet MigrationSet { get; set; }
    }

    public class ExitMigration
    {
        public MigrationSet MigrationSet { get; set; }
    }

    public class ExitMigrationR
    {

    }


    /// <summary>
    /// Names a head id within a MigratingBook of the set; the response returns one ContentSegment
    /// as Popup.
    /// </summary>
    public class FetchPopup
    {
        public MigrationSet MigrationSet { get; set; }

        public MigratingBook MigratingBook { get; set; }

        public int HeadId { get; set; }
    }

    public class FetchPopupR
    {
        public RALROZA.Model.ContentSegment Popup { get; set; }
    }

    public class ManipulateModel
    {
        public MigrationSet MigrationSet { get; set; }

        public ManipulateType Manipulation { get; set; }
    }

    public class ManipulateModelR
    {
        public MigrationConflict NewConflict { get; set; }
    }

    /// <summary>
    /// Gives an annotation's new span as two document ids, with an offset and a word count for
    /// each.
    /// </summary>
    public class ReapplyAnnotation
    {
        public MigrationSet MigrationSet { get; set; }

        public int FirstDocId { get; set; }

        public int FirstOffset { get; set; }

        public int FirstWordCount { get; set; }

        public int SecondDocId { get; set; }

        public int SecondOffset { get; set; }

        public int SecondWordCount { get; set; }
    }

    public class ReapplyAnnotationR
    {
        public MigrationConflict NewConflict { get; set; }
    }

    /// <summary>
    /// Gives a favourite's position as a document id, that document's height and a vertical offset.
    /// </summary>
    public class ReapplyFavourite
    {
        public MigrationSet MigrationSet { get; set; }

        public int DocId { get; set; }

        public int YDocHeight { get; set; }

        public int YOffset { get; set; }
    }

    public class ReapplyFavouriteR
    {
        public MigrationConflict NewConflict { get; set; }
    }
}
