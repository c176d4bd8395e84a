/*
 * Defines a protobuf message extending the id/value pair with a parent id, a document id and a
 * child count. The copy constructor lets the base type take the shared values, then copies the
 * three extra integers.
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
public class HeaderData : IntValuePairData, IHeaderData
{
	private HeaderData() { }

	public HeaderData(IHeaderData data) : base(data)
	{
		Parent = data.Parent;
		Document = data.Document;
		ChildCount = data.ChildCount;
	}

	/// <summary>
	/// Id and Value are overridden so this type can place its own protobuf tags 1 and 2 on the
	/// inherited members. Tags 3 to 5 follow for the added fields.
	/// </summary>
	[ProtoMember(1)] public override int Id { get; set; }
	[ProtoMember(2)] public override string? Value { get; set; }
	[ProtoMember(3)] public int Parent { get; set; }
	[ProtoMember(4)] public int Document { get; set; }
	[ProtoMember(5)] public int ChildCount { get; set; }
}
