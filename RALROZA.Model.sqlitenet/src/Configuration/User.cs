using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility;
using SQLite;

namespace RALROZA.Model.sqlitenet.Configuration
{
    /// <summary>
    /// Contains the user account informaiton, effectively a Utility.PairedString with ID and Value fields,
    /// with its UserUID field serving as the value based linking to UserValue
    /// </summary>
    public class User : PairedString, IUser, IUserData
    {
        /// <summary>
        /// an empty default constructor for passing around a uniform variable... 
        /// </summary>
        public User() : this(0, null, null, null, null, false, true, false, null, null, false) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">the User id</param>
        /// <param name="value">the Username</param>
        /// <param name="userRef">the unique user id</param>
        /// <param name="sessionRef">the unique id for the current session</param>
        /// <param name="aSaltedPassword">the armour salted password</param>
        /// <param name="rememberMe">whether the password should be stored in the db</param>
        /// <param name="isAnonymous">whether the user has a username/password</param>
        /// <param name="isAutomaticUpdatesEnabled">whether updates should be autonomously downloaded</param>
        /// <param name="lastOpenedVersions">history of always-available from the server titles which are cached</param>
        public User(int id, string value, string userRef, string sessionRef, string aSaltedPassword, bool rememberMe, bool isAnonymous, bool isAutomaticUpdatesEnabled, string lastOpenedVersions, string libraryKey, bool isSso)
            : base(id, value)
        {
            this.UserUID = userRef;
            this.SessionUID = sessionRef;
            this.ASaltedPassword = aSaltedPassword;
            this.RememberMe = rememberMe;
            this.IsAnonymous = isAnonymous;
            this.IsAutomaticUpdatesEnabled = isAutomaticUpdatesEnabled;
            this.lastOpenedVersions = lastOpenedVersions;            
            this.LibraryKey = libraryKey;
            this.LogsInWithSso = isSso;
            this.LastOpenedVersions = lastOpenedVersions;
        }

        /// <summary>
        /// inherited but overriden to be primary and auto incremented
        /// </summary>
        [Preserve]
        [PrimaryKey]
        [AutoIncrement]
        public override int Id { get; set; }
        /// <summary>
        /// inherited overriden to be the username
        /// </summary>
        [Preserve]
        public override string Value { get; set; }

        /// <summary>
        /// the guid, for value association to other tables
        /// </summary>
        [Preserve]
        public string UserUID { get; set; }
        /// <summary>
        /// The id for the session, can be used for kicking out of sessions
        /// </summary>
        [Preserve]
        public string SessionUID { get; set; }
        /// <summary>
        /// Armoured salt password
        /// </summary>
        [Preserve]
        public string ASaltedPassword { get; set; }

        /// <summary>
        /// Whether the password should be stored in teh db, with anonymous users it does not matter
        /// </summary>
        [Ignore] //i.e. remember me is irrelevant considering it is a property of session state which is
                 //nothing to do with the server service and is stored locally
        public bool RememberMe { get; set; }

        /// <summary>
        /// Whether the user has a username/password
        /// </summary>
        [Preserve]
        public bool IsAnonymous { get; set; }

        /// <summary>
        /// Whether the local version should be autonomously updated
        /// </summary>
        [Preserve]
        public bool IsAutomaticUpdatesEnabled { get; set; }

        string lastOpenedVersions;
        /// <summary>
        /// want to store in the db but avoid Lazy querying
        /// </summary>
        [Preserve]
        public string LastOpenedVersions
        {
            get { return lastOpenedVersions; }
            set
            {
                lastOpenedVersions = value;
                if (!string.IsNullOrEmpty(lastOpenedVersions))
                    LastOpenedVersionIDs = new HashSet<int>(lastOpenedVersions.Split(',').Select(x => int.Parse(x)));
                else LastOpenedVersionIDs = new HashSet<int>(); ;
            }
        }

        [Preserve]
        public string LibraryKey { get; set; }

        [Preserve]
        public bool LogsInWithSso { get; set; }

        [Ignore]
        public HashSet<int> LastOpenedVersionIDs { get; set; }
    }
}
