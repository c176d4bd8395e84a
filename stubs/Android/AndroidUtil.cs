// Stand-in for the Android host (not the real API): Android.Util members 001 calls.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int HeightPixels { get; set; }

        public int WidthPixels { get; set; }
    }

    public interface IAttributeSet
    {
    }

    public static class Log
    {
        public static int Wtf(string tag, string msg)
        {
            string line = $"WTF/{tag}: {msg}";
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
