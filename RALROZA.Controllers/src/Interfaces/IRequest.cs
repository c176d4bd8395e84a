/*
 * Describes a cloneable request that has a read-only Url and Sequence, a settable Timestamp and
 * session Guid, and a settable dictionary of extra JToken values keyed by name.
 */
namespace RALROZA.Controllers.Interfaces;

using System.Collections.Generic;

using Newtonsoft.Json.Linq;

public interface IRequest : System.ICloneable
{
    Dictionary<string, JToken> Extras
    {
        get;
        set;
    }

    string Url
    {
        get;
    }

    string Sequence
    {
        get;
    }

    long Timestamp
    {
        get;
        set;
    }

    System.Guid Session
    {
        get;
        set;
    }
}
