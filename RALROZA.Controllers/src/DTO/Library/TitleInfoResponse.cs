/*
 * Wraps one ITitleInfoLocal value, TitleInfo, which is null until assigned.
 */
using RALROZA.Model.Interfaces.Configuration;

namespace RALROZA.Controllers.DTO.Library;

public class TitleInfoResponse
{
    public ITitleInfoLocal TitleInfo
    {
        get;
        set;
    }
}
