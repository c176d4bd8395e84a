using System;

namespace RALROZA.Utility.Exceptions
{
    /// <summary>
    /// Thrown when an external link cannot be read or built.
    /// </summary>
    public class MalformedExternalURLException : Exception
    {
        public MalformedExternalURLException(string message) : base(message)
        {
        }

        public MalformedExternalURLException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public MalformedExternalURLException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
