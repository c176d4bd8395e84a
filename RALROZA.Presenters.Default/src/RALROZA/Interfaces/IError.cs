using RALROZA.Utility.Enums;

namespace RALROZA.Interfaces
{
    /// <summary>
    /// An error message, the name of the parameter it concerns and a status, carried by a response.
    /// </summary>
    public interface IError
    {
        string Parameter { get; set; }

        string Message { get; set; }

        Status Status { get; set; }
    }
}
