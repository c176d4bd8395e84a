/*
 * Represents a title as an ordered array of term ids and expands them into per-position
 * term-to-title rows whenever its id is assigned. Only Content is serialized, so a received title
 * needs Id set after Content to rebuild the rows.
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
   public class MetaTitle : IMetaTitle, ICommonMetaTitle
   {
      private int _Id;
      [ProtoMember(1)]
      public int[] Content { get; set; }


      public List<TermToTitle> _TermToTitles;

      public void Dispose()
      {
         Dispose( true );
      }

      ~MetaTitle()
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
      /// Sets the backing field directly, so the row list stays null; reading TermToTitles, or
      /// setting it to null, throws until Id is assigned.
      /// </summary>
      public MetaTitle( int id, IEnumerable<int> orderedTerms ) : this()
      {
         _Id = id;
         if ( orderedTerms != null )
            this.Content = orderedTerms.ToArray();
      }

      public MetaTitle()
      {
      }

      public int Id {
         get {
            return _Id;
         }
         set {
            _Id = value;
            // The list is replaced on every set, so the result is always one fresh set of rows:
            // Content [4, 9] with Id 2 gives rows built from (2, 4, 0) and (2, 9, 1).
            _TermToTitles = new List<TermToTitle>();
            if ( Content == null )
               return;
            int index = 0;
            foreach ( Int32 orderedTerm in Content )
            {
               _TermToTitles.Add( new TermToTitle( value, orderedTerm, index ) );
               index++;
            }
         }
      }

      public IEnumerable<ICommonTermToTitle> TermToTitles {
         get {
            return _TermToTitles.OfType<ICommonTermToTitle>();
         }
         set {
            if ( value == null )
            {
               _TermToTitles.Clear();
               return;
            }
            _TermToTitles = value.OfType<TermToTitle>().ToList();
         }
      }
   }
}
