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
using Common.Support;
using Common.Support.JSBridge;
using RALROZA.Common;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Utilities;
using RALROZA.Controllers.ViewHandlers;
using RALROZA.Interfaces;
using RALROZA.Interfaces.BackgroundWorkers;
using RALROZA.Interfaces.Logging;
using RALROZA.Localization;
using RALROZA.Model.Interfaces;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Model.Interfaces.Utilities;
using RALROZA.Presenters.Default;
using RALROZA.Utility;
using RALROZA.Utility.BackgroundWorkers;
using RALROZA.Utility.Constants;
using RALROZA.Utility.Enums;
using RALROZA.Utility.Extensions;
using RALROZA.Utility.Logger;
using RALROZA.Utility.Sys;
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
return librarySession.User != null;
case AuthorizationLevel.AUTHENTICATED:
return librarySession.User != null && !librarySession.User.IsAnonymous;
case AuthorizationLevel.OWNER:
return librarySession.User != null && ReaderApplication.Current.GetIsContentManipulationAllowed(librarySession.User);
}
throw new ArgumentOutOfRangeException();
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
case ResourceType.PNG:
case ResourceType.JPG:
// Uses the enum member name as written, so PNG yields image/PNG. MP3 and MP4 follow the same
// pattern with audio and video.
mimeType = $"image/{metaResource.Type}";
break;
case ResourceType.MP3:
mimeType = $"audio/{metaResource.Type}";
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
