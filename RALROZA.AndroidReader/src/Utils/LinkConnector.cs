using Android.Content;
using RALROZA.Interfaces;
using System;

namespace RALROZA.AndroidReader.Src.Utils;

/// <summary>
/// Static utility class to connect URL receptions from the ActivityGateway to the MainMenu and alert it of the Intent receptions
/// </summary>
public static class LinkConnector
{
    public static string LastUrlReceived;

    public static EventHandler<string> UrlReceived;

    private static void FireUrlReceived(string url)
    {
        if (UrlReceived != null)
            UrlReceived(url, url);
    }


    public static void Feed(Intent intent)
    {
        if (intent.HasCategory(Intent.CategoryBrowsable))
            Feed(intent.DataString);
    }

    public static void Feed(string url)
    {
        LastUrlReceived = url;
        FireUrlReceived(url);
    }
}
