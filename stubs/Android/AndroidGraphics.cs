// Stand-in for the Android host (not the real API): Android.Graphics members 001 calls.
namespace Android.Graphics
{
    public readonly struct Color
    {
        private readonly int argb;

        private Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Argb(int alpha, int red, int green, int blue)
            => new Color((alpha & 0xff) << 24 | (red & 0xff) << 16 | (green & 0xff) << 8 | (blue & 0xff));
    }

    public class Paint : Java.Lang.Object
    {
    }
}
