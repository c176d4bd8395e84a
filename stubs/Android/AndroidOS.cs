// Stand-in for the Android host (not the real API): Android.OS members 001 calls.
namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public interface IParcelable
    {
    }

    public enum BuildVersionCodes
    {
        S = 31,
    }

    public static class Build
    {
        public static string Device => "standin";

        public static string Manufacturer => "stand-in";

        public static string Model => "Android host stand-in";

        public static class VERSION
        {
            public static string Release => "14";

            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Android.StandIn.Device.SdkInt;
        }
    }
}
