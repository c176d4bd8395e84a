// Stand-in for the Android host (not the real API): AndroidX.Core.Content.FileProvider as 001 calls it.
namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
            => Android.Net.Uri.Parse($"content://{authority}/files/{Android.Net.Uri.Encode(Path.GetFileName(file.AbsolutePath))}");
    }
}
