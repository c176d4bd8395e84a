/*
 * One update instruction names a table and a source and target row id, all as protobuf fields.
 * RowSerializer stores such instructions through UpdateInstructionCollection.
 */
using System;
using System.Text;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Model;
[ProtoContract]
public class UpdateInstruction : IUpdateInstruction
{
    [ProtoMember(1)]
    public TableRef TableId { get; set; }
    [ProtoMember(2)]
    public int rowSourceId { get; set; }
    [ProtoMember(3)]
    public int rowTargetId { get; set; }

    public void AppendToStringBuilder(StringBuilder sb)
    {
        throw new NotImplementedException();
    }
}
