using System;

namespace RALROZA.Utility.Exceptions
{
    /// <summary>
    /// Thrown when a version id names no version the user has.
    /// </summary>
    public class InvalidVersionIdException : Exception
    {
        public InvalidVersionIdException() : base("The version id is not valid.")
        {
        }
    }
}
