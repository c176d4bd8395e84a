/*
 * Empty request and response types; the call passes no data either way.
 */
using RALROZA.Common;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.DTO
{
    public class SearchCancel
    {
    }

    public class SearchCancelR
    {
    }
    
}
