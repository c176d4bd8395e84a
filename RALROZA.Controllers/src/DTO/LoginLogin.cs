/*
 * Login request sends credentials, a remember-me flag, a library key, a width and height, an
 * anonymous flag and a token; the response returns a LoginResult, a session Guid, username and
 * library key, two permission flags, a store socket id, the token used and the user's permissions.
 */
using Common.Communication;
using RALROZA.Utility.Enums;
using System;
using System.Collections.Generic;

namespace RALROZA.Controllers.DTO
{
    public class LoginLogin
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public bool RememberMe { get; set; }

        public string LibraryKey { get; set; }

        /// <summary>
        /// Width and Height are plain ints; no unit or range is enforced here.
        /// </summary>
        public int Width { get; set; }

        public int Height { get; set; }

        public bool IsAnonymous { get; set; }

        public string Token { get; set; }
    }

    public class LoginLoginR
    {
        public LoginResult Result { get; set; }

        public Guid Session { get; set; }

        public string Username { get; set; }

        public string LibraryKey { get; set; }

        public bool IsContentManipulationAllowed { get; set; }

        public bool IsLibraryDragAllowed { get; set; }

        public string StoreSocketId { get; set; }

        public string UsedToken { get; set; }

        public IEnumerable<IPermission> UserPermissions { get; set; }

        /// <summary>
        /// Typed as object, so any value fits and readers must cast it themselves.
        /// </summary>
        public object HttpResponse { get; set; }
    }
}
