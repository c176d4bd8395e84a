/*
 * Maps lower-cased URLs to route entries found by reflection on handler classes, and serves book
 * resources as bytes with a media type. Register scans a RouteHandler subclass for methods marked
 * with ViewRouteAttribute. It checks that each method takes one Request-derived parameter, picks
 * the minimum authorization for the current platform and stores the route. Other entry points
 * report an external link through a fresh ApplicationHandler, build the start-up failure response
 * and supply the millisecond clock that socket responses use.
 */
using Common;
using Common.Communication;
using RALROZA.Common;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Utilities;
using RALROZA.Controllers.ViewHandlers;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Presenters.Default;
using RALROZA.Utility;
using RALROZA.Utility.Constants;
using RALROZA.Utility.Enums;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Timers;

namespace RALROZA.Controllers.Routing
{
public class Router
{
/// <summary>
/// Keys are always lower case because AddRoute is the only method that writes to this dictionary.
/// </summary>
private readonly Dictionary<string, Route> routes;

public IRequestSerializer Serializer;

private Platform platform;

private RALROZA.Common.SettingsTarget originalConfig;

private const int INVOCATION_RETRIES = 10;

private string[] FORBIDDEN_DATA;

private string[] UNLOGGED_REQUESTS;

public Router(IRequestSerializer requestSerializer, Platform platform, RALROZA.Common.SettingsTarget originalConfig)
{
this.routes = new Dictionary<string, Route>();
this.Serializer = requestSerializer;
this.platform = platform;
this.originalConfig = originalConfig;

this.UNLOGGED_REQUESTS = new string[] {
"socket/refresh",
"application/logInfo",
};

this.FORBIDDEN_DATA = new string[] {
"login",
"annotation",
"favourite",
"annotationtype",
"search",
"print",
"userform",
};
}

/// <summary>
/// Only public methods are scanned, inherited ones included. A bad method throws partway through
/// the scan, and routes from methods scanned before it stay registered.
/// </summary>
public void Register(Type handler)
{
if (!handler.IsSubclassOf(typeof(RouteHandler)))
throw new ArgumentException("Handler Type must be a subclass of RouteHandler");

var methods = handler.GetMethods();
foreach (var method in methods)
{
var attributes = method.GetCustomAttributes(true);
foreach (var attribute in attributes)
{
if (attribute is ViewRouteAttribute)
{
ViewRouteAttribute viewRouteAttribute = (ViewRouteAttribute)attribute;
if (method.GetParameters().Length != 1)
throw new InvalidOperationException("Route handler method must accept one and only one parameter");

Type requestType = method.GetParameters()[0].ParameterType;

// Accepts Request itself or any subclass of it, such as Request<T>.
if (requestType != typeof(Request) && !requestType.IsSubclassOf(typeof(Request)))
throw new InvalidOperationException("Route handler method parameter must be of type Request (or a subclass)");

// Browser builds use the web level, and every other platform uses the thick-client level.
RALROZA.Utility.Enums.AuthorizationLevel minAuthorization = (this.platform == Platform.BROWSER) ? viewRouteAttribute.WebMinimumAuthorization : viewRouteAttribute.ThickClientMinimumAuthorization;

Route route = new Route(handler, method, requestType, minAuthorization);
AddRoute(viewRouteAttribute.Route, route);
}
}
}
}
/// <summary>
/// Registering a URL twice keeps the later route. Case is ignored, so 'Book/Open' and 'book/open'
/// share one entry.
/// </summary>
void AddRoute(string url, Route route)
{
url = url.ToLower();
if (!routes.ContainsKey(url))
routes.Add(url, route);
routes[url] = route;
}

private bool AuthorizeRoute(Route route, IRouteContext context, Request request)
{
LibrarySession librarySession = context.Session.GetLibrarySession(request.Session);
switch (route.MinimumAuthorization)
{
case AuthorizationLevel.NONE:
return true;
case AuthorizationLevel.ANONYMOUS_OR_ABOVE:
return librarySession?.User != null;
case AuthorizationLevel.AUTHENTICATED:
return librarySession?.User != null && !librarySession.User.IsAnonymous;
case AuthorizationLevel.OWNER:
return librarySession?.User != null && ReaderApplication.Current.GetIsContentManipulationAllowed(librarySession.User);
}
throw new ArgumentOutOfRangeException();
}

/// <summary>
/// The finished answer, serialized; the caller only needs its ToString().
/// </summary>
public object Execute(object serializedRequest, IRouteContext context)
{
Guid sessionId;
return Execute(serializedRequest, context, out sessionId, true, false).Result;
}

/// <summary>
/// Reads the request, sets sessionId to its session and returns the task that runs it. The task
/// never fails: a request that cannot be read or run gets an error answer echoing its Sequence and
/// Url. logResponse also logs the answer, unless the route's data is kept out of the log.
/// </summary>
public Task<object> Execute(object serializedRequest, IRouteContext context, out Guid sessionId, bool shouldSerialize, bool logResponse)
{
sessionId = Guid.Empty;
Request request;
try
{
request = Serializer.DeserializeRequest(serializedRequest);
}
catch (Exception e)
{
Service.Log?.Error("The request could not be read.", e);
return Task.FromResult(ErrorAnswer(ReadEnvelope(serializedRequest), Status.BadRequest, e.Message, shouldSerialize));
}
if (request?.Url == null)
return Task.FromResult(ErrorAnswer(request, Status.BadRequest, "The request has no url.", shouldSerialize));

sessionId = request.Session;
return ExecuteAsync(serializedRequest, request, context, shouldSerialize, logResponse);
}

private async Task<object> ExecuteAsync(object serializedRequest, Request request, IRouteContext context, bool shouldSerialize, bool logResponse)
{
try
{
LogRequest(request);
// Polled by clients whose sockets cannot push; no handler registers it.
if (request.Url.Equals("socket/refresh", StringComparison.OrdinalIgnoreCase))
return Answer(RefreshSocket(request, context), shouldSerialize);

Route route;
if (!routes.TryGetValue(request.Url.ToLower(), out route))
return ErrorAnswer(request, Status.NotFound, $"No route for {request.Url}.", shouldSerialize);
if (!AuthorizeRoute(route, context, request))
return ErrorAnswer(request, Status.NotAuthorized, $"Not authorized for {request.Url}.", shouldSerialize);

Request typedRequest;
try
{
typedRequest = Serializer.DeserializeRequest(serializedRequest, route.RequestType);
}
catch (Exception e)
{
return ErrorAnswer(request, Status.BadRequest, e.Message, shouldSerialize);
}

object result = await Invoke(route, context, typedRequest);
// A route that answers with something other than a response (an HTTP reply) is passed on as it is.
object answer = result == null || result is IResponse ? Answer((IResponse)result ?? typedRequest.StatusResponse(Status.OK), shouldSerialize) : result;
if (logResponse && !IsForbidden(request.Url))
Service.Log?.Debug(answer);
return answer;
}
catch (Exception e)
{
e = Unwrap(e);
Service.Log?.Error($"Request {request.Url} ({request.Sequence}) failed.", e);
return ErrorAnswer(request, Status.INTERNAL_SERVER_ERROR, e.Message, shouldSerialize);
}
}

/// <summary>
/// A fresh handler per attempt. Only a busy or locked database is retried, after a second's wait,
/// up to INVOCATION_RETRIES attempts in all; the handler is terminated after every attempt.
/// </summary>
private async Task<object> Invoke(Route route, IRouteContext context, Request request)
{
for (int attempt = 1; ; attempt++)
{
RouteHandler handler = (RouteHandler)Activator.CreateInstance(route.Handler);
handler.Contextualize(context);
try
{
handler.Initialize(request);
object result = route.Action.Invoke(handler, new object[] { request });
if (result is Task task)
{
await task;
result = route.Action.ReturnType.GetProperty("Result")?.GetValue(task);
}
return result;
}
catch (Exception e) when (attempt < INVOCATION_RETRIES && IsTransient(e))
{
Service.Log?.Warn($"Request {request.Url} ({request.Sequence}) met a busy database, attempt {attempt}.");
await Task.Delay(1000);
}
finally
{
handler.Terminate();
}
}
}

private static Exception Unwrap(Exception e)
{
return e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
}

private static bool IsTransient(Exception e)
{
return Unwrap(e) is global::SQLite.SQLiteException sqlite && (sqlite.Result == global::SQLite.SQLite3.Result.Busy || sqlite.Result == global::SQLite.SQLite3.Result.Locked);
}

/// <summary>
/// Entries are prefixes of the lower-cased url, so 'favourite' covers 'favourites/create'.
/// </summary>
private bool IsForbidden(string url)
{
return FORBIDDEN_DATA.Any(f => url.ToLower().StartsWith(f));
}

private void LogRequest(Request request)
{
if (UNLOGGED_REQUESTS.Any(u => u.Equals(request.Url, StringComparison.OrdinalIgnoreCase)))
return;
Request logged = (Request)request.Clone();
if (IsForbidden(request.Url))
logged.Extras.Remove("data");
Service.Log?.Info("Request: " + Serializer.SerializeRequest(logged));
}

/// <summary>
/// The socket id is data.socketId, or else the Sequence (pushes carry the socket id as Sequence).
/// Sockets of the request's session are searched, then the application's external linking socket.
/// An empty queue answers OK with no data.
/// </summary>
private IResponse RefreshSocket(Request request, IRouteContext context)
{
string socketId = (string)(request.Extras.GetValueOrDefault("data") as Newtonsoft.Json.Linq.JObject)?.GetValue("socketId", StringComparison.OrdinalIgnoreCase) ?? request.Sequence ?? "";
Socket socket = null;
context.Session.GetLibrarySession(request.Session)?.Sockets.TryGetValue(socketId, out socket);
if (socket == null && ReaderApplication.Current.ExternalLinkingSocket?.SocketId == socketId)
socket = ReaderApplication.Current.ExternalLinkingSocket;
if (socket == null)
return ErrorResponse(request, Status.NotFound, $"No socket {socketId}.");
return socket.Pending() ?? (IResponse)request.StatusResponse(Status.OK);
}

/// <summary>
/// Stamps responses that have no server time yet; socket messages keep the time they were sent.
/// </summary>
private object Answer(IResponse response, bool shouldSerialize)
{
if (response is Response stamped && stamped.Timestamp == 0)
stamped.Timestamp = GetTimestamp();
return Serializer.SerializeResponse(response, shouldSerialize);
}

private object ErrorAnswer(Request request, Status status, string message, bool shouldSerialize)
{
return Answer(ErrorResponse(request, status, message), shouldSerialize);
}

private static Response ErrorResponse(Request request, Status status, string message)
{
Response response = (request ?? new Request()).StatusResponse(status);
response.Error = new Error("", message, status);
return response;
}

/// <summary>
/// For a request the serializer refused (e.g. a session that is no Guid): what Sequence and Url can
/// still be read, so the error answer echoes them.
/// </summary>
private static Request ReadEnvelope(object serializedRequest)
{
try
{
var json = Newtonsoft.Json.Linq.JObject.Parse((string)serializedRequest);
return new Request(json.GetValue("sequence", StringComparison.OrdinalIgnoreCase)?.ToString(), json.GetValue("url", StringComparison.OrdinalIgnoreCase)?.ToString());
}
catch (Exception)
{
return new Request();
}
}

/// <summary>
/// A fresh handler is created for each call and given the context before the link is passed to it.
/// </summary>
public void ExecuteExternalLink(string lastUrlReceived, StaticRouteContext context, bool receivedFromArg)
{
RouteHandler routeHandler = (RouteHandler)Activator.CreateInstance(typeof(ApplicationHandler));
routeHandler.Contextualize(context);
((ApplicationHandler)routeHandler).ReportExternalLink(lastUrlReceived, receivedFromArg);
}

/// <summary>
/// Built from a blank Request, so Sequence and Url are null and only the JS_INITIALIZATION status
/// is set.
/// </summary>
public IResponse FatalErrorResponse()
{
Request request = new Request();
return request.StatusResponse(Status.JS_INITIALIZATION);
}

/// <summary>
/// Convert.ToInt64 rounds the elapsed milliseconds to the nearest whole number, so 1500.6 ms gives
/// 1501. Both ends of the interval are read in local time.
/// </summary>
public static long GetTimestamp()
{
DateTime jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
return Convert.ToInt64((DateTime.Now - jan1st1970).TotalMilliseconds);
}

/// <summary>
/// The third underscore-separated part must parse as the book GUID and the fourth as the integer
/// resource id. Otherwise mimeType stays empty and fileBytes stays an empty array.
/// </summary>
public void ExecuteResourceRequest(string resourceUrl, out string mimeType, out byte[] fileBytes)
{
var split = resourceUrl.Split('_');
mimeType = string.Empty;
fileBytes = new byte[0];


if (Guid.TryParse(split[2], out Guid bookGuid) && int.TryParse(split[3], out int resId))
{
ResourcePresenter resService = new ResourcePresenter(ReaderApplication.Current.BookPool.AssertGetBookInPool(bookGuid));
IResource resource = resService.GetResource(resId);
IResourceMeta metaResource = resService.GetMetaResource(resId);
// Bytes are returned for every resource type; only the media type depends on the type.
fileBytes = resource.Value;
switch (metaResource.Type)
{
case ResourceType.SVG:
mimeType = "image/svg+xml";
break;
case ResourceType.JPG:
mimeType = "image/jpeg";
break;
case ResourceType.PNG:
// Uses the enum member name as written, so PNG yields image/PNG (media types ignore case). MP4
// follows the same pattern with video.
mimeType = $"image/{metaResource.Type}";
break;
case ResourceType.MP3:
mimeType = "audio/mpeg";
break;
case ResourceType.MP4:
mimeType = $"video/{metaResource.Type}";
break;
// Font and model types take their media type from the mapping keyed by file extension.
case ResourceType.WOFF:
mimeType = WebMimeTypes.WebMappings[".woff"];
break;
case ResourceType.WOFF2:
mimeType = WebMimeTypes.WebMappings[".woff2"];
break;
case ResourceType.EOT:
mimeType = WebMimeTypes.WebMappings[".eot"];
break;
case ResourceType.TTF:
mimeType = WebMimeTypes.WebMappings[".ttf"];
break;
case ResourceType.GLB:
mimeType = WebMimeTypes.WebMappings[".glb"];
break;
// Any other type leaves mimeType empty while fileBytes still holds the data.
default:
break;
}
}
}
}
}
