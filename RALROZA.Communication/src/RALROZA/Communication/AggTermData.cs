/*
 * Defines a protobuf message holding an integer id, a string value and a byte array of head ids.
 * The copy constructor passes the source to the base type, then copies the byte array.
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
public class AggTermData : IntValuePairData, IAggTermData
{
	private AggTermData() { }

	public AggTermData(IAggTermData data) : base(data)
	{
		HeadIdsValue = data.HeadIdsValue;
	}

	/// <summary>
	/// Id and Value are overridden so they can carry protobuf tags 1 and 2 here.
	/// </summary>
	[ProtoMember(1)] public override int Id { get; set; }
	[ProtoMember(2)] public override string? Value { get; set; }
	[ProtoMember(3)] public byte[]? HeadIdsValue { get; set; }
}
