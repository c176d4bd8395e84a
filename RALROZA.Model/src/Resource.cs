/*
 * Holds one binary blob keyed by an integer id, stored as a SQLite-net row and serialized with
 * protobuf-net.
 */
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model.Interfaces.Content;
using SQLite;

namespace RALROZA.Model
{
   /// <summary>
   /// The resource Table contains BLOB data.
   /// </summary>
   [ProtoContract]
   public class Resource : IResource, ICommonResource
   {
      public void Dispose()
      {
         Dispose( true );
      }

      ~Resource()
      {
         Dispose( false );
      }

      protected virtual void Dispose( bool disposing )
      {
      }

      public Resource()
      {
      }

      public Resource( int id, byte[] value )
      {
         Id = id;
         Value = value;
      }

      /// <summary>
      /// Not a protobuf member, so only the bytes are sent; the receiver must set Id itself.
      /// </summary>
      [Preserve, PrimaryKey]
      public int Id { get; set; }
      [Preserve, ProtoMember( 1 )]
      public byte[] Value { get; set; }

      public void AppendToStringBuilder( System.Text.StringBuilder sb )
      {
         sb.AppendFormat( "{{ Id:{0}, Value:{1} bytes }}", Id, Value?.Length ?? 0 );
      }
   }
}
