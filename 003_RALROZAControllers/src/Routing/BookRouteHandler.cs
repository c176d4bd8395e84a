namespace RALROZA.Controllers.Routing {
	public class BookRouteHandler : RouteHandler {
		protected RALROZA.Interfaces.IBookClass Book;
		const string BOOK_IDENTIFIER = "bookId";
	}
	public class OptionalBookRouteHandler : RouteHandler {
		protected RALROZA.Interfaces.IBookClass Book;
		const string BOOK_IDENTIFIER = "bookId";
	}
}
