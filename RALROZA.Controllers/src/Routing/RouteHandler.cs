/*
 * Base for route handlers, giving each one the application, the route context and the sessions.
 * Contextualize must run before Initialize, which reads App and AppSession, and Terminate commits
 * the context. Initialize picks the installed brand whose BrandKey matches the "brandKey" extra.
 * It then resolves the library session for the request's session id and hands it that brand, which
 * may be null.
 */
using System;
using System.Linq;

namespace RALROZA.Controllers.Routing {
	public abstract class RouteHandler {
		protected ApplicationSession AppSession;
		protected LibrarySession AuthorizedSession;
		protected Model.LibraryConfigComm ActiveBrand;
		private const string BRAND_KEY = "brandKey";
		protected Interfaces.IRouteContext Context { get; set; }
		protected ReaderApplication App {
			get;
			private set;
		}
		public void Contextualize(Interfaces.IRouteContext context) {
			App = ReaderApplication.Current;
			Context = context;
			AppSession = Context.Session;
		}
		public virtual void Initialize(Interfaces.IRequest request) {
			if(request.Extras.ContainsKey(BRAND_KEY)) {
				ActiveBrand = App.InstalledLibraryConfigurations?.FirstOrDefault(m => m.BrandKey == (string)request.Extras[BRAND_KEY]);
			}
			// Guid.Empty means no session and leaves AuthorizedSession null; a null lookup result
			// skips SetConfig.
			if(request.Session != Guid.Empty) {
				AuthorizedSession = AppSession.GetLibrarySession(request.Session);
				AuthorizedSession?.SetConfig(ActiveBrand);
			}
		}
		public virtual void Terminate() {
			Context.Commit();
		}
	}
}
