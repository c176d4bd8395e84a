/*
 * Describes a stored resource by title, description and type, stored as a SQLite-net row and
 * serialized with protobuf-net; the type enum reaches the table through an int mirror property.
 */
using System;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model.Interfaces.MetaContent;
using System.ComponentModel;
using SQLite;

namespace RALROZA.Model
{
   [ProtoContract]
   public class ResourceMeta : IResourceMeta, Interfaces.Content.ICommonResourceMeta
   {
      public void Dispose()
      {
         Dispose( true );
      }

      ~ResourceMeta()
      {
         Dispose( false );
      }

      protected virtual void Dispose( bool disposing )
      {
      }

      public ResourceMeta( int id, string title, string description, ResourceType resourceType )
      {
         Id = id;
         Title = title;
         Description = description;
         Type = resourceType;
      }

      public ResourceMeta()
      {
      }

      /// <summary>
      /// Not serialized, so a received record has Id 0 until it is set.
      /// </summary>
      [Preserve, PrimaryKey]
      public int Id { get; set; }

      [Preserve, MaxLength( 255 ), Indexed( Name = "ResourceMeta_Title" ), ProtoMember( 1 )]
      public string Title { get; set; }

      [Preserve, MaxLength( 65535 ), ProtoMember( 2 )]
      public string Description { get; set; }

      [Ignore, ProtoMember( 3 )]
      public ResourceType Type { get; set; }

      /// <summary>
      /// SQLite-net stores and indexes this int in place of the ignored enum; the setter's cast
      /// does not check the value, so an unknown number becomes an undefined ResourceType.
      /// </summary>
      [Preserve, Indexed( Name = "ResourceMeta__Type" )]
      public int _Type {
         get {
            return (int)Type;
         }
         set {
            Type = (ResourceType)value;
         }
      }

      public void AppendToStringBuilder( System.Text.StringBuilder sb )
      {
         sb.AppendFormat( "{{ Id:{0}, Title:'{1}', Description:'{2}', Type:{3} }}", Id, Title, Description, Type );
      }
   }
}
