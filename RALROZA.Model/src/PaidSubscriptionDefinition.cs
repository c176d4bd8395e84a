/*
 * Describes a paid subscription plan's allowances and display name, exchanged through protobuf-net
 * and stored by SQLite-net.
 */
using System;
using ProtoBuf;
using RALROZA.Common;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
	public class PaidSubscriptionDefinition : IPaidSubscriptionDefinition
	{
      /// <summary>
      /// SQLite-net auto-increments this on insert, yet it is also serialized, so an id chosen by
      /// one side travels with the record.
      /// </summary>
      [Preserve]
      [ProtoMember( 1 )]
      [PrimaryKey, AutoIncrement]
      public long TableId { get; set; }
      [Preserve]
      [ProtoMember( 2 )]
      public Guid TableGuid { get; set; }
      [Preserve]
      [ProtoMember( 3 )]
      public int CountOfTitles { get; set; }
      [Preserve]
      [ProtoMember( 4 )]
      public int CountOfProfessorQueries { get; set; }
      [Preserve]
      [ProtoMember( 5 )]
      public int NumberOfCitations { get; set; }
      [Preserve]
      [ProtoMember( 6 )]
      public string FriendlyName { get; set; }
      [Preserve]
      [ProtoMember( 7 )]
      public Guid UserRef { get; set; }
	}
}
