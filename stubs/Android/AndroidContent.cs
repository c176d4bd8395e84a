// Stand-in for the Android host (not the real API): Android.Content members 001 calls.
using Android.StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public virtual Context ApplicationContext => (Context)Device.Application ?? this;

        public virtual Android.Content.Res.AssetManager Assets => Device.AssetManager;

        public virtual Android.Content.PM.PackageManager PackageManager => Device.PackageManager;

        public virtual string PackageName => Device.PackageName;

        public virtual Android.Content.Res.Resources Resources => Device.Resources;

        /// <summary>The app's external files folder, a folder on disk under the data root the host sets.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            string dir = Path.Combine(Device.DataDirectory, "Android", "data", Device.PackageName, "files");
            if (!string.IsNullOrEmpty(type))
            {
                dir = Path.Combine(dir, type);
            }

            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        /// <summary>An intent for an activity of the app is queued for the host; any other goes to the host as a notice.</summary>
        public virtual void StartActivity(Intent intent) => Device.Start(intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ReorderToFront = 0x20000,
        ClearWhenTaskReset = 0x80000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000,
    }

    public class ActivityNotFoundException : Exception
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        private const string ActionChooser = "android.intent.action.CHOOSER";

        internal readonly HashSet<string> categories = new HashSet<string>();
        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        private Android.Net.Uri data;
        private string type;
        internal ActivityFlags flags;

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            data = uri;
        }

        internal string Action { get; }

        internal Type Component { get; set; }

        public string DataString => data?.ToString();

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.extras["android.intent.extra.INTENT"] = target;
            chooser.extras["android.intent.extra.TITLE"] = title;
            return chooser;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            this.flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            this.flags = flags;
            return this;
        }

        public bool HasCategory(string category) => categories.Contains(category);

        public Intent PutExtra(string name, Android.OS.IParcelable value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent SetType(string type)
        {
            data = null;
            this.type = type;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            this.data = data;
            type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            this.data = data;
            this.type = type;
            return this;
        }

        public override string ToString()
        {
            string text = Component != null ? $"Intent {{ cmp={Component.Name}" : $"Intent {{ act={Action}";
            if (data != null)
            {
                text += $" dat={data}";
            }

            if (type != null)
            {
                text += $" typ={type}";
            }

            if (flags != 0)
            {
                text += $" flg={flags}";
            }

            foreach (var extra in extras)
            {
                text += $" {extra.Key}={extra.Value}";
            }

            return text + " }";
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo();
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; }
    }

    public class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        public Configuration Configuration => new Configuration
        {
            Orientation = Device.WidthPixels > Device.HeightPixels ? Orientation.Landscape : Orientation.Portrait,
        };

        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics
        {
            WidthPixels = Device.WidthPixels,
            HeightPixels = Device.HeightPixels,
        };
    }

    /// <summary>Reads the app's assets folder (a folder on disk).</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal AssetManager()
        {
        }

        public Stream Open(string fileName)
        {
            string path = Path.Combine(Device.AppDirectory, "Assets", fileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(fileName, fileName);
            }

            return File.OpenRead(path);
        }
    }
}
