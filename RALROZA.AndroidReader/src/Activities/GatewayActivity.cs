using Android.App;
using Android.Content;
using Android.OS;
using RALROZA.AndroidReader.Activities;
using RALROZA.AndroidReader.Src.Utils;

namespace RALROZA.AndroidReader.Src.Activities;

/// <summary>
/// Gateway Activity designed to definitively catch and consume Intents directed to the app.
/// The Activity immediately converts the intent data to a LinkConnector reception and ends in the OnCreate method
/// This is to keep the application from running in the background and overriding its current state with the Intent it received
//  Information about intents can be found here: http://developer.android.com/training/app-links/index.html
/// </summary>

[IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataScheme = "prolibro-prolibro", /* Hardcoded for prolibro! */
        AutoVerify = true)]

[Activity(Label = "proLibro", MainLauncher = false, Exported = true)]
public class GatewayActivity : Activity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        this.ActionBar.Hide();

        /* Because we have this as a forward under Splash, when repopulated by Intent the splash screen can ruin the display, just bypass and start main as normal */
        var forward = new Intent(this.ApplicationContext, typeof(MainActivity));
        forward.AddFlags(ActivityFlags.ReorderToFront);
        this.StartActivity(forward);

        LinkConnector.Feed(Intent);

        Finish();
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
        Microsoft.Identity.Client.AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
    }
}
