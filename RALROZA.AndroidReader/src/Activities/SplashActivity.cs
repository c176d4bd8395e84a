/*
 * Launcher entry point that starts MainActivity and finishes at once, so back from the main screen
 * does not return here.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace RALROZA.AndroidReader.Activities;

[Activity(Label = "proLibro", MainLauncher = true, Exported = true)]
public class SplashActivity : Activity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        this.ActionBar.Hide();
        StartActivity(typeof(MainActivity));
        this.Finish();
    }

    /// <summary>
    /// Forwards results to the Microsoft identity library so that sign-in flows can finish.
    /// </summary>
    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
        Microsoft.Identity.Client.AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
    }
}
