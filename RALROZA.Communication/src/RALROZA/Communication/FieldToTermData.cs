/*
 * Defines a protobuf message pairing a field id with a raw byte value. The copy constructor is the
 * only public way to create one.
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
public class FieldToTermData  : IFieldToTermData 
{
	/// <summary>
	/// Public callers must copy from an existing instance, while protobuf-net can still use this
	/// constructor when deserializing.
	/// </summary>
	private FieldToTermData() { }

	public FieldToTermData(IFieldToTermData data)
	{
		FieldId = data.FieldId;
		// No clone is made; this instance holds whatever array the source returns.
		Value = data.Value;
	}

	[ProtoMember(1)] public int FieldId { get; set; }
	[ProtoMember(2)] public byte[] Value { get; set; }
}
