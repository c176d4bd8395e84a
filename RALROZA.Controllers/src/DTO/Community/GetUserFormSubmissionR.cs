/*
 * Wraps one IUserFormSubmissionViewModel under the property name UserForm, null until set.
 */
namespace RALROZA.Controllers.DTO.Community;

using RALROZA.Model.Interfaces.Community;

public class GetUserFormSubmissionR
{
    public IUserFormSubmissionViewModel UserForm
    {
        get;
        set;
    }
}
