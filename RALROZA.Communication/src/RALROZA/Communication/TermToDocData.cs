/*
 * Defines a protobuf message linking a term id to a head id at a given position, with its own row
 * id. The copy constructor copies all four integers from the interface.
 */
using ProtoBuf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using RALROZA.Common;
using System.Dynamic;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace RALROZA.Communication;

[ProtoContract]
public class TermToDocData: ITermToDocData 
{
	private TermToDocData() { }

	public TermToDocData(ITermToDocData data)
	{
		Id = data.Id;
		HeadId = data.HeadId;
		TermId = data.TermId;
		Position = data.Position;
	}

	/// <summary>
	/// The tag order (Id, HeadId, TermId, Position) matches TermToTitleData, so the two messages
	/// have the same wire layout.
	/// </summary>
	[ProtoMember(1)] public int Id { get; set; }
	[ProtoMember(2)] public int HeadId { get; set; }
	[ProtoMember(3)] public int TermId { get; set; }
	[ProtoMember(4)] public int Position { get; set; }
}
