/*
 * Marks a handler method with a route path and with the minimum authorization for web and thick
 * clients, both Anonymous unless given.
 */
using RALROZA.Utility.Enums;
using System;

namespace RALROZA.Controllers.Routing {
	/// <summary>
	/// AllowMultiple lets one method answer several routes, each with its own levels.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
	public class ViewRouteAttribute : Attribute {
		public string Route { get; set; }

		public AuthorizationLevel WebMinimumAuthorization { get; private set; }

		public AuthorizationLevel ThickClientMinimumAuthorization {
			get;
			private set;
		}

		public ViewRouteAttribute(string route, AuthorizationLevel webMinimumAuth = AuthorizationLevel.Anonymous, AuthorizationLevel thickMinimumAuth = AuthorizationLevel.Anonymous) {
			WebMinimumAuthorization = webMinimumAuth;
			ThickClientMinimumAuthorization = thickMinimumAuth;
			Route = route;
		}
	}
}
