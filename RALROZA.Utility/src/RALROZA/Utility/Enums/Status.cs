namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Status of a reply to the front end (HTTP-like codes where the name is one).
    /// The code spells some values twice: Success is OK, Error is ERROR, Failure is FAIL.
    /// </summary>
    public enum Status
    {
        OK = 200,
        Success = OK,
        WAIT = 202,
        BadRequest = 400,
        NotAuthorized = 401,
        NoAccess = 403,
        NotFound = 404,
        InvalidOperation = 405,
        DataInvalid = 422,
        InsufficientParams = 428,
        INTERNAL_SERVER_ERROR = 500,
        NoConnection = 503,
        ERROR = 520,
        Error = ERROR,
        FAIL = 521,
        Failure = FAIL,
        NetworkError = 522,
        RequestSSAccess = 523,
        BookAlreadyInLibrary = 524,
        JS_INITIALIZATION = 525
    }
}
