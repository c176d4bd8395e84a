/*
 * Represents an indexed document as an ordered array of term ids plus field ranges, and expands
 * the terms into per-position term-to-document rows when its id is assigned. Only Content and the
 * field list are serialized, so after receiving a document the caller must set Id. Setting Id both
 * builds the term rows and stamps the id onto every field range, which means Content has to be in
 * place first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model.Interfaces.MetaContent;

namespace RALROZA.Model
{
   [ProtoContract]
   public class MetaDocument : IMetaDocument, ICommonMetaDocument
   {
      private int _Id;
      [ProtoMember(1)]
      public int[] Content { get; set; }
      [ProtoMember(2)]
      public List<FieldRangeToDoc> _Fields;

      public List<TermToDoc> _TermToDocs;

      public void Dispose()
      {
         Dispose( true );
      }

      ~MetaDocument()
      {
         Dispose( false );
      }

      protected virtual void Dispose( bool disposing )
      {
      }

      /// <summary>
      /// Writes the id and the ordered term ids as a readable dump.
      /// </summary>
      public void AppendToStringBuilder( System.Text.StringBuilder sb )
      {
         sb.Append( "{" );
         sb.AppendFormat( "\n\t Id:{0},\n\tContent:[{1}]", Id, Content == null ? "" : string.Join( ",", Content ) );
         sb.Append( "}" );
      }

      /// <summary>
      /// Assigns the backing field directly, so no term rows are built and the row list stays null
      /// until the Id setter runs; reading TermToDocs before then throws.
      /// </summary>
      public MetaDocument( int id, IEnumerable<int> orderedTerms ) : this()
      {
         _Id = id;
         if ( orderedTerms != null )
            this.Content = orderedTerms.ToArray();
      }

      public MetaDocument()
      {
         _Fields = new List<FieldRangeToDoc>();
      }

      public int Id {
         get {
            return _Id;
         }
         set {
            _Id = value;
            if ( _TermToDocs == null )
               _TermToDocs = new List<TermToDoc>();
            else
               _TermToDocs.Clear();
            if ( Content != null )
            {
               int index = 0;
               // Each term becomes one row with its position: Content [7, 3, 7] with Id 5 gives
               // rows built from (5, 7, 0), (5, 3, 1) and (5, 7, 2). Existing rows are replaced, so
               // setting Id again rebuilds the set.
               foreach ( Int32 orderedTerm in Content )
               {
                  _TermToDocs.Add( new TermToDoc( value, orderedTerm, index ) );
                  index++;
               }
            }


            if ( _Fields != null )
               _Fields.ForEach( X => X.DocId = _Id );
            else {
               _Fields = new List<FieldRangeToDoc>();
            }
         }
      }

      IEnumerable<int> ICommonMetaDocument.Content {
         get { return Content; }
         set {
            if ( value != null )
               Content = value.ToArray();
         }
      }

      public IEnumerable<ICommonFieldRangeToDoc> Fields {
         get { return _Fields.OfType<ICommonFieldRangeToDoc>(); }
         set {
            if ( value == null )
            {
               _Fields.Clear();
               return;
            }
            // Entries that are not FieldRangeToDoc are dropped without error.
            _Fields = value.OfType<FieldRangeToDoc>().ToList();
         }
      }

      public IEnumerable<ICommonTermToDoc> TermToDocs {
         get {
            return _TermToDocs.OfType<ICommonTermToDoc>();
         }
         set {
            if ( value == null )
            {
               _TermToDocs.Clear();
               return;
            }
            _TermToDocs = value.OfType<TermToDoc>().ToList();
         }
      }
   }
}
