/*
 * Holds per-application state: the device id, loaded settings, a held external link, and the
 * app-wide map of logged-in library sessions. The constructor takes that map from
 * ReaderApplication.Current, so Current must be set before any instance is built. Sessions created
 * or removed here are therefore also seen by the socket-pruning task that ReaderApplication runs.
 * Settings load once through SetSettings, and SaveSettings relies on them being loaded.
 */
using System;
using System.Text.Json.Serialization;
using RALROZA.Controllers.Routing;
using RALROZA.Interfaces;
using RALROZA.Model;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.sqlitenet.Configuration;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace RALROZA.Controllers
{
    public class ApplicationSession
    {
        public Guid DeviceId { get; set; }
        public AppSettings AppSettings { get; set; }
        public string HeldExternalLinkFromArg { get; set; }
        /// <summary>
        /// Not serialized to JSON; this is the same dictionary object as
        /// ReaderApplication.Current.LoggedInSessions, not a copy.
        /// </summary>
        [JsonIgnore]
        public ConcurrentDictionary<Guid, LibrarySession> LoggedInSessions;

        public ApplicationSession()
        {
            this.LoggedInSessions = ReaderApplication.Current.LoggedInSessions;
        }

        public void SetSettings(Guid deviceId)
        {
            // Settings load only once, so a later call with a different deviceId keeps the first
            // result.
            if (this.AppSettings != null)
                return;

            // The `as` cast gives null if the configuration returns another type, and the next
            // call then tries again.
            this.AppSettings = ReaderApplication.Current.CommonFactory.CreateConfiguration(null).GetSettings(deviceId,
                ReaderApplication.Current.Platform) as AppSettings;
        }

        public LibrarySession GetLibrarySession(Guid sessionId)
        {
            if (LoggedInSessions.TryGetValue(sessionId, out LibrarySession session))
                return session;

            return null;
        }

        public Guid CreateLibrarySession(IUser syncServerUser)
        {
            // Each session gets a fresh random id, so the TryAdd below is not expected to find the
            // key already present.
            Guid sessionId = Guid.NewGuid();

            var session = new LibrarySession();
            session.SetUser(syncServerUser);
            LoggedInSessions.TryAdd(sessionId, session);
            return sessionId;
        }

        public void SetDevice()
        {
            this.DeviceId = ReaderApplication.Current.CommonFactory.CreateConfiguration(null).GetDevice().DeviceGuid;
        }

        public void TerminateLibrarySession(Guid sessionId)
        {
            LibrarySession session;
            if ((session = GetLibrarySession(sessionId)) != null)
            {
                // The user's books leave the pool before the user is cleared, because the
                // configuration is built from session.User.
                ReaderApplication.Current.BookPool.RemoveUserBooks(ReaderApplication.Current.CommonFactory.CreateConfiguration(session.User));
                session.SetUser(null);
                LoggedInSessions.Remove(sessionId, out LibrarySession _);
            }
        }

        public void SaveSettings(AppSettings newSettings)
        {
            // SetSettings must have run first. Copying the id, device, version and build lets the
            // save overwrite the existing record with the new values.
            newSettings.Id = this.AppSettings.Id;
            newSettings.DeviceId = this.AppSettings.DeviceId;
            newSettings.Version = this.AppSettings.Version;
            newSettings.Build = this.AppSettings.Build;

            ReaderApplication.Current.CommonFactory.CreateConfiguration(null).SaveSettings(newSettings);
            this.AppSettings = newSettings;
        }
    }
}
