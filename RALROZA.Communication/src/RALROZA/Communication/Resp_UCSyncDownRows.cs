/*
 * Defines a protobuf reply to the row sync-down request. It carries an integer status code, echoes
 * the session, book and table, and reports counts of updated-or-inserted rows and of deleted rows.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Dynamic;
using ProtoBuf;
using RALROZA.Common;
using static System.Collections.Specialized.BitVector32;


namespace RALROZA.Communication;

[ProtoContract]
public class Resp_UCSyncDownRows
{
	public Resp_UCSyncDownRows() { }

	/// <summary>
	/// Because StatusCode holds tag 1, every shared field sits one tag higher than in the request.
	/// For example, BookRef is tag 2 in the request and tag 3 here.
	/// </summary>
	[ProtoMember(1)] public int StatusCode  { get; set; }

	[ProtoMember(2)] public Guid SessionId { get; set; }
	[ProtoMember(3)] public Guid BookRef { get; set; }
	[ProtoMember(4)] public TableRef tableref { get; set; }
	[ProtoMember(5)] public int NumUpdateInsert { get; set; }
	[ProtoMember(6)] public int NumDelete { get; set; }
}
