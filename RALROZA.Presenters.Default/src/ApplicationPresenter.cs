/*
 * Syncs library configurations between the local configuration store and the server through the
 * sync manager, and keeps library ordering. AddOrUpdateLibraryConfiguration reads the local
 * config, asks the server for changes since its LastModified and stores any config,
 * internationalizations and about infos that come back. It then reloads the config from the store
 * and attaches each internationalization, with its about infos, to it. Deleting a configuration
 * removes the config, its internationalizations and their about infos.
 */
using Common.Communication;
using RALROZA.Communication;
using RALROZA.Model;
using RALROZA.Model.Interfaces.Configuration;
using System;
using System.Linq;

namespace RALROZA.Presenters.Default
{
    /// <summary>
    /// Provides logic to configure the application (languages, legal documents, etc...)
    /// </summary>
    public class ApplicationPresenter
    {
        private IConfiguration Configuration;
        private ISyncManager SyncManager;

        public ApplicationPresenter(IConfiguration config, ISyncManager syncManager)
        {
            this.Configuration = config;
            this.SyncManager = syncManager;
        }

        public void AddOrUpdateLibraryConfiguration(string dataBrandKey, out ILibraryConfig config)
        {
            config = Configuration.GetLibraryConfig(dataBrandKey);
            // With no local config the request is made with DateTime.MinValue, the earliest
            // possible date.
            IGetLibraryConfigResponse serverResponse = SyncManager.GetLibraryConfig(dataBrandKey,
                                                                                config?.LastModified
                                                                                    ?? DateTime.MinValue);
            // A null response or null config leaves local data untouched, but the reload below
            // still runs.
            if (serverResponse != null && serverResponse.LibraryConfig != null)
            {
                Configuration.InsertOrUpdateLibraryConfig(serverResponse.LibraryConfig);
                Configuration.InsertOrUpdateLibraryInternationalizations(serverResponse.LibraryConfig.TableId,
                                                                         serverResponse.LibraryConfigInternationalizations);
                // The same about-info list is stored under each internationalization's TableId.
                foreach (var lcInt in serverResponse.LibraryConfigInternationalizations)
                {
                    Configuration.InsertOrUpdateAboutInfos(lcInt.TableId, serverResponse.AboutInfos);
                }
            }
            // The config is reloaded so the out value shows what was just stored. The casts below
            // expect the store to return the Comm types.
            config = Configuration.GetLibraryConfig(dataBrandKey);
            var lcis = Configuration.GetLibraryInternationalizations(config.TableId).ToList();
            foreach (var lci in lcis.Cast<LibraryInternationalizationComm>()) {
                lci.AboutInfos = Configuration.GetAboutInfos(lci.TableId).ToList();
            }
            ((LibraryConfigComm) config).LibraryInternationalizations = lcis;
        }

        public void UpdateLibraryOrderingOnLibraryAdd()
        {
            // Renumbers every library from 1 in the order the store returns them and writes each
            // back. For example, three libraries get positions 1, 2 and 3.
            var libs = Configuration.GetAllLibraryConfigs().ToList();

            for (var pos = 0; pos < libs.Count(); pos++)
            {
                libs[pos].Position = pos + 1;
                Configuration.InsertOrUpdateLibraryConfig(libs[pos]);
            }
        }

        public void UpdateLibraryPosition(string key1, string key2, int pos1, int pos2)
        {
            Configuration.UpdateLibraryPosition(key1, key2, pos1, pos2);
        }

        public void DeleteLibraryConfiguration(string dataBrandKey)
        {
            var lc = Configuration.GetLibraryConfig(dataBrandKey);
            if (lc != null) {
                // Internationalizations are read before anything is deleted so their TableIds are
                // still known when their about infos are deleted.
                var lcis = Configuration.GetLibraryInternationalizations(lc.TableId).ToList();
                Configuration.DeleteLibraryConfig(dataBrandKey);
                Configuration.DeleteLibraryInternationalizations(lc.TableId);
                foreach (var lci in lcis.Cast<LibraryInternationalizationComm>()) {
                    Configuration.DeleteAboutInfos(lci.TableId);
                }
            }
        }
    }
}
