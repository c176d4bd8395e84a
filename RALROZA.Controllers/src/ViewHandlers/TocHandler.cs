/*
 * Serves the table of contents for the book the request names, through a TOCPresenter built from
 * that book during Initialize.
 */
using RALROZA.Controllers.DTO;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using static RALROZA.Interfaces.Service;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Presenters.Default;
using RALROZA.Presenters.Interfaces;
using RALROZA.Utility.Enums;
using System;

namespace RALROZA.Controllers.ViewHandlers {
	public class TocHandler : BookRouteHandler {
		private TOCPresenter Presenter;
		public override void Initialize(RALROZA.Controllers.Interfaces.IRequest request) {
			base.Initialize(request);
			Presenter = new TOCPresenter(Book);
		}

		[ViewRoute("tableOfContents/getInitial")]
		public Response GetInitial(Request<TocGetInitial> request) {
			var response = new TocGetInitialR();
			var data = request.Data;
			try {
				// Root nodes come from GetInitialTOC called with -1. Any failure is logged and
				// returned to the client as an error response instead of propagating.
				response.rootNodes = Presenter.GetInitialTOC(-1);
			} catch(Exception e) {
				Log.Error("Could not fetch table of contents");
				Log.Error(e);
				return request.ErrorResponse(e);
			}

			return request.Response(response);
		}
	}
}
