/*
 * Extends ObdevexMessage with one settable HistoryType value named Scope, adding no behavior.
 */
namespace RALROZA.Controllers.DTO.Action;

using RALROZA.Common;

public class ActionMessage : ObdevexMessage
{
    public HistoryType Scope
    {
        get;
        set;
    }
}
