/*
 * Carries an error message, the name of the parameter it concerns and a status for a response.
 */
using Newtonsoft.Json;
using RALROZA.Interfaces;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.Requests
{
    public class Error : IError
    {
        public string Parameter { get; set; }
        public string Message { get; set; }
        public Status Status { get; set; }


        public Error() : this(null) { }
        public Error(string message) : this(null, message) { }
        /// <summary>
        /// Without a status the error takes Status.ERROR. The parameterless form leaves both texts
        /// null.
        /// </summary>
        public Error(string parameter, string message) : this(parameter, message, Status.ERROR) { }
        public Error(string parameter, string message, Status status)
        {
            this.Parameter = parameter;
            this.Message = message;
            this.Status = status;
        }
    }
}
