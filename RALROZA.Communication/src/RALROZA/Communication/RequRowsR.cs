/*
 * Response returning rows for a version's tables, with a status, an expected checksum and the
 * session. Rows are exchanged as a List<CorrelatedIds> in TransportRows under tag 5. The Rows
 * property adapts them to IEnumerable<ICorrelatedIds> and turns null into an empty list in both
 * directions.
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
  public class RequRowsR : IRequestRowsResponse
  {
    public RequRowsR()
    {
      // Starts with an empty list, so a message without rows yields an empty sequence.
      TransportRows = new List<CorrelatedIds>();
    }

    /// <summary>
    /// rows is assigned through the Rows setter, so it passes through the same copying and
    /// filtering as any other assignment.
    /// </summary>
    public RequRowsR(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, TableRef tableIds, IEnumerable<ICorrelatedIds> rows, string checksum)
    {
      this.Status = status;
      this.ProtocolId = protocolId;
      this.SessionRef = sessionRef;
      this.VersionRef = versionRef;
      this.Rows = rows;
      this.TableIds = tableIds;
      this.ExpectedChecksum = checksum;
    }

    [ProtoMember(1)]
    public StatusCode Status { get; set; }

    [ProtoMember(2)]
    public int ProtocolId { get; set; }

    [ProtoMember(3)]
    public Guid SessionRef { get; set; }

    [ProtoMember(4)]
    public Guid VersionRef { get; set; }

    [ProtoMember(5)]
    public List<CorrelatedIds> TransportRows { get; set; }

    [ProtoMember(6)]
    public TableRef TableIds { get; set; }

    [ProtoMember(7)]
    public string ExpectedChecksum { get; set; }

    public IEnumerable<ICorrelatedIds> Rows
    {
      get
      {
        if (TransportRows == null)
        {
          TransportRows = new List<CorrelatedIds>();
        }
        return TransportRows.OfType<ICorrelatedIds>();
      }
      set
      {
        if (value == null)
        { TransportRows = new List<CorrelatedIds>(); }
        else
        {
          // Only CorrelatedIds instances are kept. Any other ICorrelatedIds implementation in the
          // input is dropped without error.
          TransportRows = value.OfType<CorrelatedIds>().ToList();
        }
      }
    }

  }
}
