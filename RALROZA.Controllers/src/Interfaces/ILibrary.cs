namespace RALROZA.Controllers.Interfaces
{
    using RALROZA.Common;

    using System;

    public interface ILibrary
    {
        string LibraryKey { get; }

        AuthProviderType AuthenticationProvider { get; }

        AuthMethodType AuthenticationMethod { get; }

        bool IsIAPEnabled { get; }

        /// <summary>
        /// Default publisher id to use when importing titles if there are no titles
        /// on the library yet
        /// </summary>
        Guid DefaultPublisher { get; }
    }
}
