/*
 * Route context backed by one static ApplicationSession that every instance shares. The static
 * helpers walk all logged-in sessions. Shutdown cancels their access sockets and waits a second,
 * and SaveLocations reports LibraryClosed through each access socket's progress. RecordActivities
 * and ResumeActivities pass each user's cached configuration to the book pool. Commit does
 * nothing, so RouteHandler.Terminate commits nothing through this context.
 */
using RALROZA.Controllers.Requests;
using RALROZA.Utility.Enums;
using System;
using System.Linq;
using System.Threading;

namespace RALROZA.Controllers.Utilities {
	public class StaticRouteContext : Interfaces.IRouteContext {
		static public void Shutdown(bool savePosition = true) {
				foreach(var session in SessionInstance.LoggedInSessions) {
					foreach(var entry in session.Value.AccessSockets.Values) {
						entry.Item3.Cancel();
					}
				}
			Thread.Sleep(1000);
		}
		static public void SaveLocations() {
			foreach(var session in SessionInstance.LoggedInSessions) {
				// Keys are copied first so that entries removed during the loop don't break
				// enumeration. An entry that has vanished leaves the tuple null and is skipped,
				// and each failure is logged without stopping the rest.
				foreach(var access in session.Value.AccessSockets.Keys.ToArray()) {
					try {
						session.Value.AccessSockets.TryGetValue(access, out var accessToSaveTuple);
						accessToSaveTuple?.Item1?.GetProgress().Report(RALROZA.Utility.Enums.AccessResult.LibraryClosed);
					} catch(Exception e) {
						RALROZA.Interfaces.Service.Log.Error("Could not save location on app closure...", e);
					}
				}
			}
		}
		static public void RecordActivities() {
			foreach(var session in SessionInstance.LoggedInSessions) {
				ReaderApplication.Current.BookPool.RecordActivities(ReaderApplication.Current.CommonFactory.CreateConfiguration(session.Value.User));
			}
		}
		static public void ResumeActivities() {
			foreach(var session in SessionInstance.LoggedInSessions) {
				ReaderApplication.Current.BookPool.ResumeActivities(ReaderApplication.Current.CommonFactory.CreateConfiguration(session.Value.User));
			}
		}
		/// <summary>
		/// Each construction reruns device and settings setup on the shared session; SetDevice runs
		/// first, so DeviceId is read after it.
		/// </summary>
		public  StaticRouteContext() {
			Session.SetDevice();
			Session.SetSettings(Session.DeviceId);
		}
		public ApplicationSession Session {
			get {
				return SessionInstance;
			}
		}

		static private ApplicationSession SessionInstance = new ApplicationSession();
		
		public void Commit() {
		}
	}
}
