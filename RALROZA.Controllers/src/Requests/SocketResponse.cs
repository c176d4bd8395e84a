/*
 * A response pushed through a socket, with KeepAlive telling the client whether more messages
 * follow on that channel.
 */
using Newtonsoft.Json;
using RALROZA.Common;
using RALROZA.Controllers.Requests;
using RALROZA.Interfaces;
using RALROZA.Utility.Enums;
using System;

namespace RALROZA.Controllers.Requests
{
public class SocketResponse : Response, ISocketResponse
{

public SocketResponse(String sequence, String url) : base(sequence, url) { }

public bool KeepAlive { get; set; }

}
}
