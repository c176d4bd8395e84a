using RALROZA.Utility.Enums;

namespace RALROZA.Interfaces
{
    /// <summary>
    /// One reply to the front end: Sequence and Url echo the request; Status, Error, Data and the
    /// server Timestamp are set by whoever builds the reply.
    /// </summary>
    public interface IResponse
    {
        string Url { get; }

        string Sequence { get; }

        long Timestamp { get; set; }

        Status Status { get; set; }

        IError Error { get; set; }

        object Data { get; set; }
    }
}
