/*
 * Requests a title's splash page images over the protobuf channel, logging how long the call took
 * and its status. It also merges downloaded row chunks into content storage. Each chunk sits in a
 * file named after the final path plus a GUID, and every file is inserted and then deleted in
 * turn.
 */
using ProtoBuf;
using System.Collections.Concurrent;
using System.Diagnostics;

using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.ComPipeline;
using RALROZA.Model.Interfaces.Configuration;

namespace RALROZA.Presenters.Default
{
    /// <summary>
    /// handles the sync requests and prepare the rows, that need to be synced
    /// </summary>
    public partial class SyncManager : ISyncManager
    {
        #region Public Methods
        public IRequestSplashResponse? SplashRequest(Guid titleRef)
        {
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                StatCode statCode = default;
                UserSessionStatusValues statusCode = default;
                // The cast throws if the channel is not a ProtoCommunicationChannel; the catch
                // below then turns that into a null result.
                var response = ((ProtoCommunicationChannel)channel).SplashRequest(channel.ProtocolId, Session, titleRef, out statCode, out statusCode);

                sw.Stop();
                Service.Log.InfoFormat("Splash request for titleRef {0} took {1} ms", titleRef, sw.ElapsedMilliseconds);

                // A null response is logged with status 0.
                LogResponse("SplashRequest", (RALROZA.Common.StatusCode)(response is not null ? (int)response.Status : 0));

                if(response is not null && response.Status == StatusCode.SUCCESS)
                {
                    // The image lengths are read only on success, so the byte arrays are not
                    // touched for failed responses.
                    Service.Log.Info(@"The request for splash pages for title ref " + titleRef.ToString() + " was successful. The returned byte length for the images was the following... Landscape: " + response.SplashpageLandscape.Length.ToString() + " Portrait: " + response.SplashpagePortrait.Length.ToString());
                }

                return response;

            }
            catch (Exception exc)
            {
                logger.Error("SplashRequest", exc);
                return null;
            }
        }
        #endregion

        #region Private Methods
        private void StitchInsertion(string finalPath, ConcurrentBag<Guid> used, IFileManager mngr, IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal>? progress, ISocket socket, IConfiguration config)
        {
            // The storage target is opened with the title ref and version ref looked up from the
            // download's VersionId. Disposing it ends all inserts for this download.
            using (IComPipeLine target = mngr.NewContentStorage(config.IsA(download.VersionId).Value, [config.TitleInfo[config.VersionInfo[download.VersionId].TitleId].TitleRef.ToString(), ((IVersionInfo)config.VersionInfo[download.VersionId]).VersionRef.ToString()]))
            {
                foreach (Guid x in used)
                {
                    using (MemoryStream ms = new MemoryStream(File.ReadAllBytes($"{finalPath}_{x}")))
                    {
                        RequRowsR obj = Serializer.Deserialize<RequRowsR>(ms);
                        target.SetRows(obj.TableIds, obj.Rows);
                    }
                    // A file is deleted only after its rows are set. If reading or SetRows throws,
                    // the file stays and the exception propagates.
                    File.Delete($"{finalPath}_{x}");
                }
            }
        }
        #endregion
    }
}
