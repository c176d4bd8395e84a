/*
 * Holds one row linking a term id to a document header id and the term's position in that
 * document, built from raw numbers or copied from an ITermToDocData. The database assigns Id on
 * insert, and HeadId is indexed for lookups by document.
 */
using System;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Common;
using SQLite;

namespace RALROZA.Model.sqlitenet.ComPipeline
{
    /// <summary>
    /// maps terms to doc headers
    /// </summary>
    public class TermToDoc : ITermToDoc, ICommonTermToDoc, IDisposable
    {
        /// <summary>
        /// Dispose resources
        /// </summary>
        public void Dispose()
        {
            // The finalizer calls the same method with false, so an override sees true only from
            // this explicit call.
            Dispose( true );
        }

        /// <summary>
        /// finalizer
        /// </summary>
        ~TermToDoc()
        {
            Dispose( false );
        }

        /// <summary>
        /// Does nothing here, and overrides can use the flag to handle a Dispose call and
        /// finalization differently.
        /// </summary>
        protected virtual void Dispose( bool disposing)
        {
            
        }

        public TermToDoc(int headId, int termId, int position)
        {
            HeadId = headId;
            TermId = termId;
            Position = position;
        }

        /// <summary>
        /// Chains to the three-argument constructor, so all values start at 0, and SQLite-net needs
        /// a parameterless constructor to build rows it reads.
        /// </summary>
        public TermToDoc() : this
         (0,0,0){}

        /// <summary>
        /// Copies the three values, and Id stays 0 until the row is inserted.
        /// </summary>
        public TermToDoc(ITermToDocData iTermToDocData)
        {
            HeadId = iTermToDocData.HeadId;
            TermId = iTermToDocData.TermId;
            Position = iTermToDocData.Position;
        }

        #region Properties

        /// <summary>
        /// Unique Id for the TermToDoc
        /// </summary>
        [Preserve]
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Id to the w/uri pair
        /// </summary>        
        [Preserve]
        [Indexed(Name = "TermIndex2")]
        public int HeadId { get; set; }

        /// <summary>
        /// Id of the term
        /// </summary>        
        [Preserve]
        public int TermId { get; set; }

        /// <summary>
        /// Position of the term
        /// </summary>
        [Preserve]
        public int Position { get; set; }

        #endregion
    }
}
