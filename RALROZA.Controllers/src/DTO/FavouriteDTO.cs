/*
 * Request and reply pairs for favourites, each a saved position in a document with a title and a
 * folder. Each reply class ends in R.
 */
using RALROZA.Model.Interfaces.UserContent;
using System;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO
{
/// <summary>
/// The position is a document id with a vertical offset, sent alongside the document's height.
/// </summary>
public class FavouriteCreate
{
public String Title { get; set; }
public Int32 DocId { get; set; }
public Int32 YDocHeight { get; set; }
public Int32 YOffset { get; set; }
public String Folder { get; set; }
}

public class FavouriteCreateR
{
public IFavourite Favourite { get; set; }
}

public class FavouriteDelete
{
public Int32 Id { get; set; }
}

public class FavouriteDeleteR { }

public class FavouriteDeleteMany
{
public List<int> FavouriteIDs { get; set; }
}

public class FavouriteDeleteManyR { }

public class FavouriteGetAll { }

public class FavouriteGetAllR
{
public List<IFavourite> Favourites { get; set; }
}

public class FavouriteGetById
{
public Int32 Id { get; set; }
}

public class FavouriteGetByIdR
{
public IFavourite Favourite { get; set; }
}

public class FavouriteGetFolderSuggestions
{
public string SearchValue { get; set; }
}

/// <summary>
/// An update carries only Title and Folder, not the position.
/// </summary>
public class FavouriteUpdate
{
public Int32 Id { get; set; }
public String Title { get; set; }
public String Folder { get; set; }
}

public class FavouriteUpdateR
{
public IFavourite Favourite { get; set; }
}
}
