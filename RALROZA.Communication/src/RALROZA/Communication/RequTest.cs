using System;
using System.Reflection.Metadata;

using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequTest : IRequestTest, ITerminalRequest
  {
    public RequTest() { }

    /// <summary>
    /// This is a "copy" constructor used if an incoming request is used over the local connection.
    /// </summary>
    /// <param name="requestTest"></param>
    public RequTest(IRequestTest requestTest)
    {
      this.ProtocolId = requestTest.ProtocolId;
      this.SessionRef = requestTest.SessionRef;
    }

    public RequTest(int protocolId, Guid sessionRef) 
    {
      ProtocolId = protocolId;
      SessionRef = sessionRef;
    }

    [ProtoMember(1)]
    public int ProtocolId { get; set; }
    [ProtoMember(2)]
    public Guid SessionRef { get; set; }
  }
}
