using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Android.Content.Res;
using RALROZA.Interfaces;
using System.IO;
using Java.Util;
using Interfaces;
using System.Threading;
using RALROZA.Utility;
using Newtonsoft.Json;
using RALROZA.Common;
using RALROZA.Controllers;
using Microsoft.Identity.Client;
using RALROZA.AndroidReader.Services;
using RALROZA.AndroidReader.Activities;
using Plugin.StoreReview;
using RALROZA.Presenters.Default;
using RALROZA.Controllers.Routing;
using RALROZA.Communication;
using RALROZA.Controllers.Interfaces;
using RALROZA.AndroidReader.Src.Utils;
using static Localization.Application;
using Microsoft.Maui.Networking;
using Plugin.SecureStorage;
using System.Runtime.CompilerServices;

namespace RALROZA.AndroidReader
{
    [Android.App.Application(Debuggable = false)]
    public class AndroidReaderApplication : Application
    {
        /// <summary>
        /// Whether the device is currently in a portrait (non landscape) orientation.
        /// </summary>
        public bool IsPortrait;

        /// <summary>
        /// Gets or sets the parent window or activity. This is useful because our APIs rely on a parent window
        /// to be available, and it's not possible to define an abstraction layer about a safe/reliable way to access
        /// the "current" parent window since the visibility can vary depending on the scenario.
        /// 
        /// This approach makes the Application instance become the Parent Window we need for our API usage.
        /// </summary>
        /// <value>
        /// The parent window.
        /// </value>
        public static object ParentWindow { get; set; } = null;

        /// <summary>
        /// Gets or sets a value indicating whether the device is landscape based.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the device is landscape based; otherwise, <c>false</c>.
        /// </value>
        public bool IsLandscapeBased { get; set; } = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidReaderApplication"/> class.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="transfer">The transfer.</param>
        public AndroidReaderApplication(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
            ParentWindow = this;
        }

        /// <summary>
        /// Called when the application is starting.
        /// </summary>
        public override void OnCreate()
        {
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
            base.OnCreate();
            IsPortrait = Resources.Configuration.Orientation != Android.Content.Res.Orientation.Landscape;
            ParentWindow = this;
        }

        /// <summary>
        /// Should be called when the language changes
        /// </summary>
        private void SetLanguage()
        {
            string locale = "en";
            if (Java.Util.Locale.Default.Language.StartsWith("fr"))
            {
                locale = "fr";
            }
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(locale);
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            RALROZA.Utility.ResourceManager.Instance.ChangeLocale(culture);
        }

        /// <summary>
        /// Handle any exception and log it.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RaiseThrowableEventArgs"/> instance containing the event data.</param>
        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            // Ignore errors already handled by the runtime.
            if (e.Handled)
            {
                return;
            }

            Android.Util.Log.Wtf("proLibroAndroid", $"Fatal error : [{e.Exception.Message}]{System.Environment.NewLine}{e.Exception.StackTrace}");
            
            try
            {
                RALROZA.Interfaces.Service.Log.FatalFormat("Fatal error: {0}", e.Exception);
            }
            catch (Exception)
            {
                try
                {
                    string filePath = Path.Combine(ApplicationContext.GetExternalFilesDir(null).AbsolutePath, "proLibro-crashreport.txt");

                    using (StreamWriter writer = new StreamWriter(filePath, true))
                    {
                        writer.WriteLine($"Fatal Error: {e.Exception}\n");
                        writer.Flush();
                        writer.WriteLine(Android.OS.Build.Device + ", " + Android.OS.Build.Manufacturer + ", " + Android.OS.Build.Model + ", Android " + Android.OS.Build.VERSION.Release);
                        writer.Close();
                    }

                }
                catch (Exception exception)
                {
                    Console.WriteLine("Error {0} while writing crash report: {1}", exception.ToString(), e.Exception);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
            base.Dispose(disposing);
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {

            base.OnConfigurationChanged(newConfig);
            IsPortrait = newConfig.Orientation != Android.Content.Res.Orientation.Landscape;
            this.SetLanguage();
        }

    }
}
