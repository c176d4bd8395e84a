/*
 * Response to a file request, carried by protobuf-net. It holds a status code, the protocol id,
 * session and version references, a phrase and the checksum the receiver should expect, each under
 * its own wire tag.
 */
using System;
using System.Reflection.Metadata;

using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequFileR : IRequestFileResponse, ITerminalRequest
  {
    public RequFileR() { }

    /// <summary>
    /// sessionRef comes before versionRef here, the reverse of RequFile's constructor. The checksum
    /// argument fills ExpectedChecksum.
    /// </summary>
    public RequFileR(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, string phrase, string checksum) 
    {
      Status = status;
      ProtocolId = protocolId;
      SessionRef = sessionRef;
      VersionRef = versionRef;
      Phrase = phrase;
      ExpectedChecksum = checksum;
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
    public string Phrase { get; set; }

    [ProtoMember(6)]
    public string ExpectedChecksum { get; set; }
  }
}
