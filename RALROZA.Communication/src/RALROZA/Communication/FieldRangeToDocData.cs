/*
 * Defines a protobuf message describing a span inside one field of one document. The start and end
 * are each given both as a term index and as a character index. The copy constructor copies all
 * seven values from any implementation of the interface.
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
public class FieldRangeToDocData:  IFieldRangeToDocData
{
	public FieldRangeToDocData() { }

	/// <summary>
	/// Copies scalar values only, so the new instance shares nothing with its source.
	/// </summary>
	public FieldRangeToDocData(IFieldRangeToDocData data)
	{
		Id = data.Id;
		DocId = data.DocId;
		FieldId = data.FieldId;
		EndCharacterIndex = data.EndCharacterIndex;
		EndTermIndex = data.EndTermIndex;
		StartCharacterIndex = data.StartCharacterIndex;
		StartTermIndex = data.StartTermIndex;

	}

	/// <summary>
	/// Tags 1 to 7 are the wire identifiers. Renumbering them would make previously serialized data
	/// read into the wrong properties.
	/// </summary>
	[ProtoMember(1)] public int Id { get; set; }
	[ProtoMember(2)] public int DocId { get; set; }
	[ProtoMember(3)] public int FieldId { get; set; }
	[ProtoMember(4)] public int StartTermIndex { get; set; }
	[ProtoMember(5)] public int StartCharacterIndex { get; set; }
	[ProtoMember(6)] public int EndTermIndex { get; set; }
	[ProtoMember(7)] public int EndCharacterIndex { get; set; }
}
