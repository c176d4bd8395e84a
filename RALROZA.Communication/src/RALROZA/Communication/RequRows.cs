/*
 * Request for specific rows of a version's tables within a session. Row ids travel as a List<int>
 * in TransportRows under tag 4. RowIds presents them as IEnumerable<int> and creates an empty list
 * whenever none is set, so callers never see null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;

using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequRows : IRequestRows, ITerminalRequest
  {
    public RequRows() { }

    /// <summary>
    /// This is a "copy" constructor used if an incoming request is used over the local connection.
    /// </summary>
    /// <param name="requestRows"></param>
    public RequRows(IRequestRows requestRows)
    {
      this.ProtocolId = requestRows.ProtocolId;
      this.SessionRef = requestRows.SessionRef;
      this.VersionRef = requestRows.VersionRef;
      // The RowIds setter copies the ids into a new list, so later changes to the source sequence
      // do not reach this request.
      this.RowIds = requestRows.RowIds;
      this.TableIds = requestRows.TableIds;
    }

    public RequRows(int protocolId, Guid versionRef, Guid sessionRef, IEnumerable<int> rowIds, TableRef tableIds)
    {
      this.ProtocolId = protocolId;
      this.SessionRef = sessionRef;
      this.VersionRef = versionRef;
      this.RowIds = rowIds;
      this.TableIds = tableIds;
    }

    [ProtoMember(1)]
    public int ProtocolId { get; set; }
    [ProtoMember(2)]
    public Guid SessionRef { get; set; }
    [ProtoMember(3)]
    public Guid VersionRef { get; set; }

    [ProtoMember(4)]
    public List<int> TransportRows { get; set; }

    [ProtoMember(5)]
    public TableRef TableIds { get; set; }

    public IEnumerable<int> RowIds
    {
      get
      {
        if (TransportRows == null)
        {
          TransportRows = new List<int>();
        }
        // Every element is already an int, so OfType removes nothing. The result is a deferred
        // view over TransportRows.
        return TransportRows.OfType<int>();
      }
      set
      {
        if (value == null)
        {
          TransportRows = new List<int>();
        }
        else
        {
          // For example, passing {5, 7, 7} stores a list of three ints; duplicates and order are
          // kept as given.
          TransportRows = value.OfType<int>().ToList();
        }
      }
    }
  }
}
