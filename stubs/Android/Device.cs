// Stand-in for the Android host (not the real API): the device side that the host program drives.
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Android.StandIn
{
    /// <summary>
    /// Where the app's files and data live, the activity lifecycle, the web views' JavaScript bridge, and what the
    /// app shows (scripts, page loads, dialogs, outside intents), for the host program to drive and watch.
    /// </summary>
    public static class Device
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly ConcurrentQueue<Intent> PendingStarts = new ConcurrentQueue<Intent>();
        private static readonly List<Activity> RunningActivities = new List<Activity>();

        /// <summary>A script the app evaluates in a web view (its answers to the page: receiveData('…')).</summary>
        public static event Action<WebView, string> ScriptEvaluated;

        /// <summary>A page or document a web view loads: URL, MIME type and content (null when nothing served it).</summary>
        public static event Action<WebView, string, string, byte[]> PageLoaded;

        /// <summary>What the app shows or asks for beyond its web views: dialogs, outside intents, video, review requests.</summary>
        public static event Action<string> Notice;

        /// <summary>The installed app: Assets/, Resources/ and AndroidManifest.xml.</summary>
        public static string AppDirectory { get; private set; } = AppContext.BaseDirectory;

        /// <summary>The root under which the app's files live (the device's storage).</summary>
        public static string DataDirectory { get; private set; } = Path.Combine(Path.GetTempPath(), "android-standin");

        public static string PackageName { get; private set; } = "app";

        public static int SdkInt { get; set; } = 34;

        public static int WidthPixels { get; set; } = 1080;

        public static int HeightPixels { get; set; } = 1920;

        /// <summary>The UI thread's context (the host's looper).</summary>
        public static SynchronizationContext UiContext { get; set; }

        public static Application Application { get; internal set; }

        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (RunningActivities)
                {
                    return RunningActivities.ToList();
                }
            }
        }

        internal static Type ResourceClass { get; private set; }

        internal static Android.Content.Res.AssetManager AssetManager { get; } = new Android.Content.Res.AssetManager();

        internal static Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        internal static Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        /// <summary>Installs the app: its folder (assets, layouts, manifest), the data root, and its generated Resource class.</summary>
        public static void Install(string appDirectory, string dataDirectory, Type resourceClass)
        {
            AppDirectory = appDirectory;
            DataDirectory = Path.GetFullPath(dataDirectory);
            ResourceClass = resourceClass;
            string manifest = Path.Combine(appDirectory, "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                PackageName = XDocument.Load(manifest).Root?.Attribute("package")?.Value ?? PackageName;
            }

            Directory.CreateDirectory(DataDirectory);
        }

        /// <summary>Starts an activity of the app as the launcher does, then runs what that start leads to.</summary>
        public static void Launch(Type activityType)
        {
            PendingStarts.Enqueue(new Intent(Application, activityType));
            RunPending();
        }

        /// <summary>Runs queued activity starts and tears down finished activities, in Android's order.</summary>
        public static void RunPending()
        {
            while (PendingStarts.TryDequeue(out Intent intent))
            {
                List<Activity> finishing = Finishing();
                foreach (Activity old in finishing)
                {
                    old.PerformPause();
                }

                // ReorderToFront brings a running instance to the front instead of a new one; what is covered pauses.
                Activity running = (intent.flags & ActivityFlags.ReorderToFront) != 0
                    ? Activities.FirstOrDefault(a => a.GetType() == intent.Component && !a.IsFinishingNow)
                    : null;
                foreach (Activity covered in Activities.Where(a => a != running && !a.IsFinishingNow))
                {
                    covered.PerformPause();
                }

                if (running != null)
                {
                    running.PerformResume();
                }
                else
                {
                    var activity = (Activity)Activator.CreateInstance(intent.Component);
                    activity.Intent = intent;
                    lock (RunningActivities)
                    {
                        RunningActivities.Add(activity);
                    }

                    activity.PerformCreate(null);
                    activity.PerformResume();
                }

                foreach (Activity old in finishing)
                {
                    Close(old, paused: true);
                }
            }

            foreach (Activity old in Finishing())
            {
                Close(old, paused: false);
            }
        }

        /// <summary>
        /// A link opened in another app (a browser): a VIEW intent with the BROWSABLE and DEFAULT categories, delivered to
        /// the app's activity whose intent filter takes its action, categories and scheme, on the UI thread.
        /// </summary>
        public static void View(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            intent.categories.Add(Intent.CategoryBrowsable);
            intent.categories.Add(Intent.CategoryDefault);
            string scheme = url.Split(':')[0];
            intent.Component = ResourceClass?.Assembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)
                    && intent.categories.All(c => f.Categories?.Contains(c) == true) && f.DataScheme == scheme));
            Start(intent);
        }

        /// <summary>The user leaves the app (home button): its activities pause and stop, on the UI thread.</summary>
        public static void Leave() => RunOnUiThread(() =>
        {
            foreach (Activity activity in Activities.Where(a => a.IsResumed))
            {
                activity.PerformPause();
                activity.PerformStop();
            }
        });

        /// <summary>The user comes back to the app: its activities that are not finishing resume, on the UI thread.</summary>
        public static void Return() => RunOnUiThread(() =>
        {
            foreach (Activity activity in Activities.Where(a => !a.IsFinishingNow))
            {
                activity.PerformResume();
            }
        });

        /// <summary>
        /// The user answers the dialog shown last, on the UI thread: "N" taps its N-th item (from 1), other text the item or
        /// button with that text.
        /// </summary>
        public static void Choose(string choice) => RunOnUiThread(() =>
        {
            if (ShownDialog?.Choose(choice) != true)
            {
                Tell($"no dialog choice \"{choice}\"");
            }
        });

        /// <summary>Closes every running activity (pause, stop, destroy), as when the app is left and ended.</summary>
        public static void CloseAll()
        {
            foreach (Activity activity in Activities.AsEnumerable().Reverse())
            {
                Close(activity, paused: false);
            }
        }

        /// <summary>Calls a method of a JavaScript interface of a web view, as the page does (only [JavascriptInterface] methods).</summary>
        public static object CallJavascriptInterface(WebView view, string interfaceName, string method, params object[] args)
        {
            Java.Lang.Object target = view.FindJavascriptInterface(interfaceName)
                ?? throw new InvalidOperationException($"no JavaScript interface '{interfaceName}'");
            MethodInfo info = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length && m.IsDefined(typeof(JavascriptInterfaceAttribute)))
                ?? throw new InvalidOperationException($"'{interfaceName}' has no JavaScript method '{method}'");
            return info.Invoke(target, args);
        }

        /// <summary>Raises the runtime's unhandled-exception event, as Android does for an exception no code caught.</summary>
        public static bool RaiseUnhandledException(Exception exception) => Android.Runtime.AndroidEnvironment.Raise(exception);

        /// <summary>The dialog shown last, until a choice closes it.</summary>
        internal static AlertDialog ShownDialog { get; set; }

        internal static void Evaluated(WebView view, string script) => ScriptEvaluated?.Invoke(view, script);

        internal static void Loaded(WebView view, string url, string mimeType, Stream data)
        {
            byte[] content = null;
            if (data != null)
            {
                using var buffer = new MemoryStream();
                data.CopyTo(buffer);
                content = buffer.ToArray();
                data.Dispose();
            }

            PageLoaded?.Invoke(view, url, mimeType, content);
        }

        internal static void Tell(string text) => Notice?.Invoke(text);

        internal static void Start(Intent intent)
        {
            if (intent.Component != null)
            {
                PendingStarts.Enqueue(intent);
                ScheduleRunPending();
            }
            else
            {
                Tell($"startActivity {intent}");
            }
        }

        /// <summary>Starts and teardowns run on the UI thread after the current step, as on Android's main looper.</summary>
        internal static void ScheduleRunPending() => UiContext?.Post(_ => RunPending(), null);

        internal static void FinishAll()
        {
            foreach (Activity activity in Activities)
            {
                activity.Finish();
            }
        }

        internal static void RunOnUiThread(Action action)
        {
            if (UiContext == null || SynchronizationContext.Current == UiContext)
            {
                action();
            }
            else
            {
                UiContext.Post(_ => action(), null);
            }
        }

        /// <summary>Builds the views of a layout from the app's Resources/layout/NAME.xml.</summary>
        internal static View Inflate(Context context, int layoutId)
        {
            string name = ResourceName("Layout", layoutId)
                ?? throw new InvalidOperationException($"no layout resource 0x{layoutId:x8}");
            XElement root = XDocument.Load(Path.Combine(AppDirectory, "Resources", "layout", name + ".xml")).Root;
            return Build(context, root);
        }

        private static View Build(Context context, XElement element)
        {
            string tag = element.Name.LocalName;
            View view = tag[(tag.LastIndexOf('.') + 1)..] switch
            {
                "RelativeLayout" => new RelativeLayout(context),
                "LinearLayout" => new LinearLayout(context),
                "WebView" => new WebView(context),
                "VideoView" => new VideoView(context),
                "TextView" => new TextView(context),
                "EditText" => new EditText(context),
                _ => throw new InvalidOperationException($"the stand-in cannot inflate <{tag}>"),
            };
            string id = element.Attribute(AndroidNs + "id")?.Value;
            if (id != null)
            {
                view.Id = ResourceId("Id", id[(id.IndexOf('/') + 1)..]);
            }

            foreach (XElement child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(context, child));
            }

            return view;
        }

        private static string ResourceName(string kind, int value)
            => ResourceFields(kind).FirstOrDefault(f => Convert.ToInt32(f.GetValue(null)) == value)?.Name;

        private static int ResourceId(string kind, string name)
        {
            FieldInfo field = ResourceFields(kind).FirstOrDefault(f => f.Name == name)
                ?? throw new InvalidOperationException($"no {kind} resource '{name}'");
            return Convert.ToInt32(field.GetValue(null));
        }

        private static IEnumerable<FieldInfo> ResourceFields(string kind)
            => ResourceClass?.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? Enumerable.Empty<FieldInfo>();

        private static List<Activity> Finishing()
        {
            lock (RunningActivities)
            {
                return RunningActivities.Where(a => a.IsFinishingNow).ToList();
            }
        }

        private static void Close(Activity activity, bool paused)
        {
            if (!paused)
            {
                activity.PerformPause();
            }

            activity.PerformStop();
            activity.PerformDestroy();
            lock (RunningActivities)
            {
                RunningActivities.Remove(activity);
            }
        }
    }
}
