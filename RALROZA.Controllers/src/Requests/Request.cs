/*
 * Holds one incoming front-end request and builds the matching responses. Those responses copy its
 * Sequence and Url so the caller can pair them with the request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using RALROZA.Common;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.Requests
{
/// <summary>
/// Request Object
/// </summary>
public class Request : Interfaces.IRequest, ICloneable
{
public String Url { get; set; }

public String Sequence { get; set; }

public long Timestamp { get; set; }

public Guid Session { get; set; }

/// <summary>
/// JSON properties that have no matching member are kept here rather than dropped.
/// </summary>
[JsonExtensionData]
public Dictionary<String, JToken> Extras { get; set; }

public Request() : this(null, null) { }
public Request(String sequence, String url)
{
this.Url = url;
this.Sequence = sequence;
this.Extras = new Dictionary<string, JToken>();
}


public Response StatusResponse(Status status)
{
Response response = new Response(Sequence, Url);
response.Status = status;
return response;
}

/// <summary>
/// Uses INTERNAL_SERVER_ERROR with an empty parameter name.
/// </summary>
public Response ErrorResponse(Exception exception)
{
return ErrorResponse(Status.INTERNAL_SERVER_ERROR, exception, "");
}

public Response ErrorResponse(Status status, Exception exception, string parameter)
{
Response response = new Response(Sequence, Url);
response.Error = new Error(parameter, exception.Message, status);
return response;
}

/// <summary>
/// The Extras dictionary is new, but its JToken values are shared with the original.
/// </summary>
public object Clone()
{
return new Request(this.Sequence, this.Url)
{
Timestamp = this.Timestamp,
Session = this.Session,
Extras = new Dictionary<string, JToken>(this.Extras)
};
}
}
}
