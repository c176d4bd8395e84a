/*
 * Loads the book a request names, for handlers that work on one book. After the base setup, both
 * classes read the "bookId" extra and fetch that book from the application's book pool, using the
 * configuration of the session's user. The optional variant skips the lookup when there is no
 * user, and it leaves Book null if the lookup throws.
 */
namespace RALROZA.Controllers.Routing {
	public class BookRouteHandler : RouteHandler {
		protected RALROZA.Interfaces.IBookClass Book;
		const string BOOK_IDENTIFIER = "bookId";
		public override void Initialize(Interfaces.IRequest request) {
			base.Initialize(request);
			if(request.Extras.ContainsKey(BOOK_IDENTIFIER)) {
				// The extra must hold a boxed int. AuthorizedSession must be set whenever bookId
				// is present, because its User is read here; any failure propagates to the caller.
				Book = App.BookPool.AssertGetBookInPool((int)request.Extras[BOOK_IDENTIFIER], App.CommonFactory.CreateConfiguration(AuthorizedSession.User));
			}
		}
	}
	public class OptionalBookRouteHandler : RouteHandler {
		protected RALROZA.Interfaces.IBookClass Book;
		const string BOOK_IDENTIFIER = "bookId";
		public override void Initialize(Interfaces.IRequest request) {
			base.Initialize(request);
			if(request.Extras.ContainsKey(BOOK_IDENTIFIER) && AuthorizedSession?.User != null) {
				try {
					Book = App.BookPool.AssertGetBookInPool((int)request.Extras[BOOK_IDENTIFIER], App.CommonFactory.CreateConfiguration(AuthorizedSession.User));
				} catch(System.Exception) {
					Book = null;
				}
			}
		}
	}
}
