/*
 * Reports through one bool, Exists, which is false until it is set.
 */
namespace RALROZA.Controllers.DTO.Content;


using RALROZA.Model;
using RALROZA.Model.Interfaces.Content;

public class HeadExistsR
{
    public bool Exists
    {
        get;
        set;
    }
}
