/*
 * Hosts the reader's single native screen: a main web view, a media web view and a video player
 * stacked together, with one shown at a time. OnCreate binds the layout and loads SQLite's native
 * libraries. Initialize then wraps the web views in WebAbstractionLayer objects, refreshes the
 * bundled branding database, builds the ReaderApplication, starts a proxy credential check,
 * launches the app and loads the start page. External links arrive through LinkConnector's static
 * event and go to the router. Pause, stop, resume and destroy are forwarded to StaticRouteContext.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Util;
using RALROZA.AndroidReader.Activities;
using RALROZA.AndroidReader.Src.Utils;
using RALROZA.Controllers;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Utilities;
using RALROZA.Interfaces;
using RALROZA.Utility.Enums;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Localization = global::Localization;
using Path = System.IO.Path;
using Service = RALROZA.Interfaces.Service;

namespace RALROZA.AndroidReader.Activities;

[Activity(
    Label = "proLibro",
    MainLauncher = false,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize,
    HardwareAccelerated = true,
    Exported = true,
    WindowSoftInputMode = SoftInput.AdjustResize)]
public class MainActivity : Activity
{
    /// <summary>
    /// Opaque greys for the navigation buttons; the active shade is lighter, at 150 per channel
    /// against 90.
    /// </summary>
    private readonly Color PassiveNavigationButton = Color.Argb(255, 90, 90, 90);
    private readonly Color ActiveNavigationButton = Color.Argb(255, 150, 150, 150);

    private WebAbstractionLayer webAbstractionMain;
    private WebAbstractionLayer webAbstractionMedia;
    private RouterServer debugServer;

    public static string fileProvider = "com.prolibro.prolibro.fileProvider";

    public WebView MainBrowser;
    public WebView MediaBrowser;
    public VideoView MediaVideoViewer;
    public RelativeLayout RootLayout;

    /// <summary>
    /// Assigned in Initialize just before the storage path is built from it, so it stays null until
    /// the first Initialize runs.
    /// </summary>
    public static MainActivity Instance { get; private set; }

    /// <summary>
    /// Hands activity results to the Microsoft identity library so that an interactive sign-in
    /// started from this activity can complete.
    /// </summary>
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
        Microsoft.Identity.Client.AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
    }

    // INITIALIZE ACTIVITY //
    protected override void OnCreate(Bundle bundle)
    {
        try
        {
            base.OnCreate(bundle);

            this.ActionBar.Hide();

            // Initializes the MAUI platform services with this activity and its saved state before
            // any later code can use them.
            Microsoft.Maui.ApplicationModel.Platform.Init(this, bundle);

            AndroidReaderApplication.ParentWindow = this;

            // The views must be bound before Initialize, which wraps MainBrowser and MediaBrowser
            // and passes MediaVideoViewer to the factory.
            BuildLayout(bundle);

            // If a system proxy exists but carries no credentials, the process's default
            // credentials are attached to it.
            if (WebRequest.DefaultWebProxy != null && WebRequest.DefaultWebProxy.Credentials == null)
            {
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
            }

            // assemble Native libraries for SQLite
            SQLitePCL.Batteries_V2.Init();

            Initialize();
        }
        catch (Exception ex)
        {
            // Reports the failure for the Android platform, then rethrows so the exception still
            // propagates.
            ReaderApplication.AttemptConnectFatalError(ex, Platform.Android);
            throw;
        }
    }

    /// <summary>
    /// Acts only when reachability reports a cellular connection. If the Java system properties
    /// give both a host and a port for an HTTP proxy, that proxy becomes the process default;
    /// otherwise the HTTPS pair is checked the same way. It then shows the credential dialog and
    /// awaits its result, repeating until the result is 0. Because the method is async void,
    /// Initialize carries on without waiting for this loop.
    /// </summary>
    public async void CheckProxy(ReaderApplication concreteReaderApp)
    {
        if (concreteReaderApp.Reachability.InternetConnectionStatus() == NetworkStatus.Reachable_Cellular)
        {

            Properties properties = Java.Lang.JavaSystem.Properties;

            if (properties.GetProperty("http.proxyHost") != null && properties.GetProperty("http.proxyPort") != null)
            {
                WebRequest.DefaultWebProxy = new WebProxy()
                {
                    // Configuring proxy
                    UseDefaultCredentials = false,
                    Address = new Uri("http://" + properties.GetProperty("http.proxyHost") + ":" + properties.GetProperty("http.proxyPort")),
                    BypassProxyOnLocal = false
                };

                int createProxyCredentialsResult;

                // Each pass needs a new TaskCompletionSource, since a completed one cannot be
                // completed again. A result of 1, from a failed test request, shows the dialog
                // again.
                do
                {
                    var tcs = new TaskCompletionSource<int>();

                    GetWebProxyCredentials(tcs);

                    createProxyCredentialsResult = await tcs.Task;
                }
                while (createProxyCredentialsResult != 0);
            }
            else if (properties.GetProperty("https.proxyHost") != null && properties.GetProperty("https.proxyPort") != null)
            {
                WebRequest.DefaultWebProxy = new WebProxy()
                {
                    // Configuring proxy
                    UseDefaultCredentials = false,
                    Address = new Uri("https://" + properties.GetProperty("https.proxyHost") + ":" + properties.GetProperty("https.proxyPort")),
                    BypassProxyOnLocal = false
                };

                int createProxyCredentialsResult;

                do
                {
                    var tcs = new TaskCompletionSource<int>();

                    GetWebProxyCredentials(tcs);

                    createProxyCredentialsResult = await tcs.Task;
                } while (createProxyCredentialsResult != 0);
            }
        }
    }

    /// <summary>
    /// Builds a dialog with username and password fields that the user cannot dismiss without a
    /// button. Ok stores the entered pair as credentials on the default proxy and sends a test GET
    /// through it. The tcs is completed with 0 if the GET succeeds and with 1 on any exception.
    /// Cancel closes every activity in this task through FinishAffinity.
    /// </summary>
    void GetWebProxyCredentials(TaskCompletionSource<int> tcs)
    {
        string username = string.Empty;
        string password = string.Empty;

        AlertDialog.Builder alertDialogBuilder = new AlertDialog.Builder(this);

        alertDialogBuilder.SetTitle("Web Proxy");

        EditText etUsername = new EditText(this);
        etUsername.SetSingleLine(true);
        etUsername.InputType = Android.Text.InputTypes.ClassText;
        etUsername.Hint = Localization.LoginView.LABEL_LOGIN_PROXY_USERNAME_PROMPT;
        etUsername.LetterSpacing = 0.25f;

        EditText etPassword = new EditText(this);
        etPassword.SetSingleLine(true);
        etPassword.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
        etPassword.TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
        etPassword.Hint = Localization.LoginView.LABEL_LOGIN_PASSWORD_PROMPT;
        etPassword.LetterSpacing = 0.1f;

        LinearLayout layout = new LinearLayout(this);
        layout.Orientation = Orientation.Vertical;
        layout.AddView(etUsername);
        layout.AddView(etPassword);

        alertDialogBuilder.SetView(layout);

        alertDialogBuilder.SetPositiveButton("Ok", async (sender, e) =>
        {
            username = etUsername.Text;
            password = etPassword.Text;

            WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(username, password);

            using (var hc = new HttpClient())
            {
                try
                {
                    var result = await hc.GetStringAsync("http://www.google.com");
                    tcs.SetResult(0);
                }
                catch (Exception ex)
                {
                    tcs.SetResult(1);
                }
            }
        });

        alertDialogBuilder.SetNegativeButton("Cancel", (sender, e) =>
        {
            FinishAffinity();
        });

        // Creating and showing the dialog is posted to the UI thread, because Android views must
        // be shown from it.
        RunOnUiThread(() =>
        {
            // create alert dialog
            AlertDialog alertDialog = alertDialogBuilder.Create();
            alertDialog.SetCancelable(false);

            // show it
            alertDialog.Show();
        });
    }

    /// <summary>
    /// The order of steps matters. SetupNativeControls creates the WebAbstractionLayer objects that
    /// AndroidFactory receives. Instance is set before the storage path reads it. The
    /// ReaderApplication exists before the proxy check, Launch and the start-page load.
    /// </summary>
    private void Initialize()
    {
        SetupNativeControls();

        this.PackageManager.GetPackageInfo(this.PackageName, 0);

        string ourExternalCacheDir = this.ApplicationContext.GetExternalFilesDir(null).AbsolutePath;

        string dbPath = Path.Combine(ourExternalCacheDir, "BrandingRepository.db");

        byte[] checkFile = new byte[0];
        byte[] checkBundle = new byte[0];

        // Compares the database on disk with the bundled asset by their MD5 hashes. On first
        // launch the file is absent, checkFile stays empty and the copy below runs. On later
        // launches the asset is copied again only when the two hashes differ.
        using (var md5 = MD5.Create())
        {
            if (File.Exists(dbPath))
            {
                using (var stream = File.OpenRead(dbPath))
                {
                    checkFile = md5.ComputeHash(stream);
                }
            }

            using (var assets = this.Assets.Open("BrandingRepository.db"))
            {
                checkBundle = md5.ComputeHash(assets);
            }
        }


        if (!File.Exists(dbPath) || !checkFile.SequenceEqual(checkBundle))
        {

            using (var assets = this.Assets.Open("BrandingRepository.db"))
            using (var file = File.Create(dbPath))
            {
                // Streams the asset in 8192-byte chunks; File.Create truncates any older copy
                // first.
                byte[] buffer = new byte[8192];
                int bytesRead;
                while ((bytesRead = assets.Read(buffer, 0, buffer.Length)) > 0)
                    file.Write(buffer, 0, bytesRead);
            }
        }

        string sourceName = "prolibro";
        string sourceVersion = "3.2.22";
        string buildNumber = "4721";
        string shortName = "proLibro";
        bool isLibrary = false;

        Instance = this;
        // The content root is the external files directory plus VelsaVik and the short name.
        // CreateDirectory does nothing if the folder already exists.
        string absolutePath = Path.Combine(Instance.ApplicationContext.GetExternalFilesDir(null).AbsolutePath, "VelsaVik", shortName);
        System.IO.Directory.CreateDirectory(absolutePath);

        var displayMetrics = Resources.DisplayMetrics;
        // Screen height and width in pixels come from the current display metrics.
        ReaderApplication concreteReaderApp = new ReaderApplication(Platform.AndroidNative, new AndroidFactory(webAbstractionMain, webAbstractionMedia, MediaVideoViewer), dbPath, absolutePath, sourceName, sourceVersion, buildNumber, displayMetrics.HeightPixels, displayMetrics.WidthPixels, isLibrary);
        webAbstractionMain.SetBookOpens(concreteReaderApp.GetBookOpens());

        CheckProxy(concreteReaderApp);

        UISynchronizer.Initialize();

        concreteReaderApp.CommonFactory.CreateConfiguration(null);

        concreteReaderApp.Launch();

        // A debug build's configOverride file may give a fourth field: the localhost port where route JSON can be POSTed.
        string[] overrides = File.Exists(concreteReaderApp.ConfigOverridePath) ? File.ReadAllText(concreteReaderApp.ConfigOverridePath).Split(',') : new string[0];
        // For example, a file holding "a,b,c,8080" splits into four fields, so RouterServer starts
        // for the app's router on port 8080. With fewer fields or a non-numeric fourth field,
        // debugServer stays null, and OnDestroy allows for that.
        if (overrides.Length > 3 && int.TryParse(overrides[3], out int debugPort))
            debugServer = RouterServer.Start(concreteReaderApp.Router, debugPort);

        // The start page loads only after Launch, and the main web view is raised above the other
        // two views.
        webAbstractionMain.SetViewingFromResource("https://build/index.html");
        this.MainBrowser.BringToFront();

        // Linking is wired last, so any URL stored from an earlier intent is routed only after the
        // router has launched.
        SetupExternalLinking();
    }

    /// <summary>
    /// Enables hardware layers on both web views and wraps each in its own WebAbstractionLayer. It
    /// also attaches a media controller that stays visible to the video view. It needs the views
    /// that BuildLayout binds.
    /// </summary>
    public void SetupNativeControls()
    {
        /* UI real Accelerated surface access */
        MainBrowser.SetLayerType(LayerType.Hardware, null);
        MediaBrowser.SetLayerType(LayerType.Hardware, null);

        webAbstractionMain = new WebAbstractionLayer(MainBrowser);
        webAbstractionMedia = new WebAbstractionLayer(MediaBrowser);

        MediaController mediaController = new AlwaysOnMediaController(this);
        mediaController.SetAnchorView(MediaVideoViewer);
        MediaVideoViewer.SetMediaController(mediaController);
    }

    /// <summary>
    /// Subscribes to future links, then replays the last URL that LinkConnector stored, which may
    /// have been fed before this activity subscribed. The replay passes the flag as true, while
    /// live links in SetExternal pass false. Errors are logged only when a logger exists.
    /// </summary>
    private void SetupExternalLinking()
    {
        try
        {
            LinkConnector.UrlReceived += OnUrlReceived;

            if (!string.IsNullOrEmpty(LinkConnector.LastUrlReceived))
                // execute actual navigation to page in here
                ReaderApplication.Current.Router.ExecuteExternalLink(LinkConnector.LastUrlReceived, new StaticRouteContext(), true);
        }
        catch (Exception ex)
        {
            if (Service.Log != null)
                Service.Log.Error("Error occurred in external linking execution", ex);
        }
    }

    private void OnUrlReceived(object s, string url)
    {
        SetExternal(url);
    }

    /// <summary>
    /// Routes a URL that arrives while the activity is running. Exceptions are logged and not
    /// rethrown, so a failing link does not propagate out of the event call.
    /// </summary>
    internal void SetExternal(string url)
    {
        try
        {
            ReaderApplication.Current.Router.ExecuteExternalLink(url, new StaticRouteContext(), false);
        }
        catch (Exception ex)
        {
            Service.Log.Error("Error occurred in external linking setting", ex);
        }
    }

    /// <summary>
    /// Back first returns to MAIN when the media web view or the video player is raised. The
    /// default back behaviour runs only when the main view is already on top.
    /// </summary>
    public override void OnBackPressed()
    {
        if (MediaBrowser.TranslationZ > 0 || MediaVideoViewer.TranslationZ > 0)
        {
            HandleControls(ViewMode.MAIN);
        }
        else
        {
            base.OnBackPressed();
        }
    }

    public enum ViewMode { VIDEO, MAIN, WEB}
    /// <summary>
    /// In each case exactly one view gets TranslationZ 1 and Visible, and the other two drop to 0
    /// and Invisible. OnBackPressed reads these Z values to tell whether a media view is showing.
    /// </summary>
    public void HandleControls(ViewMode view)
    {
        switch (view)
        {
            case ViewMode.MAIN:
                this.MainBrowser.TranslationZ = 1;
                this.MediaVideoViewer.TranslationZ = 0;
                this.MediaBrowser.TranslationZ = 0;

                this.MainBrowser.Visibility = ViewStates.Visible;
                this.MediaVideoViewer.Visibility = ViewStates.Invisible;
                this.MediaBrowser.Visibility = ViewStates.Invisible;
                break;
            case ViewMode.VIDEO:
                this.MainBrowser.TranslationZ = 0;
                this.MediaVideoViewer.TranslationZ = 1;
                this.MediaBrowser.TranslationZ = 0;

                this.MainBrowser.Visibility = ViewStates.Invisible;
                this.MediaVideoViewer.Visibility = ViewStates.Visible;
                this.MediaBrowser.Visibility = ViewStates.Invisible;
                break;
            case ViewMode.WEB:
                this.MainBrowser.TranslationZ = 0;
                this.MediaVideoViewer.TranslationZ = 0;
                this.MediaBrowser.TranslationZ = 1;

                this.MainBrowser.Visibility = ViewStates.Invisible;
                this.MediaVideoViewer.Visibility = ViewStates.Invisible;
                this.MediaBrowser.Visibility = ViewStates.Visible;
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Unsubscribes first, because LinkConnector's static event would otherwise keep this instance
    /// reachable and call into it after destruction.
    /// </summary>
    protected override void OnDestroy()
    {
        try
        {
            LinkConnector.UrlReceived -= OnUrlReceived;
            if (ReaderApplication.Current != null)
                StaticRouteContext.Shutdown(true);
            debugServer?.Stop();
            base.OnDestroy();
        }
        catch (Exception)
        {
            // This is to prevent a crash in the case of a very strange .NET bug that occurs when we get multiple session and lib activity instances
            base.OnDestroy();
        }
    }

    /// <summary>
    /// As in the other lifecycle overrides, the base call appears in both the try and catch paths,
    /// because Android throws when an override skips it. Route-context calls run only once a
    /// ReaderApplication exists.
    /// </summary>
    protected override void OnPause()
    {
        try
        {
            if (ReaderApplication.Current != null)
                StaticRouteContext.SaveLocations();
            base.OnPause();
        }
        catch (Exception)
        {
            // This is to prevent a crash in the case of a very strange .NET bug that occurs when we get multiple session and lib activity instances
            base.OnPause();
        }
    }

    protected override void OnStop()
    {
        try
        {
            if (ReaderApplication.Current != null)
                StaticRouteContext.RecordActivities();
            base.OnStop();
        }
        catch (Exception)
        {
            // This is to prevent a crash in the case of a very strange .NET bug that occurs when we get multiple session and lib activity instances
            base.OnStop();
        }
    }

    protected override void OnResume()
    {
        try
        {
            if (ReaderApplication.Current != null)
                StaticRouteContext.ResumeActivities();
            base.OnResume();
        }
        catch (Exception)
        {
            // This is to prevent a crash in the case of a very strange .NET bug that occurs when we get multiple session and lib activity instances
            base.OnResume();
        }
    }

    /// <summary>
    /// Calls Activity.onRequestPermissionsResult for Android
    /// </summary>
    /// <param name="requestCode"></param>
    /// <param name="permissions"></param>
    /// <param name="grantResults"></param>
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
    {
        // no permissions are currently handled for request
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }

    /// <summary>
    /// On API level S or higher, inflates main_activity and binds the four view fields that
    /// SetupNativeControls, OnBackPressed and HandleControls use.
    /// </summary>
    internal void BuildLayout(Bundle bundle)
    {
        if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
        {
            SetContentView(Resource.Layout.main_activity);

            MainBrowser = FindViewById<WebView>(Resource.Id.webViewMain);
            MediaBrowser = FindViewById<WebView>(Resource.Id.webViewMedia);
            MediaVideoViewer = FindViewById<VideoView>(Resource.Id.videoViewMedia);
            RootLayout = FindViewById<RelativeLayout>(Resource.Id.mainLayoutRoot);
        }
    }
}

/// <summary>
/// A media controller that always reports itself as focused. Because Show passes 0, it stays on
/// screen until hidden instead of fading after a timeout.
/// </summary>
class AlwaysOnMediaController : MediaController
{
    public override bool IsFocused => true;

    /// <summary>
    /// The Android runtime uses this constructor when wrapping an existing Java instance.
    /// </summary>
    protected AlwaysOnMediaController(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    /// <summary>
    /// Makes the controller focusable, including in touch mode.
    /// </summary>
    public AlwaysOnMediaController(Context context) : base(context)
    {
        Focusable = true;
        FocusableInTouchMode = true;
    }

    public AlwaysOnMediaController(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
    {
    }

    public AlwaysOnMediaController(Context context, bool useFastForward) : base(context, useFastForward)
    {
    }

   public override void Show(int timeout)
    {
        base.Show(0);
    }
}
