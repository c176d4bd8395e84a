/*
 * Data objects for the reading history. ActionItem is one displayed history entry. The classes
 * after it are the payloads the front end sends to record a kind of action, or to ask for recent
 * entries of a given HistoryType.
 */
using RALROZA.Utility.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Common;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Interfaces.Views;

namespace RALROZA.Controllers.DTO
{
public class ActionItem : IHistoryItemDisplay
{
public int Index { get; set; }
public int Id { get; set; }
public int ObjectId { get; set; }
public string SupplementaryText { get; set; }
public string SecondaryText { get; set; }
public DateTime CreationDate { get; set; }
public HistoryType Type { get; set; }
public string RawData { get; set; }
public Boolean IsFirst { get; set; }
public Boolean IsLast { get; set; }
public string Outspots { get; set; }
public string Selector { get; set; }

/// <summary>
/// Sets empty defaults: zero ids, empty texts, DateTime.MinValue, the FINGER type, null Outspots
/// and Selector, and neither first nor last.
/// </summary>
public ActionItem() : this(0, 0, 0, "", "", DateTime.MinValue, HistoryType.FINGER, "", null, null, false, false) { }

/// <summary>
/// Copies every display field and adds the first and last flags, which the display does not carry,
/// so the caller must supply them.
/// </summary>
public ActionItem(IHistoryItemDisplay display, bool isFirst, bool isLast) : this(
display.Index,
display.Id,
display.ObjectId,
display.SupplementaryText,
display.SecondaryText,
display.CreationDate,
display.Type,
display.RawData,
display.Outspots,
display.Selector,
isFirst,
isLast) { }

public ActionItem(int index, int id, int objectId, string suppText, string secText, DateTime date, HistoryType type, string rawData, string outspots, string selector, bool isFirst, bool isLast)
{
this.Index = index;
this.Id = id;
this.ObjectId = objectId;
this.SupplementaryText = suppText;
this.SecondaryText = secText;
this.CreationDate = date;
this.Type = type;
this.RawData = rawData;
this.Outspots = outspots;
this.Selector = selector;
this.IsFirst = isFirst;
this.IsLast = isLast;
}

/// <summary>
/// Adds a HistoryType scope to ObdevexMessage.
/// </summary>
public class ActionObdevexMessage : ObdevexMessage
{
    public HistoryType Scope { get; set; }
}

/// <summary>
/// Asks for recent entries restricted to one HistoryType.
/// </summary>
public class ActionGetRecent
{
public HistoryType Scope { get; set; }
}

/// <summary>
/// The answer to ActionGetRecent.
/// </summary>
public class ActionGetRecentR
{
public IEnumerable<ActionItem> Actions { get; set; }
}
public class ActionAddAppClosure
{
/// Reads id of page/location of closure
public int HeadId { get; set; }

public int Percentage { get; set; }
}

/// <summary>
/// Used when the user navigates to an external website through our JS Bridge and an anchor tag
/// </summary>
public class ActionAddExternalWebsite
{
public string ExternalWebsiteUrl { get; set; }

public string PageTitle { get; set; }
}

/// <summary>
/// Selector is free text, not an enum, so any string the front end sends is accepted.
/// </summary>
public class ActionAddLinkNavigation
{
/// Reads id of page/location clicked
public int HeadId { get; set; }

/// Reads type of selector (internal link, footnote, endnote, note, etc)
public string Selector { get; set; }
}

/// <summary>
/// Used when the user navigation is driven by the index
/// </summary>
public class ActionAddNavigation
{
public int HeadId { get; set; }
}

/// <summary>
/// Used when the user clicks on the scrubber
/// </summary>
public class ActionAddScrubberNavigation
{
public int HeadId { get; set; }
}

/// <summary>
/// Used when the user navigates to a resource
/// </summary>
public class ActionAddResource
{
/// the resource ID that the user views
public int ResourceId { get; set; }

/// The parents of the resource (if any)
public string Outspots { get; set; }
}

/// <summary>
/// Used when the user navigates after a search
/// </summary>
public class ActionAddSearchPerformed
{
/// the search query
public string Query { get; set; }

/// the search filter
public string Filter { get; set; }
}

/// <summary>
/// Only the location of the chosen result is sent, not the query that produced it.
/// </summary>
public class ActionAddSearchResultNavigation
{
/// Reads the locationid/page number of the search result
public int HeadId { get; set; }
}
}
}
