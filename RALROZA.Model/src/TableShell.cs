/*
 * One entry pairs a table with an integer maximum, and both are protobuf fields. The copy
 * constructor turns any ITableShell into this class, which is the only type TableShells keeps.
 */
using System;
using System.Text;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Model;
[ProtoContract]
public class TableShell : ITableShell
{
    public TableShell()
    {
	    
    }
    /// <summary>
    /// A null argument throws when its TableId is read.
    /// </summary>
    public TableShell(ITableShell tableShell)
    {
        TableId = tableShell.TableId;
        TableMax = tableShell.TableMax;
    }
	public TableShell(TableRef tableId, int tableMax)
	{
        TableId = tableId;
        TableMax = tableMax;
    }

    [ProtoMember(1)]
    public TableRef TableId { get; set; }
    [ProtoMember(2)]
    public int TableMax { get; set; }

    public void AppendToStringBuilder(StringBuilder sb)
    {
        throw new NotImplementedException();
    }
}
