/*
 * Keeps an in-memory map from integer keys to JSON objects, loaded from a JSON file when that file
 * exists. A background task rewrites the whole map to that file about once a second until Dispose
 * cancels the token it checks.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RALROZA.Presenters.Default
{
    public class Tracker : IDisposable
    {
        public ConcurrentDictionary<int, JObject> KeyValuePairs { get => keyValuePairs; set => keyValuePairs = value; }
        private ConcurrentDictionary<int, JObject> keyValuePairs = new ();
        private bool disposedValue;
        private Task task;
        private CancellationToken cancellationToken;
        private CancellationTokenSource cancellationTokenSource;

        public Tracker(string finalPath, TrackerMode mode)
        {
            this.cancellationTokenSource = new CancellationTokenSource();
            this.cancellationToken = cancellationTokenSource.Token;

            // The enum's name is appended, so a finalPath of tracker_ with PartOne gives
            // tracker_PartOne.json.
            string jsonFile = finalPath + mode + ".json";
            if (File.Exists(jsonFile))
            {
                keyValuePairs = JsonConvert.DeserializeObject<ConcurrentDictionary<int, JObject>>(File.ReadAllText(jsonFile));
            }
            else
            {
                keyValuePairs = new ConcurrentDictionary<int, JObject>();
            }

            task = Task.Factory.StartNew(() =>
            {
                // The field is read on each pass, so a map assigned through KeyValuePairs is what
                // the next write saves.
                while (!cancellationToken.IsCancellationRequested)
                {
                    string newJson = JsonConvert.SerializeObject(keyValuePairs, Formatting.Indented);
                    File.WriteAllText(jsonFile, newJson);
                    Thread.Sleep(1000);
                }
            }, cancellationToken);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Cancel only signals. A running loop exits at its next check, up to a second
                    // later, and a write under way still completes.
                    this.cancellationTokenSource.Cancel();

                    // The task reads as canceled only when the token fired before it started; a
                    // loop that exits by itself ends as completed.
                    if (task.IsCanceled)
                    {
                        task.Dispose();
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
