/*
 * Holds one routing entry: the handler type, the method to invoke, the request type it takes and
 * the lowest authorization level allowed; all values are fixed at construction.
 */
using RALROZA.Utility.Enums;
using System;
using System.Reflection;

namespace RALROZA.Controllers.Routing {
	class Route {
		public Type Handler { get; private set; }
		public MethodInfo Action { get; private set; }
		public Type RequestType { get; private set; }
		public AuthorizationLevel MinimumAuthorization { get; }

		public Route(Type handler, MethodInfo action, Type requestType, AuthorizationLevel minimumAuth) {
			Handler = handler;
			Action = action;
			RequestType = requestType;
			MinimumAuthorization = minimumAuth;
		}
	}
}
