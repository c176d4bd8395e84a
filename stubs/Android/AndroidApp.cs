// Stand-in for the Android host (not the real API): Android.App members 001 calls.
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }

        public bool Exported { get; set; }

        public bool HardwareAccelerated { get; set; }

        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public bool AutoVerify { get; set; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }
    }

    public class Application : Context
    {
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
            Device.Application = this;
        }

        public static Context Context => Device.Application;

        public virtual void OnCreate()
        {
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        internal bool Showing { get; private set; } = true;

        public void Hide() => Showing = false;
    }

    public class Activity : Context
    {
        private readonly ActionBar actionBar = new ActionBar();
        private View content;

        public ActionBar ActionBar => actionBar;

        public Intent Intent { get; set; }

        internal bool IsFinishingNow { get; private set; }

        public T FindViewById<T>(int id)
            where T : View
            => content?.FindById(id) as T;

        public void SetContentView(int layoutResID) => content = Device.Inflate(this, layoutResID);

        public void Finish()
        {
            IsFinishingNow = true;
            Device.ScheduleRunPending();
        }

        public void FinishAffinity() => Device.FinishAll();

        public void RunOnUiThread(Action action) => Device.RunOnUiThread(action);

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
        }

        // The device drives the lifecycle, as Android's activity thread does.
        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);

        internal bool IsResumed { get; private set; }

        internal void PerformResume()
        {
            if (!IsResumed)
            {
                IsResumed = true;
                OnResume();
            }
        }

        internal void PerformPause()
        {
            if (IsResumed)
            {
                IsResumed = false;
                OnPause();
            }
        }

        internal void PerformStop() => OnStop();

        internal void PerformDestroy() => OnDestroy();
    }

    public class Dialog : Java.Lang.Object
    {
        internal bool Cancelable { get; private set; } = true;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public virtual void Show()
        {
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly Builder builder;

        private AlertDialog(Builder builder)
        {
            this.builder = builder;
        }

        /// <summary>No screen here: showing the dialog tells the host what it offers.</summary>
        public override void Show()
        {
            string text = $"dialog \"{builder.Title}\"";
            if (builder.Items != null)
            {
                text += " items [" + string.Join(" | ", builder.Items) + "]";
            }

            foreach (var button in builder.Buttons)
            {
                text += $" button [{button.Text}]";
            }

            Device.ShownDialog = this;
            Device.Tell(text);
        }

        /// <summary>
        /// The user taps an item, "N" the N-th (from 1) or by its text, or else a button by its text; the dialog closes.
        /// False when the dialog has no such item or button.
        /// </summary>
        internal bool Choose(string choice)
        {
            string[] items = builder.Items ?? [];
            int item = int.TryParse(choice, out int n) ? n - 1 : Array.IndexOf(items, choice);
            bool isItem = item >= 0 && item < items.Length;
            var button = builder.Buttons.FirstOrDefault(b => b.Text == choice);
            if (!isItem && button.Text == null)
            {
                return false;
            }

            Device.ShownDialog = null;
            if (isItem)
            {
                builder.ItemsHandler?.Invoke(this, new DialogClickEventArgs(item));
            }
            else
            {
                button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
            }

            return true;
        }

        public class Builder : Java.Lang.Object
        {
            internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new();

            public Builder(Context context)
            {
            }

            internal string Title { get; private set; }

            internal string[] Items { get; private set; }

            internal EventHandler<DialogClickEventArgs> ItemsHandler { get; private set; }

            public AlertDialog Create() => new AlertDialog(this);

            public Builder SetTitle(string title)
            {
                Title = title;
                return this;
            }

            public Builder SetView(View view) => this;

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                Items = items;
                ItemsHandler = handler;
                return this;
            }

            // A button's "which" is Android's DialogInterface.BUTTON_POSITIVE (-1), BUTTON_NEGATIVE (-2) or BUTTON_NEUTRAL (-3).
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, -1, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, -2, handler);

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, -3, handler);

            private Builder SetButton(string text, int which, EventHandler<DialogClickEventArgs> handler)
            {
                Buttons.Add((text, which, handler));
                return this;
            }
        }
    }
}
