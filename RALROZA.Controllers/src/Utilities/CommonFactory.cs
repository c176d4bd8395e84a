/*
 * Builds configuration, sync and migration objects, and caches one configuration per user.
 * CreateConfiguration returns a cached entry keyed by the user's UID, or by Guid.Empty when there
 * is no user. On a miss it fetches the platform key once into ps, then builds and caches a new
 * configuration, using the retrying path for users. If building fails with a "file is not a
 * database" message, it deletes the configuration file and the Library and Downloads folders, then
 * builds again.
 */
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Interfaces;
using static RALROZA.Interfaces.Service;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Model.sqlitenet.Configuration;
using RALROZA.Model.sqlitenet.MetaUserContent;
using RALROZA.Presenters.Default;
using RALROZA.Utility.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace RALROZA.Controllers.Utilities {
	public class CommonFactory : Interfaces.ICommonFactory {

		public Interfaces.IPlatformFactory PlatformFactory { get; private set; }
		/// <summary>
		/// Concurrent map from user UID to configuration, with Guid.Empty standing for no user.
		/// </summary>
		private ConcurrentDictionary<Guid,Model.Interfaces.Configuration.IConfiguration> existingConfig;
		/// <summary>
		/// UTF-8 bytes of the platform key, decoded back to a string for each new configuration.
		/// </summary>
		private Byte[] ps;

		public CommonFactory(Interfaces.IPlatformFactory platformFactory) {
			PlatformFactory = platformFactory;
			existingConfig = new ConcurrentDictionary<Guid,Model.Interfaces.Configuration.IConfiguration>();
		}

		public Model.Interfaces.Configuration.IConfiguration CreateConfiguration(Model.Interfaces.Configuration.IUser user) {
			var appBranding = ReaderApplication.Current.AppBranding;
			try {
				// A UserUID that isn't a GUID makes Guid.Parse throw, and that exception reaches
				// the catch below and is rethrown.
				if(user != null && existingConfig.ContainsKey(Guid.Parse((user).UserUID))) {
					return existingConfig[Guid.Parse((user).UserUID)];
				} else if(user == null && existingConfig.ContainsKey(Guid.Empty)) {
					return existingConfig[Guid.Empty];
				}

				// An empty array counts as unset, so a platform that returns no key causes a new
				// fetch on every cache miss.
				if(ps == null || ps.Length == 0) {
					string key = PlatformFactory.CreateCK().GetPlatformString(ReaderApplication.Current.AppBranding.RootPath);
					// A blank key is tolerated only on the linuxconsole platform or the
					// consoleunhardened build; anywhere else it stops configuration creation.
					if(string.IsNullOrWhiteSpace(key) && ReaderApplication.Current.Platform != Utility.Enums.Platform.linuxconsole
						&& ReaderApplication.Current.BuildConfiguration != Common.SettingsTarget.consoleunhardened) {
						throw new Exception("Could not fetch key from SecureStorage. The keychain could not be reached.");
					}
					ps = Encoding.UTF8.GetBytes(key ?? string.Empty);
				}
					// The no-user configuration is added directly, without retries; if another
					// thread added an entry first, TryAdd leaves that entry in place.
					if(user == null) {
						
						existingConfig.TryAdd(Guid.Empty, new Configuration(
							Path.Combine(appBranding.RootPath, appBranding.ConfigurationName),
							Encoding.UTF8.GetString(ps),
							RALROZA.Interfaces.Service.Log,
							PlatformFactory.CreateFileManager(appBranding.RootPath),
							appBranding.DownloadsPath,
							null));
					} else {
						CreateConfigurationAndSave(user, appBranding);
					}
				// Unless construction threw, both branches have cached an entry under this key, so
				// the lookup returns whichever instance won any race.
				return existingConfig[Guid.Parse(user == null ? Guid.Empty.ToString() : (user).UserUID)];
			} catch(Exception e) {
				// Only this message triggers the reset; every other exception is rethrown
				// unchanged.
				if(e.Message.ToLower().Contains("file is not a database")) { //Recreate DB
					RALROZA.Interfaces.Service.Log.Fatal("COULD NOT CONNECT TO CONFIG. File is likely corrupted or not keyable. Must terminate and reset...");
					try {
						File.Delete(Path.Combine(appBranding.RootPath, appBranding.ConfigurationName));
					} catch(Exception delEx) {
						RALROZA.Interfaces.Service.Log.Error("Could not delete config DB.",delEx);
					}
					try {
						Directory.Delete(Path.Combine(appBranding.RootPath, "Library"), true);
					} catch(Exception delEx) {
						RALROZA.Interfaces.Service.Log.Error("Could not delete library folder.", delEx);
					}
					try {
						Directory.Delete(Path.Combine(appBranding.RootPath, "Downloads"), true);
					} catch(Exception delEx) {
						RALROZA.Interfaces.Service.Log.Error("Could not delete download folder.", delEx);
					}
					// The key is fetched again here without the console exemption, so a blank key
					// throws during recovery.
					if(ps == null || ps.Length == 0) {
						string key = PlatformFactory.CreateCK().GetPlatformString(ReaderApplication.Current.AppBranding.RootPath);
						if(string.IsNullOrWhiteSpace(key)) {
							throw new Exception("Could not fetch key from SecureStorage. The keychain could not be reached.");
						}
						ps = Encoding.UTF8.GetBytes(key);
					}
					// Recovery always goes through the retrying path, including for a null user,
					// whose entry is stored under Guid.Empty.
					CreateConfigurationAndSave(user, appBranding);
					return existingConfig[Guid.Parse(user == null ? Guid.Empty.ToString() : (user).UserUID)];
				} else {
					throw;
				}
			}
		}

		/// <summary>
		/// Builds a configuration for the user and caches it, retrying on failure. Each failed
		/// attempt sleeps one second, and the tenth failure logs and rethrows, so a persistent
		/// error surfaces after about nine seconds of waiting. The loop ends as soon as an entry
		/// exists for the key.
		/// </summary>
		private void CreateConfigurationAndSave(Model.Interfaces.Configuration.IUser user, global::Interfaces.Model.Configuration.IAppBrandingConfiguration appBranding) {
			int retries = 0;
			while(true) {
				try {
					if(existingConfig.ContainsKey(user == null ? Guid.Empty : Guid.Parse(user.UserUID))) {
						break;
					}
					var config = new Configuration(
								Path.Combine(appBranding.RootPath, appBranding.ConfigurationName),
								Encoding.UTF8.GetString(ps),
								RALROZA.Interfaces.Service.Log,
								PlatformFactory.CreateFileManager(appBranding.RootPath),
								appBranding.DownloadsPath,
								user);
					// Checked again after construction because another thread may have cached this
					// user in the meantime; in that case the newly built configuration is dropped.
					if(user != null && existingConfig.ContainsKey(Guid.Parse((user).UserUID))) {
						break;
					}
					existingConfig.TryAdd(Guid.Parse(user == null ? Guid.Empty.ToString() : (user).UserUID), config);
				} catch(Exception e) {
					retries++;
					if(retries >= 10) {
						RALROZA.Interfaces.Service.Log.Error("Failed to create Configuration: ", e);
						throw;
					} else {
						Thread.Sleep(1000);
					}
				}
			}
		}

		/// <summary>
		/// session defaults to Guid.Empty. The client name sent is the platform name and the app
		/// version, separated by a space.
		/// </summary>
		public ISyncManager CreateSyncManager(bool memoryOnlySaving, Guid session = new Guid()) {
			var appBranding = ReaderApplication.Current.AppBranding;
			return new SyncManager(new ProtoCommunicationChannel(appBranding.SiteUrl,RALROZA.Interfaces.Service.Log), $"{ReaderApplication.Current.Platform.ToString()} {appBranding.Version}", RALROZA.Interfaces.Service.Log, session, memoryOnlySaving);
		}
		public Presenters.Interfaces.IActiveMigration CreateActiveMigration(Model.Interfaces.Configuration.IConfiguration config, IBookClass oldBook, IBookClass newBook, HashSet<int> deletedHeadIds, HashSet<int> modifiedHeadIds, HashSet<int> insertedHeadIds, HashSet<Guid> oldIdentifiers, HashSet<Guid> newIdentifiers) {
			return new ActiveMigration(config, oldBook, newBook, deletedHeadIds, modifiedHeadIds, insertedHeadIds, oldIdentifiers, newIdentifiers);
		}

	}
}
