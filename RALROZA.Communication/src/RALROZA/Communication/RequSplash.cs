using System;
using System.Reflection.Metadata;
using System.Security.Cryptography.X509Certificates;

using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequSplash : IRequestSplash, ITerminalRequest
  {
    public RequSplash() { }

    /// <summary>
    /// This is a "copy" constructor used if an incoming request is used over the local connection.
    /// </summary>
    /// <param name="splashRequest"></param>
    public RequSplash(IRequestSplash splashRequest)
    {
      this.ProtocolId = splashRequest.ProtocolId;
      this.SessionRef = splashRequest.SessionRef;
      this.TitleRef = splashRequest.TitleRef;
    }

    public RequSplash(int protocolId, Guid sessionRef, Guid titleRef) 
    {
      ProtocolId = protocolId;
      SessionRef = sessionRef;
      TitleRef = titleRef;
    }

    [ProtoMember(1)]
    public int ProtocolId { get; set; }
    [ProtoMember(2)]
    public Guid SessionRef { get; set; }
    [ProtoMember(3)]
    public Guid TitleRef { get; set; }
  }
}
