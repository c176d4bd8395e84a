/*
 * Handles the favourites routes for a book, mapping each route to a method that reads the typed
 * payload from the request. Most methods call a FavouritePresenter built for the current Book and
 * return either a response object or an error response. Initialize must run before any route that
 * uses the presenter, because it creates it. Failures are logged and turned into error responses
 * instead of being thrown to the caller.
 */
using System;
using System.Linq;
using RALROZA.Common;
using RALROZA.Controllers.DTO;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Routing;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Presenters.Default;
using RALROZA.Utility.Enums;
using static RALROZA.Interfaces.Service;

namespace RALROZA.Controllers.ViewHandlers;

public class FavouriteHandler : BookRouteHandler
{
    /// <summary>
    /// Stays null until Initialize runs, and every route except the string echo dereferences it.
    /// </summary>
    FavouritePresenter Presenter = null;
    public override void Initialize(IRequest request)
    {
        // The base call runs first so that Book is available when the presenter is built from it.
        base.Initialize(request);
        Presenter = new FavouritePresenter(Book);
    }

    /// <summary>
    /// Returns the request's string unchanged without using the presenter. The method shares the
    /// name Update with the next one and is told apart from it by its payload type.
    /// </summary>
    [ViewRoute("favourites/hello", AuthorizationLevel.None, AuthorizationLevel.None)]
    public Response Update(Request<string> request)
    {
        string str = request.Data;
        return request.Response(str);
    }

    [ViewRoute("favourites/update", AuthorizationLevel.Maintain, AuthorizationLevel.Maintain)]
    public Response Update(Request<FavouriteUpdate> request)
    {
        FavouriteUpdate rq = request.Data;
        FavouriteUpdateR rs = new FavouriteUpdateR();
        try
        {

            // A null result means no favourite has this ID. It is reported the same way as an
            // exception thrown during the lookup.
            RALROZA.Model.Interfaces.UserContent.IFavourite Favourite = Presenter.GetFavourite(rq.Id);
            if (Favourite == null)
            {
                var exc = new Exception("The favourite item could not be fetched. The ID may be invalid!");
                Log.Error(exc);
                return request.ErrorResponse(exc);
            }
            // A missing folder is stored as an empty string. The request's Title is written into
            // the favourite's Value.
            Favourite.Folder = rq.Folder ?? "";
            Favourite.Value = rq.Title;
            Presenter.UpdateFavourite(Favourite);
            // The response carries the same object that was just updated, with its new Folder and
            // Value.
            rs.Favourite = Favourite;
        }
        catch (Exception ex)
        {
            // Covers exceptions from both the lookup and the save, and appends the original
            // message to the logged error.
            var exc = new Exception("The favourite item could not be fetched. The ID may be invalid!  Exception: " + ex.Message);
            Log.Error(exc);
            return request.ErrorResponse(exc);
        }

        return request.Response(rs);
    }

    [ViewRoute("favourites/create", AuthorizationLevel.Maintain, AuthorizationLevel.Maintain)]
    public Response Create(Request<FavouriteCreate> request)
    {
        FavouriteCreate rq = request.Data;
        FavouriteCreateR rs = new FavouriteCreateR();


        try
        {

            // Creation needs a DocId that is among the book's documents, a positive YDocHeight and
            // a non-negative YOffset. For example, a height of 0 or an offset of -1 is rejected,
            // while an offset of 0 is accepted.
            if (!Book.MetaContent.EveryDoc.Contains(rq.DocId) || rq.YDocHeight <= 0 || rq.YOffset < 0)
            {
                var exc = new Exception("The favourite item could not created. The properties may be invalid!");
                Log.Error(exc);
                return request.ErrorResponse(exc);
            }
            // The presenter creates and returns the new favourite. A null folder is passed as an
            // empty string.
            rs.Favourite = Presenter.AddFavourite(rq.Title, rq.DocId, rq.YDocHeight, rq.YOffset, rq.Folder ?? "");
        }
        catch (Exception ex)
        {
            var exc = new Exception("The favourite item could not created. The properties may be invalid!  Exception: " + ex.Message);
            Log.Error(exc);
            return request.ErrorResponse(exc);
        }
        return request.Response(rs);
    }

    [ViewRoute("favourites/delete", AuthorizationLevel.Maintain, AuthorizationLevel.Maintain)]
    public Response Delete(Request<FavouriteDelete> request)
    {
        try
        {
            FavouriteDelete rq = request.Data;
            RALROZA.Model.Interfaces.UserContent.IFavourite Favourite = Presenter.GetFavourite(rq.Id);
            if (Favourite == null)
            {
                var exc = new Exception("The favourite item could not be fetched. The ID may be invalid!");
                Log.Error(exc);
                return request.ErrorResponse(exc);
            }
            // The favourite is looked up first, so an unknown ID gives an error response rather
            // than reaching DeleteFavourite.
            Presenter.DeleteFavourite(Favourite);

            FavouriteDeleteR rs = new FavouriteDeleteR();
            return request.Response(rs);
        }
        catch (Exception ex)
        {
            var exc = new Exception("The favourite item could not be fetched. The ID may be invalid!  Exception: " + ex.Message);
            Log.Error(exc);
            return request.ErrorResponse(exc);
        }
    }

    [ViewRoute("favourites/deleteManyFavourites", AuthorizationLevel.Maintain, AuthorizationLevel.Maintain)]
    public Response DeleteManyFavourites(Request<FavouriteDeleteMany> request)
    {
        FavouriteDeleteManyR rs = new FavouriteDeleteManyR();
        var rq = request.Data;
        try
        {
            // IDs are looked up and deleted one at a time. If the IDs are 1, 2 and 3 and ID 2 is
            // missing, ID 1 stays deleted, ID 3 is never processed, and an error is returned.
            foreach (var id in rq.FavouriteIDs)
            {
                var Favourite = Presenter.GetFavourite(id);
                if (Favourite == null)
                {
                    var exc = new Exception("The favourite item could not be fetched. The ID may be invalid!");
                    Log.Error(exc);
                    return request.ErrorResponse(exc);
                }
                Presenter.DeleteFavourite(Favourite);
            }
        }
        catch (Exception)
        {
            // Unlike in Update, the caught exception's message is not included in the logged
            // error.
            var exc = new Exception("The favourite item could not be fetched. The ID may be invalid!");
            Log.Error(exc);
            return request.ErrorResponse(exc);
        }
        
        return request.Response(rs);
    }

    [ViewRoute("favourites/getById", AuthorizationLevel.Maintain, AuthorizationLevel.Maintain)]
    public Response Get(Request<FavouriteGetById> request)
    {
        FavouriteGetById rq = request.Data;
        FavouriteGetByIdR rs = new FavouriteGetByIdR();
        try
        {
            RALROZA.Model.Interfaces.UserContent.IFavourite Favourite = Presenter.GetFavourite(rq.Id);
            if (Favourite == null)
            {
                var exc = new Exception("The favourite item could not be fetched. The ID may be invalid!");
                Log.Error(exc);
                return request.ErrorResponse(exc);
            }
            rs.Favourite = Favourite;
        }
        catch (Exception)
        {
            var exc = new Exception("The favourite item could not be fetched. The ID may be invalid!");
            Log.Error(exc);
            return request.ErrorResponse(exc);
        }
        
        return request.Response(rs);
    }

    [ViewRoute("favourites/getAll", AuthorizationLevel.None, AuthorizationLevel.None)]
    public Response GetAll(Request<FavouriteGetAll> request)
    {
        FavouriteGetAllR rs = new FavouriteGetAllR();
        var rq = request.Data;
        // Returns every favourite from the presenter's dictionary, listed in its enumeration
        // order. Unlike getById, this route asks for no authorization level.
        rs.Favourites = Presenter.GetFavourites().Values.ToList();
        return request.Response(rs);
    }
}
