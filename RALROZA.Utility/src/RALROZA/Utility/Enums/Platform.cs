namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// The host the application runs on. The code names some hosts several ways: the Android app is
    /// Android or AndroidNative; the iOS app iOS, IOS or Swift; the browser reader Web, BROWSER or
    /// WebReader; the Windows desktop app Windows or Desktop.
    /// </summary>
    public enum Platform
    {
        Windows = 0,
        Desktop = Windows,
        UWP = 1,
        MacOS = 2,
        Android = 3,
        AndroidNative = Android,
        iOS = 4,
        IOS = iOS,
        Swift = iOS,
        Apple = 5,
        Xamarin = 6,
        Web = 7,
        BROWSER = Web,
        WebReader = Web,
        linuxconsole = 8
    }
}
