/*
 * Defines a protobuf request naming a session, a book and a table, a row-number range from
 * StartRowNum to EndRowNum, and the time of the last server sync.
 */
using System;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Dynamic;
using System.IO.Compression;
using ProtoBuf;
using RALROZA.Common;


namespace RALROZA.Communication;

[ProtoContract]
public class Req_UCSyncDownRows
{
	public Req_UCSyncDownRows() { }

	[ProtoMember(1)] public Guid SessionId { get; set; }
	[ProtoMember(2)] public Guid BookRef { get; set; }
	/// <summary>
	/// The TableRef value is serialized under tag 3, so TableRef must itself be serializable by
	/// protobuf-net.
	/// </summary>
	[ProtoMember(3)] public TableRef tableref { get; set; }
	[ProtoMember(4)] public int StartRowNum { get; set; }
	[ProtoMember(5)] public int EndRowNum { get; set; }
	[ProtoMember(6)] public DateTime LastServerSync { get; set; }
}
