/*
 * Holds one row that pairs a document header id with the last position recorded for it, and the
 * database assigns Id on insert.
 */
using RALROZA.Model.Interfaces.ComPipeline;
using SQLite;

namespace RALROZA.Model.sqlitenet.ComPipeline
{
    /// <summary>
    /// Tracks the last position data was recorded for a doc
    /// </summary>
    public class LastPositionForDoc : ILastPositionForDoc
    {
        /// <summary>
        /// Format template for a multi-row insert that takes HeadId as {0} and LastPosition as {1},
        /// and each further row appends one ADDITIONAL_INSERT, so two rows give VALUES
        /// ('3','10'),('4','7') .
        /// </summary>
        public const string FIRST_INSERT = "INSERT INTO 'LastPositionForDoc' ('HeadId','LastPosition') VALUES ('{0}','{1}')";
        public const string ADDITIONAL_INSERT = ",('{0}','{1}') ";

        public LastPositionForDoc
            (
            int HeadId,
            int LastPosition)
        {
            this.HeadId = HeadId;
            this.LastPosition = LastPosition;
        }

        /// <summary>
        /// Leaves both values at 0 for SQLite-net to fill when reading rows.
        /// </summary>
        public LastPositionForDoc()
        {
        }

        /// <summary>
        /// Unique Id for the LastPositionForDoc
        /// </summary>
        [Preserve]
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Id of the doc header
        /// </summary>        
        [Preserve]
        public int HeadId { get; set; }

        /// <summary>
        /// the position of the term
        /// </summary>       
        [Preserve]
        public int LastPosition { get; set; }
    }
}
