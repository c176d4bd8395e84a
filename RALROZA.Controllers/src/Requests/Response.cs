/*
 * Carries one reply to the front end. Sequence and Url echo the request, while Status, Error, Data
 * and the server Timestamp are set by whoever builds the reply.
 */
using Newtonsoft.Json;
using RALROZA.Interfaces;
using RALROZA.Utility.Enums;
using System;
using System.Linq;

namespace RALROZA.Controllers.Requests
{
/// <summary>
/// Response Object
/// </summary>
public class Response : IResponse
{
public String Url { get; protected set; }

/// <summary>
/// Sequence is the same from Request->Response. Multiple Requests and Responses can occur on an url
/// with multiple Sequences.
/// </summary>
public String Sequence { get; protected set; }

/// <summary>
/// The server timestamp that the request was responded to.
/// </summary>
public long Timestamp { get; set; }

/// <summary>
/// HTTP Status Code for this Response
/// </summary>
public Status Status { get; set; }

/// <summary>
/// Any Errors that occured with this Response
/// </summary>
public IError Error { get; set; }

/// <summary>
/// To be Serialized into Data JObject
/// </summary>
public object Data { get; set; }

/// <summary>
/// Newtonsoft.Json uses this constructor when deserializing. It matches the error, sequence and url
/// properties by name, since the Url and Sequence setters are not public.
/// </summary>
[JsonConstructor]
public Response(Error error, string sequence, string url)
{
this.Error = error;
this.Sequence = sequence;
this.Url = url;
}

public Response(String sequence, String url)
{
this.Sequence = sequence;
this.Url = url;
}

public Response() : this(null, null) { }
}
}
