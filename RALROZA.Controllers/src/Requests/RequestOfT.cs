/*
 * Adds a typed Data payload to a request, along with helpers that build OK, error and redirect
 * responses echoing its Sequence and Url.
 */
using RALROZA.Controllers.Requests;
using RALROZA.Interfaces;
using RALROZA.Utility.Enums;
using System;

namespace RALROZA.Controllers.Requests
{
/// <summary>
/// Request Object
/// </summary>
public class Request<T> : Request
{
public T Data { get; set; }

public Request(String sequence, String url) : base(sequence, url) { }



public Response Response(Object data)
{
Response response = new Response(Sequence, Url);
response.Data = data;
response.Status = Status.OK;
return response;
}


public Response StatusResponse<R>(Status status)
{
Response response = new Response(Sequence, Url);
response.Status = status;
return response;
}

/// <summary>
/// A null exception is replaced with a NullReferenceException so a message always exists. This
/// method hides the base method with the same signature, so which one runs depends on the static
/// type of the request.
/// </summary>
public Response ErrorResponse(Exception exception)
{

if (exception == null)
exception = new NullReferenceException("Error response exception was null.");

return ErrorResponse(Status.INTERNAL_SERVER_ERROR, exception);
}

/// <summary>
/// Unlike the base overload, this sets the status on the response itself and gives the error no
/// parameter name.
/// </summary>
public Response ErrorResponse(Status status, Exception exception)
{
Response response = new Response(Sequence, Url);
response.Error = new Error(exception.Message);
response.Status = status;
return response;
}

public Response ErrorResponse(Status status, String message)
{
Response response = new Response(Sequence, Url);
response.Error = new Error(message);
response.Status = status;
return response;
}

/// <summary>
/// Forwards the current Data to the target unless the overload taking newData is used.
/// </summary>
public Response Redirect<R>(String toUrl)
{
return new RedirectResponse(Sequence, Url)
{
RedirectUrl = toUrl,
RedirectData = Data
};
}

public Response Redirect<R>(String toUrl, Object newData)
{
return new RedirectResponse(Sequence, Url)
{
RedirectUrl = toUrl,
RedirectData = newData
};
}
}
}
