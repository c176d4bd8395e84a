/*
 * Carries a file request through protobuf-net. It holds a protocol id, a version reference, a
 * session reference and an integer selector, each under a fixed wire tag.
 */
using System;
using System.Reflection.Metadata;

using ProtoBuf;

using RALROZA.Common;


namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequFile : IRequestFile, ITerminalRequest
  {
    public RequFile() { }

    /// <summary>
    /// Copies the four values from any IRequestFile implementation into this concrete type, which
    /// protobuf-net can serialize.
    /// </summary>
    public RequFile(IRequestFile requestFile)
    {
      this.ProtocolId = requestFile.ProtocolId;
      this.VersionRef = requestFile.VersionRef;
      this.SessionRef = requestFile.SessionRef;
      this.Selector = requestFile.Selector;
    }

    public RequFile(int protocolId, Guid versionRef, Guid sessionRef, int selector)
    {
      this.ProtocolId = protocolId;
      this.VersionRef = versionRef;
      this.Selector = selector;
      this.SessionRef = sessionRef;
    }

    /// <summary>
    /// Tag numbers 1 to 4 identify the fields on the wire. Renumbering them breaks messages
    /// exchanged with existing peers.
    /// </summary>
    [ProtoMember(1)]
    public int ProtocolId { get; set; }

    [ProtoMember(2)]
    public Guid VersionRef { get; set; }

    [ProtoMember(3)]
    public Guid SessionRef { get; set; }

    [ProtoMember(4)]
    public int Selector { get; set; }
    

  }
}
